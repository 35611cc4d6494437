/*
 * Keeps the list of connected pens reported by an SDK and turns the SDK's connect and disconnect
 * callbacks into PenConnected and PenDisconnected events carrying pen objects. Subclasses supply
 * the SDK and the pen factory through CreateGenericSDK and CreateGenericPen. Initialize creates
 * the SDK, hooks both callbacks and starts it. Each callback updates _basicPensList under a lock
 * on that list and raises its event after leaving the lock. Dispose unhooks the callbacks and
 * reports every listed pen as disconnected, and EnumeratePens returns a snapshot array of the
 * list.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenDriver.Emulator;
using Evmetix.GenericPenInterfaces;

#endregion

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Driver to handle and enumerate pens.
    /// </summary>
    internal abstract class GenericPenDriver : IPenDriver, IDisposable
    {
        /// <summary>
        /// Holds at most one entry per serial, because a connect with an already listed serial
        /// replaces the old entry. The list object itself is the lock for every read and write of
        /// it.
        /// </summary>
        private List<SerialGenericPenPair> _basicPensList;
        protected IPenSDK _genericSdk;
        #region Members

        private bool _initialized = false;
        #endregion

        public GenericPenDriver()
        {
            _basicPensList = new List<SerialGenericPenPair>();
        }

        #region Public Methods

        /// <summary>
        /// The PenConnected event is fired whenever a new pen is connected.
        /// </summary>
        public event PenConnectedDelegate PenConnected;

        /// <summary>
        /// The PenDisonnected is fired whenever a pen is disconnected.
        /// </summary>
        public event PenConnectedDelegate PenDisconnected;

        public event SpecificPenNotifyDelegate PenNotify;

        public bool Initialized
        {
            get
            {
                return _initialized;
            }
        }

        /// <summary>
        /// Initializes the PenDriver and reports errors on exception.
        /// </summary>
        /// <param name="error">Error reported on exceptions</param>
        /// <returns>
        /// True if succesful.
        /// </returns>
        public virtual bool Initialize(out Exception error)
        {
            // Set to null first so it is defined on every return path, including the early false
            // return when the factory yields no SDK, which reports no error object.
            error = null;
            try
            {
                PAFLogger.Info(string.Format("GenericPenDriver.Initialize: Initialization..."));
                _genericSdk = CreateGenericSDK();

                if (_genericSdk == null)
                    return false;

                // Handlers are attached before the SDK's Initialize runs, so pens the SDK reports
                // while starting up reach PenConnectedFunc.
                _genericSdk.PenConnected += new DiscoveryHandler(PenConnectedFunc);
                _genericSdk.PenDisconnected += new DiscoveryHandler(PenDisconnectFunc);

                _genericSdk.Initialize();

                // Reached only when SDK creation and start-up both succeeded; an exception leaves
                // the flag false and is handed back through error.
                _initialized = true;
                PAFLogger.Info(string.Format("GenericPenDriver.Initialize: Initialization succeeded"));
            }
            catch (Exception e)
            {
                PAFLogger.Info(string.Format("GenericPenDriver.Initialize: Initialization failed"), e);
                error = e;
                return false;
            }

            return true;
        }

        public virtual void Dispose()
        {
            if (_genericSdk != null)
            {
                // A new delegate for the same instance method compares equal to the one added in
                // Initialize, so these lines detach the original handlers.
                _genericSdk.PenConnected -= new DiscoveryHandler(PenConnectedFunc);
                _genericSdk.PenDisconnected -= new DiscoveryHandler(PenDisconnectFunc);
            }

            if (_basicPensList != null)
            {
                lock (_basicPensList)
                {
                    foreach (SerialGenericPenPair element in _basicPensList)
                    {
                        // Every still-listed pen gets a disconnect notification before the list
                        // reference is dropped.
                        NotifyPenDisconnected(element.BasicPen);
                    }

                    _basicPensList = null;
                }
            }
        }

        /// <summary>
        /// Copies under the lock, so callers get an array that later connects and disconnects do
        /// not change.
        /// </summary>
        public virtual BasicPen[] EnumeratePens()
        {
            List<BasicPen> pensList = new List<BasicPen>();
            lock (_basicPensList)
            {
                foreach (SerialGenericPenPair element in _basicPensList)
                {
                    pensList.Add(element.BasicPen);
                }
   
                return pensList.ToArray();
            }
        }

        public void SetTransferSpeed(double transferSpeed)
        {
        }

        public double GetTransferSpeed()
        {
            return 1;
        }

        public BasicPen[] EnumerateEmulatorPens() 
        {
            return new BasicPen[0];
        }

        public BasicPen CreateEmulatorPen(InternalPenType type)
        {
            return null;
        }

        public void RemoveEmulatorPen(BasicPen pen)
        {
        }

        #endregion

        #region Protected Methods


        /// <summary>
        /// Invokes PenNotify event.
        /// </summary>
        protected virtual void OnPenNotify(NotifyType type, BasicPen pen, string data)
        {
            if (PenNotify != null)
                PenNotify(type, pen, data);
        }


        /// <summary>
        /// Calls the PenConnected event
        /// </summary>
        /// <param name="pen">Pen object to be enumerated</param>
        protected void NotifyPenConnected(BasicPen pen)
        {
            if (PenConnected != null)
                PenConnected(pen);
        }

        /// <summary>
        /// Calls the PenDisconnected event
        /// </summary>
        /// <param name="pen">Pen object to be enumerated</param>
        protected void NotifyPenDisconnected(BasicPen pen)
        {
            if (PenDisconnected != null)
                PenDisconnected(pen);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Linear search comparing serials with ==, which is ordinal; returns null when nothing
        /// matches. Both shown callers hold the lock on _basicPensList while calling it.
        /// </summary>
        private SerialGenericPenPair GetPenPair(string serial)
        {
            foreach (SerialGenericPenPair element in _basicPensList)
            {
                if (serial == element.PenSerial)
                {
                    return element;
                }
            }
            return null;
        }

        private void PenConnectedFunc(IPenDiscoverable discovery)
        {
            try
            {
                // The pen is connected and its serial read before anything is listed; if either
                // throws, the outer catch logs it, nothing is stored and no event fires.
                IPen pen = discovery.ConnectPen();
                string serial = pen.GetSerial();
                PAFLogger.Info(string.Format("GenericPenDriver.PenConnectedFunc: New pen connected, id {0}", serial));
                // Preset to zero so that a failing getDeviceInfo still leaves VID and PID defined,
                // and the pen is then created with vid 0 and pid 0.
                DeviceInfo info = new DeviceInfo();
                info.ProductId = 0;
                info.VendorId = 0;
                try
                {
                    info = discovery.getDeviceInfo();
                }
                catch (Exception error)
                {
                    PAFLogger.Error(string.Format("GenericPenDriver.PenConnectedFunc: Can not get device information (PID and VID)"), error);
                }

                // Created before taking the lock, so only the list update itself is serialised.
                BasicPen newPen = CreateGenericPen(pen, serial, this, info.VendorId, info.ProductId);
                lock (_basicPensList)
                {
                    SerialGenericPenPair existingElement = GetPenPair(serial);
                    // A second connect for the same serial, for example "A1" twice with no
                    // disconnect between, replaces the old entry without raising a disconnect
                    // event for the old pen object.
                    if (existingElement != null)
                    {
                        PAFLogger.Warn(string.Format("GenericPenDriver.PenConnectedFunc: Apc dictionary already contains pen: {0}", serial));
                        _basicPensList.Remove(existingElement);
                    }

                    _basicPensList.Add(new SerialGenericPenPair(serial, newPen));
                    PAFLogger.Info(string.Format("Generic pen {0} added to the list", serial));
                }

                // Raised after the lock is released, so handlers run without holding the list lock
                // and callbacks on other threads are not blocked while they run.
                NotifyPenConnected(newPen);
            }
            catch (Exception e)
            {
                PAFLogger.Error("GenericPenDriver.PenConnectedFunc", e);
                return;
            }
        }
        private void PenDisconnectFunc(IPenDiscoverable discovery)
        {
            try
            {
                string serial;
                BasicPen detachedPen;
                SerialGenericPenPair detachedElement;

                serial = discovery.GetSerial();

                PAFLogger.Info(string.Format("GenericPenDriver.PenDisconnectFunc: Pen {0} disconnected", serial));
                detachedPen = null;

                lock (_basicPensList)
                {
                    detachedElement = GetPenPair(serial);
                    // An unknown serial is only logged and no event is raised.
                    if (detachedElement == null)
                    {
                        PAFLogger.Warn(string.Format("GenericPenDriver.PenDisconnectFunc: Apc dictionary doesn't contain key: {0}", serial));
                        return;
                    }
                    detachedPen = detachedElement.BasicPen;

                }

                lock (_basicPensList)
                {
                    // The entry found above is removed in a second locked block; the disconnect
                    // event then fires outside the lock with the pen object that had been listed.
                    _basicPensList.Remove(detachedElement);
                }

                NotifyPenDisconnected(detachedPen);
            }
            catch (Exception e)
            {
                PAFLogger.Error("GenericPenDriver.PenDisconnectFunc", e);
                return;
            }
        }

        #endregion

        protected abstract IPenSDK CreateGenericSDK();

        protected abstract BasicPen CreateGenericPen(IPen pen, string penSerial, IPenDriver penDriver, long vid, long pid);
    }
}
