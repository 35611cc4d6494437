/*
 * Adapts a pen SDK's connect and disconnect events to IPenDriver, so that a subclass only has to
 * supply the SDK and wrap each connected IPen in a BasicPen. Initialize gets the SDK from the
 * subclass, attaches the two handlers before calling the SDK's own Initialize, and sets the
 * initialized flag only if every step succeeds. After that, each SDK connect adds a serial/pen
 * pair to a list and each disconnect removes one; the list is also the lock object. The driver's
 * own events are raised after the lock is released. The emulator-pen and transfer-speed members
 * return fixed answers.
 */
using System;
using System.Collections.Generic;
using Evmetix.GenericPenInterfaces;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    //generic driver class
    internal abstract class GeneriPenDriver :  IPenDriver
    {
        // =========================================================================================
        // Members
        // =========================================================================================
        protected IPenSDK _genericSdk;

        /// <summary>
        /// Pairs each connected pen's serial with its BasicPen and also serves as the lock for
        /// every access. Entries are not unique by serial, because a repeated connect still appends
        /// a new pair. Dispose sets the list to null.
        /// </summary>
        private List<SerialGenericPenPair> _basicPensList;

        /// <summary>
        /// Stays false if CreateGenericSDK returns null or if any step of Initialize throws;
        /// nothing shown resets it.
        /// </summary>
        private bool _initialized;

        // =========================================================================================
        // Constructor
        // =========================================================================================

        public GeneriPenDriver()
        {
            _basicPensList = new List<SerialGenericPenPair>();
        }

        // =========================================================================================
        // Abstract implementations
        // =========================================================================================

        protected abstract IPenSDK CreateGenericSDK();
        /// <summary>
        /// Called once per connection; vid and pid are 0 when the device information could not be
        /// read.
        /// </summary>
        protected abstract BasicPen CreateGenericPen(IPen pen, string penSerial, IPenDriver penDriver, long vid, long pid);

        // =========================================================================================
        // IPenDriver
        // =========================================================================================
        public event PenConnectedDelegate PenConnected;
        public event PenConnectedDelegate PenDisconnected;
        public event SpecificPenNotifyDelegate PenNotify;

        public bool Initialized
        {
            get { return _initialized; }
        }

        //create generic sdk
        public virtual bool Initialize(out Exception error)
        {
			// A null SDK makes the method return false with error still null, while an exception
			// returns false with error set, so a caller can tell the two apart.
			error = null;

            try
            {
                PAFLogger.Info("GeneriPenDriver.Initialize: Initialization...");

                // Create generic SDK.
                _genericSdk = CreateGenericSDK();

                // Returns without logging and without attaching handlers, so no pen events will
                // ever arrive.
                if(_genericSdk == null)
                {
                    // Return false.
                    return false;
                }

                // Add handle pen connected and pen disconnected.
                _genericSdk.PenConnected += PenConnectedFunc;
                _genericSdk.PenDisconnected += PenDisconnectFunc;

                // Initialize generic SDK.
                _genericSdk.Initialize();

                // Set initialized flag.
                _initialized = true;

                PAFLogger.Info("GeneriPenDriver.Initialize: Initialization succeeded");
            }
            catch (Exception ex)
            {
                // By this point the handlers may already be attached to the SDK, if the SDK's
                // Initialize call was the step that threw.
                PAFLogger.Info("GeneriPenDriver.Initialize: Initialization failed", ex);
                error = ex;
                return false;
            }

            // Return true;
            return true;
        }

        public virtual void Dispose()
        {
            // Covers a second Dispose call, since the first one sets the list to null.
            if (_basicPensList == null)
            {
                return;
            }

            // Disconnect events are raised while the lock is held, so subscribers run inside it.
            lock(_basicPensList)
            {
                // Notify for all pens.
                foreach (var penPair in _basicPensList)
                {
                    NotifyPenDisconnected(penPair.BasicPen);
                }

                // Clear list.
                _basicPensList = null;
            }
        }

        /// <summary>
        /// Copies the pens under the lock, so the returned array does not change when pens later
        /// connect or disconnect.
        /// </summary>
        public virtual BasicPen[] EnumeratePens()
        {
            var basicPens = new List<BasicPen>();

            lock(_basicPensList)
            {
                // Add basic pen to list.
                foreach (var pen in _basicPensList)
                {
                    // Add pen to list.
                    basicPens.Add(pen.BasicPen);
                }
            }

            // Return list.
            return basicPens.ToArray();
        }

        #region Temporary method

        public void SetTransferSpeed(double transferSpeed)
        {
            // Do nothing.
        }

        #endregion

        #region Emulator Pen methods (basics pens)

        public double GetTransferSpeed()
        {
            // Fixed value; SetTransferSpeed does not affect it.
            return 1;
        }

        public BasicPen[] EnumerateEmulatorPens()
        {
            // Return empty array. No emulator pens.
            return new BasicPen[0];
        }

        public BasicPen CreateEmulatorPen(InternalPenType type)
        {
            // Returns null for every type, because this driver has no emulator pens.
            return null;
        }

        public void RemoveEmulatorPen(BasicPen pen)
        {
            // Do nothing. No emulator pens.
        }

        protected virtual void OnPenNotify(NotifyType type, BasicPen pen, String data)
        {
            // Reading the event into a local first means an unsubscribe on another thread between
            // the check and the call cannot make the invocation hit null.
            var penNotifyListeners = PenNotify;

            {
                if (penNotifyListeners != null)
                {
                    // Notify pen notify listeners.
                    penNotifyListeners(type, pen, data);
                }
            }
        }

        #endregion

        // =========================================================================================
        // Utilies
        // =========================================================================================

        protected void NotifyPenConnected(BasicPen pen)
        {
            // Subscribers run synchronously on the calling thread, which for connections is
            // whichever thread the SDK raises its event on.
            if(PenConnected != null)
            {
                // Notify pen connected.
                PenConnected(pen);
            }
        }

        protected void NotifyPenDisconnected(BasicPen pen)
        {
            if(PenDisconnected != null)
            {
                // Notify pen disconnected.
                PenDisconnected(pen);
            }
        }

        /// <summary>
        /// Linear scan returning the first pair whose serial equals the given one, or null. Callers
        /// hold the lock on the list.
        /// </summary>
        private SerialGenericPenPair GetPenPair(string serial)
        {
            foreach (var penPair in _basicPensList)
            {
                if (serial == penPair.PenSerial)
                {
                    return penPair;
                }
            }

            return null;
        }

        // =========================================================================================
        // Event handlers
        // =========================================================================================

        //Main func called when pen connect. (specific)
        private void PenConnectedFunc(IPenDiscoverable discovery)
        {
            IPen penInstance;
            string penSerial;
            DeviceInfo deviceInfo;
            BasicPen newBasicPen;
            SerialGenericPenPair penPair;
   
            try
            {
                // If connecting or reading the serial throws, nothing is added and the outer catch
                // logs the error.
                penInstance = discovery.ConnectPen();

                // Get pen serial.
                penSerial = penInstance.GetSerial();


                PAFLogger.Info("GeneriPenDriver.PenConnectedFunc: New pen connected, id " + penSerial);   

                // Init device information.
                deviceInfo.ProductId = 0;
                // These zero defaults stay in place when getDeviceInfo throws, so the pen is still
                // created, with vid 0 and pid 0.
                deviceInfo.VendorId = 0;

                try
                {
                    // Get device Information.
                    deviceInfo = discovery.getDeviceInfo();
                }
                catch(Exception ex)
                {
                    // Log error.
                    PAFLogger.Error("GeneriPenDriver.PenConnectedFunc: Can not get device information (PID and VID)", ex);
                }

                // Create basic pen.
                newBasicPen = CreateGenericPen(penInstance, penSerial, this, deviceInfo.VendorId, deviceInfo.ProductId);

                // The pen is created before the lock is taken, so subscriber-independent
                // construction work does not block enumeration.
                lock (_basicPensList)
                {
                    penPair = GetPenPair(penSerial);

                    // A duplicate serial is only logged. The new pair is still appended, so a
                    // later disconnect finds and removes the earlier entry first.
                    if(penPair != null)
                    {
                        PAFLogger.Warn("GeneriPenDriver.PenConnectedFunc: Apc dictionary already contains pen: " + penSerial);
                    }

                    // Add pen to the list of connected pens.
                    _basicPensList.Add(new SerialGenericPenPair(penSerial, newBasicPen));

                    PAFLogger.Info(String.Format("Generic pen {0} added to the list", penSerial));
                }

                // Notify pen connected.
                NotifyPenConnected(newBasicPen);
            }
            catch(Exception ex)
            {
                // Every failure is caught here so that no exception propagates back into the SDK's
                // event raising.
                PAFLogger.Error("GeneriPenDriver.PenConnectedFunc", ex);
            }
        }

        //Main func called when pen disconnect. (specific)
        private void PenDisconnectFunc(IPenDiscoverable discovery)
        {
            string penSerial;
            BasicPen basicPen;
            SerialGenericPenPair penPair;

            try
            {
                // Get pen serial.
                penSerial = discovery.GetSerial();

                // The serial comes directly from the discovery object; no pen connection is opened
                // for a disconnect.
                PAFLogger.Info(String.Format("GeneriPenDriver.PenDisconnectFunc: Pen {0} disconnected", penSerial));  

                basicPen = null;
                penPair = null;

                lock (_basicPensList)
                {
                    penPair = GetPenPair(penSerial);
                    
                    if (penPair == null)
                    {
                        PAFLogger.Warn("GeneriPenDriver.PenDisconnectFunc: Apc dictionary doesn't contain key: " + penSerial);
                        // An unknown serial ends the handler here, inside the try, so no
                        // disconnect event is raised.
                        return;
                    }

                    basicPen = penPair.BasicPen;
                }

                // Removes the pair found by the lookup above; the pen itself was captured earlier
                // so it can be passed to subscribers after the lock is released.
                lock (_basicPensList)
                {
                    // Remove pen from list.
                    _basicPensList.Remove(penPair);
                }

                //Notify disconnect
                NotifyPenDisconnected(basicPen);
            }
            catch (Exception ex)
            {
                // Logged and swallowed for the same reason as in the connect handler.
                PAFLogger.Error("GeneriPenDriver.PenDisconnectFunc", ex);
            }
        }
    }
}
