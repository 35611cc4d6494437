/*
 * Implements the main library contract that clients call first: version checks, adding and
 * removing emulator pens, listing pens, the log and transfer speed. These calls are forwarded to
 * GenericPenManager or PAFLogger. It also relays pen connect, disconnect and notify events from
 * the manager to clients over their callback channels. The service runs as one shared instance
 * with concurrent calls, so its three private events form the common subscriber list.
 * SubscribeForEvents adds the calling client's callback methods, and UnsubscribeFromEvents or a
 * closed channel removes them.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenDriver;
using System.Reflection;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary>
    /// This service shall be hand out as base communication interface from PenLibrary.
    /// This give us the ability to do servicediscovery when bringing up new services
    /// We also have the ability to give versioninformation
    /// </summary>
    [ErrorBehavior(typeof(LibraryErrorHandler))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal partial class PenLibraryContractImpl : IPenLibraryContract, IEventContainerContract
    {
        /// <summary>
        /// These hold client callback methods; each subscription adds one delegate to each of the
        /// three events.
        /// </summary>
        private event PenEventDelegate Connected;
        private event PenEventDelegate Disconnected;
        private event PenSpecificEventDelegate Notified;

        #region Constructor
        /// <summary>
        /// Hooks the manager's events when the host builds its single instance, so driver events
        /// reach the relay handlers below.
        /// </summary>
        public PenLibraryContractImpl()
        {
            var penManager = GenericPenManager.Instance;
            penManager.PenConnected += new PenEventDelegate(InstancePenConnected);
            penManager.PenDisconnected += new PenEventDelegate(InstancePenDisconnected);
            penManager.PenNotify += new PenSpecificEventDelegate(InstPenNotify);

            PAFLogger.Info("PenLibraryContractImpl object created");
        }
        #endregion

        #region IPenLibraryContract Implementation
        public uint GetVersion()
        {
            return CompatibilityVersion.Version;
        }

        public bool IsCompatible(uint clientVersion)
        {
            PAFLogger.Info(String.Format("PenLibraryContractImpl.IsCompatible: client version {0}, service version {1}", 
                clientVersion, CompatibilityVersion.Version));

            // Older or equal clients pass: with service version 5, client 4 or 5 is compatible and
            // client 6 is not.
            return clientVersion <= CompatibilityVersion.Version;
        }

        public string AddEmulatorPen(InternalPenType type)
        {
            return GenericPenManager.Instance.CreateEmulatorPen(type);
        }

        public void RemoveEmulatorPen(string endPointAddress)
        {
            GenericPenManager.Instance.RemoveEmulatorPen(endPointAddress);
        }

        public string[] EnumeratePens()
        {
            return GenericPenManager.Instance.EnumeratePens();
        }

        public string[] EnumerateEmulatorPens()
        {
            return GenericPenManager.Instance.EnumerateEmulatorPens();
        }

        public string GetLog()
        {
            return PAFLogger.GetCurrentLog();
        }

        public void SetTransferSpeed(double transferSpeed)
        {
            GenericPenManager.Instance.SetTransferSpeed(transferSpeed);
        }

        public double GetTransferSpeed()
        {
            return GenericPenManager.Instance.GetTransferSpeed();
        }

        public string GetServiceVersion()
        {
            // Reports the assembly version, which is separate from the CompatibilityVersion used
            // by GetVersion and IsCompatible.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        #endregion

        #region IEventContainerContractImplementation
        public void SubscribeForEvents()
        {
            // OperationContext.Current exists only inside a service call, so a client must call
            // this over a duplex channel.
            var callback = OperationContext.Current.GetCallbackChannel<IPenConnectEventCallbacks>();
            Connected += new PenEventDelegate(callback.PenConnected);
            Disconnected += new PenEventDelegate(callback.PenDisconnected);
            Notified += new PenSpecificEventDelegate(callback.PenNotified);

            var comm = (ICommunicationObject)callback;
            // Closed is hooked so ObjClosed can drop the delegates; subscribing twice adds a
            // second set, and that client then gets each event twice.
            comm.Closed += new EventHandler(ObjClosed);
        }

        public void UnsubscribeFromEvents()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IPenConnectEventCallbacks>();
            // Removal with -= matches target object and method, so it only removes delegates if
            // the same callback object comes back here.
            Connected -= new PenEventDelegate(callback.PenConnected);
            Disconnected -= new PenEventDelegate(callback.PenDisconnected);
            Notified -= new PenSpecificEventDelegate(callback.PenNotified);
        }

        // A subscriber whose channel closes without unsubscribing stops getting events.
        private void ObjClosed(object sender, EventArgs e)
        {
            var callback = (IPenConnectEventCallbacks)sender;
            Connected -= new PenEventDelegate(callback.PenConnected);
            Disconnected -= new PenEventDelegate(callback.PenDisconnected);
            Notified -= new PenSpecificEventDelegate(callback.PenNotified);
        }
        #endregion

        // Each subscriber is called on its own, so one that has gone away does not keep the event
        // from the others.
        private static void Raise(Delegate subscribers, string eventName, params object[] args)
        {
            foreach (Delegate subscriber in subscribers.GetInvocationList())
            {
                try
                {
                    // DynamicInvoke wraps a subscriber's exception in TargetInvocationException,
                    // which is what gets logged; args must match the delegate's parameters in
                    // number and order.
                    subscriber.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    PAFLogger.Error(string.Format("Exception in {0} event", eventName), ex);
                }
            }
        }

        // Called from driver.
        void InstancePenDisconnected(String serviceAddress)
        {
            try
            {
                // Copying the event to a local first means a concurrent unsubscribe between the
                // null check and the call cannot leave the call with null.
                var disconnected = Disconnected;
                if (disconnected != null)
                {
                    Raise(disconnected, "Disconnected", serviceAddress);
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers failures outside the per-subscriber calls, so no
                // exception goes back into the manager that raised the event.
                PAFLogger.Error("Exception in Notified event", ex);
            }
        }

        // Called from driver.
        void InstancePenConnected(String serviceAddress)
        {
            try
            {
                var connected = Connected;
                if (connected != null)
                {
                    Raise(connected, "Connected", serviceAddress);
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Error("Exception in Connected event", ex);
            }
        }

        // Called from driver.
        void InstPenNotify(NotifyType type, string serviceAddress, string data)
        {
            try
            {
                var notified = Notified;
                if (notified != null)
                {
                    // Arguments follow the delegate's order: type, then address, then data.
                    Raise(notified, "Notified", type, serviceAddress, data);
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Error("Exception in Notified event", ex);
            }
        }
    }
}
