/*
 * Adapts the pen controller singleton and the emulator's PenManager singleton to IPenDriver. Each
 * native pen is wrapped in an AthenaPen and kept as a pair in a list that is locked on itself, so
 * native events can be traced back to their wrapper. Initialize subscribes to the controller's
 * connect event and wraps every pen the controller already reports. Native connect, disconnect and
 * notification events then become the PenConnected, PenDisconnected and PenNotify events. Emulator
 * pens bypass that list: they are created, enumerated and removed directly in PenManager's pen
 * collection, under a lock on that collection.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenDriver;
using Evmetix.Live.PenDriver.Emulator;
using Pen = Evmetix.Live.PenDriver.Pen;
using EmulatorPen = Evmetix.Live.PenDriver.Emulator.Pen;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class AthenaPenDriver : IPenDriver, IDisposable
    {
        #region BasicNativePenPair
        /// <summary>
        /// Ties a native pen to the wrapper handed to callers; GetPenPair compares a native pen
        /// with NativePen using == to find its wrapper.
        /// </summary>
        internal class BasicNativePenPair
        {
            public global::Evmetix.Live.PenDriver.Pen NativePen;

            public AthenaPen BasicPen;

            public BasicNativePenPair(global::Evmetix.Live.PenDriver.Pen native, AthenaPen basicPen) 
            {
                BasicPen = basicPen;
                NativePen = native;
            } 
        }
        #endregion //BasicNativePenPair

        /// <summary>
        /// Guarded by lock on the list object itself. A second pair for the same native pen is
        /// logged but still appended, so lookups return the earlier pair.
        /// </summary>
        private List<BasicNativePenPair> _athenaPensList;
        private PenController _athenaConnector;
        private bool _initialized;
        /// <summary>
        /// Only USB and Bluetooth have entries, so any other native connection type makes the
        /// indexer in AddNewPenToList throw; that throw is caught there and the pen keeps the Usb
        /// default.
        /// </summary>
        private Dictionary<global::Evmetix.Live.Common.ConnectionType, ConnectionType> _connectionTypesDict;

        public AthenaPenDriver()
        {
            _athenaPensList = new List<BasicNativePenPair>();
            _connectionTypesDict = new Dictionary<global::Evmetix.Live.Common.ConnectionType, ConnectionType>();
            _connectionTypesDict[global::Evmetix.Live.Common.ConnectionType.USBPEN] = ConnectionType.Usb;
            _connectionTypesDict[global::Evmetix.Live.Common.ConnectionType.BLUETOOTHPEN] = ConnectionType.Bluetooth;
        }

        public event PenConnectedDelegate PenConnected;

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
        /// Returns false with the exception in error if any step throws; in that case _initialized
        /// stays false.
        /// </summary>
        public bool Initialize(out Exception error)
        {
            error = null;

            try
            {
                PAFLogger.Info(string.Format("AthenaPenDriver.Initialize: Initialization..."));

                _athenaConnector = PenController.Instance;
                // Pens that connect later get their per-pen handlers in
                // _athenaConnector_ConnectedEvent; pens already present are wired in the loop
                // below.
                _athenaConnector.ConnectedEvent += new global::Evmetix.Live.PenDriver.PenController.ConnectedEventHandler(_athenaConnector_ConnectedEvent);

                IEnumerable<Pen> pens = _athenaConnector.Pens;
                foreach (global::Evmetix.Live.PenDriver.Pen pen in pens)
                {
                    pen.DisconnectedEvent += new global::Evmetix.Live.PenDriver.Pen.DisconnectedEventHandler(Pen_DisconnectedEvent);
                    pen.NotificationEvent += new global::Evmetix.Live.PenDriver.Pen.NotificationEventHandler(Pen_NotificationEvent);
                    AddNewPenToList(pen);
                }

                // Set only after every pen reported at start-up has been wired and wrapped.
                _initialized = true;

                PAFLogger.Info(string.Format("AthenaPenDriver.Initialize: Initialization succeeded"));
            }
            catch (Exception ex)
            {              
                PAFLogger.Info(string.Format("AthenaPenDriver.Initialize: Initialization failed"), ex);
                error = ex;
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            // Does nothing if Initialize never got as far as fetching the controller.
            if (_athenaConnector != null)
            {
                _athenaConnector.ConnectedEvent -= new global::Evmetix.Live.PenDriver.PenController.ConnectedEventHandler(_athenaConnector_ConnectedEvent);
                IEnumerable<Pen> pens = _athenaConnector.Pens;
                lock (_athenaPensList)
                {
                    foreach (BasicNativePenPair pair in _athenaPensList)
                    {
                        pair.NativePen.DisconnectedEvent -= new global::Evmetix.Live.PenDriver.Pen.DisconnectedEventHandler(Pen_DisconnectedEvent);
                        pair.NativePen.NotificationEvent -= new global::Evmetix.Live.PenDriver.Pen.NotificationEventHandler(Pen_NotificationEvent);
                        AthenaPen basicPen = pair.BasicPen;                        

						// Subscribers see PenDisconnected for each remaining pen, while the list
						// lock is held, before its wrapper is disposed.
						if (PenDisconnected != null)
                        {
                            PenDisconnected(basicPen);
                        } 

                        basicPen.Dispose();
                    }
                    // The driver tracks no pens after this point.
                    _athenaPensList = null;
                }
            }
        }

#region EnumeratePens
        public BasicPen[] EnumeratePens()
        {
            List<BasicPen> penList = new List<BasicPen>();
            lock (_athenaPensList)
            {
                foreach (BasicNativePenPair pair in _athenaPensList)
                {
                    penList.Add(pair.BasicPen);
                }
            }
            return penList.ToArray();
        }
#endregion        

#region EnumerateEmulatorPens

        /// <summary>
        /// Builds a fresh AthenaEmulatorPen wrapper on every call, so two calls return different
        /// wrapper objects for the same emulator pen.
        /// </summary>
        public BasicPen[] EnumerateEmulatorPens()
        {
            List<BasicPen> penList = new List<BasicPen>();
            lock (PenManager.Instance.Pens)
            {
                foreach (var pen in PenManager.Instance.Pens)
                {
                    penList.Add(new AthenaEmulatorPen(pen, this));
                }
            }
            return penList.ToArray();
        }

#endregion

#region CreateEmulatorPen
        /// <summary>
        /// The new emulator pen's info JSON gets its "pid" number replaced so that the pen reports
        /// the requested type. For example, "pid":42 becomes "pid":1808 for TigerPen, the same
        /// product id that AddNewPenToList maps back to TigerPen. Any other type keeps the JSON
        /// unchanged.
        /// </summary>
        public BasicPen CreateEmulatorPen(InternalPenType type)
        {
            BasicPen ret;

            EmulatorPen pen = new EmulatorPen();

            try
            {
                switch (type)
                {
                    case InternalPenType.TigerPen:
                        pen.InfoJson = Regex.Replace(pen.InfoJson, "\"pid\":\\d+", "\"pid\":1808", RegexOptions.IgnoreCase);
                        break;
                    case InternalPenType.ProfessionalPen:
                        pen.InfoJson = Regex.Replace(pen.InfoJson, "\"pid\":\\d+", "\"pid\":1796", RegexOptions.IgnoreCase);
                        break;
                }
            }
            catch
            {
            }
            // Any failure inside the replacement is swallowed, leaving the JSON as it was, and
            // creation continues.
            string id = pen.Id.ToString();
            ret = new AthenaEmulatorPen(type, pen, this);
            // Locks the same collection object that EnumerateEmulatorPens and RemoveEmulatorPen
            // lock.
            lock (PenManager.Instance.Pens)
            {
                PenManager.Instance.Add(pen);
            }

            PAFLogger.Info(string.Format("AthenaPenDriver.CreateEmulator: Athena pen emulator created, id {0}", id));

            return ret;
        }        

#endregion

#region RemoveEmulatorPen
        public void RemoveEmulatorPen(BasicPen pen)
        {
            // A null pen, or one that is not an AthenaEmulatorPen, is ignored without error. An
            // emulator wrapper whose native pen is not an EmulatorPen throws an invalid-parameter
            // fault.
            AthenaEmulatorPen athenaPen = pen as AthenaEmulatorPen;
            if (athenaPen != null)
            {
                EmulatorPen nativePen = athenaPen.GetNativePen() as EmulatorPen;                
                if (nativePen == null)
                {
                    PAFLogger.Info(
                        string.Format("AthenaPenDriver.RemoveEmulatorPen: Expected athena pen but got different"));

                    throw (ErrorFactory.CreateFaultException(PEN_ERROR.PAF_INVALIDPARAMETER));
                }
                
                string id = pen.GetID();

                lock (PenManager.Instance.Pens)
                {
                    PenManager.Instance.Remove(nativePen);
                }
                PAFLogger.Info(
                    string.Format("AthenaPenDriver.RemoveEmulatorPen: Athena pen emulator removed, id {0}",
                                  id));
            }
        }
#endregion

#region SetTransferSpeed
        /// <summary>
        /// Transfer speed. Multiplier.
        /// 1.0 - realtime
        /// Parameter &gt; 1.0 - faster transfer
        /// Parameter &lt; 1.0 - slower transfer
        /// </summary>
        public void SetTransferSpeed(double transferSpeed)
        {
            // Zero, negative and NaN values fail this test and are silently ignored, leaving the
            // previous multiplier in place.
            if (transferSpeed > 0)
            {
                PenManager.Instance.TransferSpeedMultiplier = transferSpeed;
                PAFLogger.Info(string.Format("AthenaPenDriver.SetTransferSpeed: Transfer speed was set to {0}", transferSpeed));
            }
        }

        public double GetTransferSpeed()
        {
            return PenManager.Instance.TransferSpeedMultiplier;
        }
#endregion 

        /// <summary>
        /// Raising goes through this virtual method, so a subclass can intercept notifications.
        /// </summary>
        protected virtual void OnPenNotify(NotifyType type, BasicPen pen, string data)
        {
            if (PenNotify != null)
            {
                PenNotify(type, pen, data);
            }
        }

        #region Athena Specific
        /// <summary>
        /// Linear scan that returns the first matching pair, or null if none matches. Every caller
        /// shown holds the list lock while calling it.
        /// </summary>
        private BasicNativePenPair GetPenPair(Pen pen)
        {           
            foreach(BasicNativePenPair pair in _athenaPensList)
            {
                if (pen == pair.NativePen)
                {
                    return pair;
                }
            }
            return null;
        }

        /// <summary>
        /// Add new native Athena pen to the list.
        /// </summary>        
        private AthenaPen AddNewPenToList(global::Evmetix.Live.PenDriver.Pen pen)
        {
            string id = pen.Id.ToString();
            PAFLogger.Info(string.Format("Athena pen {0} added to the list", id));

            // Defaults are LivePen2, Usb and not emulated. If probing throws part way, values
            // already set are kept: ProductId 1808 with an unmapped connection type yields
            // TigerPen, Usb and not emulated.
            InternalPenType penType = InternalPenType.LivePen2;
            ConnectionType connection = ConnectionType.Usb;
            bool isEmulated = false;
            try
            {
                if(pen.ProductId == 1808)
                {
                    penType = InternalPenType.TigerPen;
                }
                else if(pen.ProductId == 1796)
                {
                    penType = InternalPenType.ProfessionalPen;
                }

                connection = _connectionTypesDict[pen.GetConnectionType()];
                isEmulated = pen.IsEmulated();
            }
            catch
            {
                PAFLogger.Info(string.Format("Athena pen {0} failed to get pen type", id));
            }

            AthenaPen basicPen = new AthenaPen(penType, pen, id, isEmulated, connection, this);

            // A default id is only logged. The wrapper's GetID is read again, a warning follows if
            // it is still default, and the pen is added either way.
            if (Util.IsDefaultId(id))
            {
                PAFLogger.Info("Pen id is default, refreshing...");
                if (Util.IsDefaultId(basicPen.GetID()))
                {
                    PAFLogger.Warn("Refresh of pen id failed, id is still default...");
                }
            }

            // The wrapper is built before the lock is taken; only the duplicate check and the
            // append happen under it.
            lock (_athenaPensList)
            {
                BasicNativePenPair item = GetPenPair(pen);
                if (item != null)
                {
                    PAFLogger.Warn(string.Format("AthenaPenDriver.AddNewPenToList: Athena dictionary already contains pen: {0}", id));
                }

                _athenaPensList.Add(new BasicNativePenPair(pen, basicPen));
            }

            return basicPen;
        }

        /// <summary>
        /// Per-pen handlers are attached before the pen is added to the list. Any exception is
        /// logged and not rethrown, so PenConnected is not raised if an earlier step fails.
        /// </summary>
        void _athenaConnector_ConnectedEvent(object sender, global::Evmetix.Live.PenDriver.Pen nativePen)
        {
            try
            {
                string id = nativePen.Id.ToString();                

                nativePen.DisconnectedEvent += new Pen.DisconnectedEventHandler(Pen_DisconnectedEvent);
                nativePen.NotificationEvent += new Pen.NotificationEventHandler(Pen_NotificationEvent);                    

                PAFLogger.Info(string.Format("AthenaPenDriver._athenaConnector_ConnectedEvent: New pen connected, id {0}", id));

                AthenaPen basicPen = AddNewPenToList(nativePen);

                // Notify subscriber that new pen is connected
                if (PenConnected != null)
                {
                    PenConnected(basicPen);
                }
            }
            catch(Exception e)
            {
                PAFLogger.Error("AthenaPenDriver._athenaConnector_ConnectedEvent", e);
            }
        }

        /// <summary>
        /// Unknown pens are logged and ignored. Lookup and removal use two separate lock blocks,
        /// and PenDisconnected and Dispose run outside the lock.
        /// </summary>
        private void Pen_DisconnectedEvent(Pen nativePen)
        {
            try
            {
                string id = nativePen.Id.ToString();

                PAFLogger.Info(string.Format("AthenaPenDriver.Pen_DisconnectedEvent: Pen {0} disconnected", id));

                AthenaPen penToDispose = null;

                BasicNativePenPair penPair = null;
                lock (_athenaPensList)
                {
                    penPair = GetPenPair(nativePen);

                    if (penPair == null)
                    {
                        PAFLogger.Warn(string.Format("AthenaPenDriver.Pen_DisconnectedEvent: Athena dictionary doesn't contain key: {0}", nativePen.Id));
                        return;
                    }

                    penToDispose = penPair.BasicPen;
                }

                lock (_athenaPensList)
                {
                    _athenaPensList.Remove(penPair);
                }

                // Notify app that a pen has been disconnected
                if (PenDisconnected != null)
                {
                    PenDisconnected(penToDispose);
                }                
                // Disposal follows the event, so subscribers still receive a live wrapper.
                penToDispose.Dispose();
            }
            catch(Exception e)
            {
                PAFLogger.Error("AthenaPenDriver.Pen_DisconnectedEvent", e);
            }
        }

        /// <summary>
        /// Only the first size bytes of the payload are decoded as UTF-8. A size that is negative
        /// or larger than the payload makes GetString throw, which is caught and logged, and no
        /// PenNotify is raised.
        /// </summary>
        private void Pen_NotificationEvent(Pen nativePen, short size, byte[] payload)
        {
            try
            {
                string id = nativePen.Id.ToString();

                PAFLogger.Info(string.Format("AthenaPenDriver.Pen_NotificationEvent: Pen {0} notify", id));                

                AthenaPen penToNotify = null;

                BasicNativePenPair penPair = null;
                lock (_athenaPensList)
                {
                    penPair = GetPenPair(nativePen);

                    if (penPair == null)
                    {
                        PAFLogger.Warn(string.Format("AthenaPenDriver.Pen_NotificationEvent: Athena dictionary doesn't contain key: {0}", nativePen.Id));
                        return;
                    }
                    
                    penToNotify = penPair.BasicPen;
                }                

                // For Athena pens payload stores public key  
                string notify = System.Text.Encoding.UTF8.GetString(payload, 0, size);

                PAFLogger.Info(string.Format("AthenaPenDriver.Pen_NotificationEvent notify text {0}: ", notify));

                // The decoded text is raised as a PenNotification together with the wrapper that
                // was found under the lock.
                OnPenNotify(NotifyType.PenNotification, penToNotify, notify);
            }
            catch(Exception e)
            {
                PAFLogger.Error("AthenaPenDriver.Pen_NotificationEvent", e);
            }
        }
        #endregion //Athena Specific
    }
}
