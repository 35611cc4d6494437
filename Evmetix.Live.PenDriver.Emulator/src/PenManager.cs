/*
 * Keeps one process-wide registry of emulated pens and raises arrival and removal events, keyed by
 * each pen's pipe name. Pens enter through Add or AddAndConnect and leave through Remove or
 * RemoveAll, which disconnect a connected pen before dropping it. RebootPen runs a timed
 * disconnect and reconnect on a background worker. A separate static list records which numeric
 * ids in a fixed range are in use, so that NextFreePenId can hand out the lowest unused one.
 */
using Evmetix.Live.Common;
using Evmetix.Live.Common.Ape;
using Evmetix.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Evmetix.Live.PenDriver.Emulator
{
    public sealed class PenManager
    {
        private static volatile PenManager _instance;
        private static readonly object Padlock = new object();
        /// <summary>
        /// Static and shared by every caller; Add, Remove and the reboot worker lock on this list
        /// itself.
        /// </summary>
        private static readonly List<Pen> _pens = new List<Pen>();

        public delegate void DeviceArrivalEventHandler(object sender, string pipeName);
        public delegate void DeviceRemovalEventHandler(object sender, string pipeName);

        public event DeviceArrivalEventHandler DeviceArrivalEvent;
        public event DeviceRemovalEventHandler DeviceRemovalEvent;

        /// <summary>
        /// The range is inclusive at both ends, so it holds 1000 ids.
        /// </summary>
        public static readonly UInt64 StartPenIdEmulatedPens = 1915555619491UL;
        public static readonly UInt64 StopPenIdEmulatedPens = 1915555620490UL;
        
        /// <summary>
        /// Ids are reserved here by NextFreePenId and AddTakenPenId, independently of whether a pen
        /// with that id is in _pens.
        /// </summary>
        private static List<UInt64> _takenPenId = new List<UInt64>();

        private PenManager()
        {
            Logger.Info("Evmetix.Live.PenDriver.Emulator is starting.");
        }

        public static PenManager Instance
        {
            get
            {
                // The lock ensures that two threads calling this for the first time at once still
                // create only one instance.
                lock (Padlock)
                    return _instance ?? (_instance = new PenManager());
            }
        }

        public ReadOnlyCollection<Pen> Pens
        {
            // The wrapper is a view over the live list, so later adds and removes show through it.
            get { return _pens.AsReadOnly(); }
        }

        ~PenManager()
        {
            Logger.Info("Evmetix.Live.PenDriver.Emulator is exiting.");
        }

        public double TransferSpeedMultiplier
        {
            get { return TransferSpeedEmulation.SpeedMultiplier; }
            set 
            { 
                TransferSpeedEmulation.SpeedMultiplier = value;
                Logger.Info("Emulator speed multiplier has been set to " + value);
            }
        }

        public void Add(Pen pen)
        {
            Logger.Info("An imaginary pen with id " + pen.Id + " was added to the emulator");
            lock (_pens)
                _pens.Add(pen);
        }

        internal void AddAndConnect(Pen pen)
        {
            // The pen is registered before it connects, so it is already in the list when
            // connecting.
            Add(pen);
            pen.Connect();
        }

        public void Remove(Pen pen)
        {
            lock (_pens)
            {
                // A pen that is not registered is ignored and is not disconnected.
                if (!_pens.Exists(p => p == pen))
                    return;
                if (pen.Connected)
                    pen.Disconnect();
                _pens.Remove(pen);
            }
        }

        public Pen Find(Pen pen)
        {
            Pen newPen = (_pens.Find(p => p == pen));
            return newPen;
        }

        public Pen Find(string id)
        {
            Pen newPen = (_pens.Find(p => p.Id.ToString() == id));
            return newPen;
        }


        public void RemoveAll()
        {
            // Each Remove drops the pen at index 0, so the loop ends once the list is empty.
            while (_pens.Count > 0)
                Remove(_pens[0]);
        }

        public void RebootPen(Pen pen)
        {
            Logger.Info("Preparing to reboot pen with id: " + pen.Id);
            // The reboot takes about three seconds of sleeps, so it runs on a worker instead of
            // blocking the caller.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoRebootWork;
            worker.RunWorkerCompleted += DoRebootWorkerCompleted;
            worker.RunWorkerAsync(pen);
            Logger.Info("Running asynchronous reboot of pen with id: " + pen.Id);
        }

        private void DoRebootWork(object sender, DoWorkEventArgs e)
        {
            Pen pen = (Pen)e.Argument;
            Thread.Sleep(1000);
            Logger.Info("Rebooting (disconnecting) pen with id: " + pen.Id);
            pen.Disconnect();
            Thread.Sleep(2000);
            // The pen reconnects only if it is still registered; a pen removed during the
            // two-second pause stays disconnected.
            lock (_pens)
            {
                if (_pens.Contains(pen))
                {
                    pen.Connect();
                    Logger.Info("Pen rebooted (connecting) pen with id: " + pen.Id);
                }
            }
        }

        private void DoRebootWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.Info("Reboot completed.");
        }

        public string[] EnumeratePipeNames()
        {
            return _pens.Select(pen => pen.PipeName).ToArray();
        }

        internal void SendConnectEvent(Pen pen)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (DeviceArrivalEvent != null)
                DeviceArrivalEvent(this, pen.PipeName);
        }

        internal void SendDisconnectEvent(Pen pen)
        {
            if (DeviceRemovalEvent != null)
                DeviceRemovalEvent(this, pen.PipeName);
        }

        //Returns the next free Pen Id between the set StartPenIdEmulatedPens and StopPenIdEmulatedPens. Else throws exception.
        internal static UInt64 NextFreePenId()
        {
            UInt64 newPenId = PenId.Undefined.ToNumber();

            // The scan returns the lowest free id: if the start id and the next one are taken, the
            // result is the start id plus 2.
            for (UInt64 i = StartPenIdEmulatedPens; i <= StopPenIdEmulatedPens; i++)
            {
                bool occupied = false;

                foreach (UInt64 j in _takenPenId)
                {
                    if (j == i) 
                    {
                        occupied = true;
                        break;
                    }
                }
                if (!occupied)
                {
                    newPenId = i;
                    break;
                }
            }
            // newPenId still holding the undefined id means that every id in the range was taken.
            if (newPenId == PenId.Undefined.ToNumber()) //No free IDs left. Throw exception.
            {
                Logger.Error("Exceeded maximum of emulated pens.");
                throw new InvalidOperationException("Exceeded maximum of emulated pens.");
            }

            // Reserving the id here stops the next call from returning it again.
            _takenPenId.Add(newPenId);
            return newPenId;
        }

        //Clear all Pen IDs in list.
        internal void ClearTakenPenId()
        {
            _takenPenId.Clear();
        }

        /// <summary>
        /// Returns the live list, so callers' changes alter the reservations directly.
        /// </summary>
        public List<UInt64> TakenPenId { get { return _takenPenId; } }

        internal void FreeTakenPenId(Pen pen)
        {
            // List.Remove drops only the first matching entry and does nothing if the id is
            // absent.
            PenManager.Instance.TakenPenId.Remove(pen.Id.ToNumber());
        }

        internal void AddTakenPenId(Pen pen)
        {
            // No check is made for an id that is already reserved, so it can appear twice.
            PenManager.Instance.TakenPenId.Add(pen.Id.ToNumber());
        }   
    }
}
