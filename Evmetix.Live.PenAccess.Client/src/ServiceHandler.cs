/*
 * Tracks pens exposed by a library service over a WCF duplex channel and raises Connected,
 * Disconnected and PenNotification events for them. Pens are kept in a static dictionary keyed by
 * service address and shared by all handler instances, so callbacks and enumeration hand out the
 * same IPen object for the same address. A per-instance list makes Connected fire once per address
 * until RemovePen drops that pen. A service monitor reports when the service dies or restarts.
 * Both paths raise a disconnect for every known pen and drop the channel, and a restart then
 * reopens it and replays connects for the pens the service reports.
 */
using System;
using System.Collections.Generic;
using Evmetix.Live.PenAccess.Common.Logging;
using System.ServiceModel;
using System.Threading;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Result record of CreateAPIPen: the pen, whether this call created it, and whether its
    /// address was already marked connected before the call.
    /// </summary>
    internal class PenMeta
    {
        public IPen Pen;
        /// <summary>
        /// In stored dictionary entries this is set by any lookup that passes markConnected; in
        /// returned copies it holds the value from before that lookup.
        /// </summary>
        public Boolean ConnectedSent;
        public Boolean NewlyCreated = true;
        public PenMeta() {}
        public PenMeta(IPen pen, Boolean newlyCreated, Boolean connectedSent)
        {
            Pen = pen;
            NewlyCreated = newlyCreated;
            ConnectedSent = connectedSent;
        }

    }

    /// <summary>
    /// Multiple concurrency with no synchronization context lets WCF invoke callbacks on pool
    /// threads in parallel, so the shared collections below are guarded by locks.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class ServiceHandler : IServiceHandler, IPenConnectEventCallbacks, IDisposable
    {
        #region Members
        private IPenLibraryContract _library;
        private DuplexChannelFactory<IPenLibraryContract> _libraryChannelFactory;
        /// <summary>
        /// Shared by every ServiceHandler and keyed by service address; every access locks the
        /// dictionary object itself.
        /// </summary>
        private static readonly Dictionary<String, PenMeta> ServiceDictionary = new Dictionary<String, PenMeta>();
        /// <summary>
        /// Counts channels opened by InitializeChannel across all instances; DisposeServiceHandler
        /// empties ServiceDictionary when the count drops to zero.
        /// </summary>
        private static long _refCount = 0;
        #endregion

        #region Pen events
        public event PenConnectedDelegate Connected;
        public event PenDisconnectedDelegate Disconnected;
        public event PenNotificationDelegate PenNotification;
        #endregion

        #region Lifecycle
        /// <summary>
        /// Addresses for which this instance has raised Connected; an entry leaves only through
        /// RemovePen, so a pen still present cannot trigger Connected again.
        /// </summary>
        private List<string> connectedEventWasSendForService = new List<string>();

        private object connectedEventSendListLock = new object();

        /// <summary>
        /// Constructor for ServiceHandler.
        /// ServiceHandler is responsible for the handling of all pens
        /// </summary>
        public ServiceHandler()
        {
            PAFLogger.Info("ServiceHandler.ServiceHandler: Creating service...");

            // Subscription comes before the channel exists, so a later restart notification can
            // still open the channel through InitializeChannel.
            SubscribeForserviceMonitorEvents();

            // Create the channel factory.
            _libraryChannelFactory = ChannelFactory.Instance.CreateLibraryFactory(ServiceSettings.Instance.LibrayUrl, this);
            // InitializeChannel logs unexpected errors and leaves _library unset, but rethrows
            // LibraryException, so a version mismatch escapes the constructor.
            InitializeChannel();
        }

        /// <summary>
        /// Constructor for ServiceHandler.
        /// ServiceHandler is responsible for the handling of all pens.
        /// Used for unittesting.
        /// </summary>
        /// <param name="libraryContract">Mocked IPenLibraryContract object</param>
        internal ServiceHandler(IPenLibraryContract libraryContract)
        {
            // Test path: no channel factory, no service monitor subscription, and _refCount is not
            // incremented.
            _library = libraryContract;
            _library.SubscribeForEvents();
        }

        ~ServiceHandler()
        {
            // Same teardown as Dispose, for handlers that were never disposed.
            UnsubscribeForserviceMonitorEvents();
            DisposeServiceHandler();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create an API-pen for a specified pen service
        /// </summary>
        /// <param name="penService">Pen service</param>
        /// <returns>New instance of API-pen</returns>
        public static IPen CreateAPIPen(string penService)
        {
            // Returns only the pen; passing false leaves any stored connected mark unchanged.
            return CreateAPIPen(penService, false).Pen;
        }

        public void Dispose()
        {
            UnsubscribeForserviceMonitorEvents();
            DisposeServiceHandler();

            // Teardown has already run, so the finalizer would only repeat it.
            GC.SuppressFinalize(this);
        }

        public  string GetLog() 
        {
            return _library.GetLog();
        }
        #endregion

        #region Callbacks
        public void PenConnected(string serviceAddress)
        {
            // The work is handed to EventSynchronizer; exceptions inside it are logged and not
            // passed back to the service.
            EventSynchronizer.SendOtherEvent(() =>
            {
                try
                {
                    PAFLogger.Info(String.Format("ServiceHandler.PenConnected: Start, url: {0}", serviceAddress));

                    // Creates the pen in the shared dictionary if needed and marks its entry
                    // connected, even when the event below is then suppressed.
                    PenMeta meta = CreateAPIPen(serviceAddress, markConnected:true);

                    bool alreadyConnected = false;
                    // Check and add happen under one lock. Example: if two connect callbacks for
                    // the same URL race, the first adds the address and fires Connected, and the
                    // second finds it and returns.
                    lock (connectedEventSendListLock)
                    {
                        if (connectedEventWasSendForService.Contains(serviceAddress))
                        {
                            alreadyConnected = true;
                        }
                        else
                        {
                            connectedEventWasSendForService.Add(serviceAddress);
                        }
                    }

                    if (alreadyConnected)
                    {
                        PAFLogger.Info(String.Format("ServiceHandler.PenConnected: Connected event was already sent for this pen... ignoring...  url: {0}", serviceAddress));
                        return;
                    }

                    if (Connected != null)
                    {
                        Connected(meta.Pen);
                    }

                    PAFLogger.Info(String.Format("ServiceHandler.PenConnected: Clients notified, url: {0}", serviceAddress));
                }
                catch (Exception ex)
                {
                    PAFLogger.Error("ServiceHandler.PenConnected", ex);
                }
            });
        }

        public void PenNotified(NotifyType type, string serviceAddress, string data)
        {
            EventSynchronizer.SendOtherEvent(() =>
            {
                // Passing true marks the entry connected, creating the pen if a notification
                // arrives before any connect; unlike the other callbacks, this work has no
                // try/catch.
                PenMeta meta = CreateAPIPen(serviceAddress, true);
                if (PenNotification != null)
                {
                    PenNotification(meta.Pen, type, data);
                }
            });
        }

        public void PenDisconnected(string serviceAddress)
        {
            EventSynchronizer.SendOtherEvent(() =>
            {
                try
                {
                    PAFLogger.Info(String.Format("ServiceHandler.PenDisconnected: Start, url: {0}", serviceAddress));
                    // With no subscribers, no pen is looked up or created, but the finally block
                    // still removes the address.
                    if (Disconnected != null)
                    {
                        IPen pen = CreateAPIPen(serviceAddress);
                        Disconnected(pen);
                        PAFLogger.Info(String.Format("ServiceHandler.PenDisconnected: Clients notified, url: {0}", serviceAddress));
                    }
                }
                catch (Exception ex)
                {
                    PAFLogger.Error("ServiceHandler.PenDisconnected", ex);
                }
                finally
                {
                    // Runs even if a handler threw, so the address leaves both the dictionary and
                    // the sent list, and a later connect for it raises Connected again.
                    RemovePen(serviceAddress);
                }
            });
        }
        #endregion

        #region Interface
        /// <summary>
        /// Enumerate pens connected on PAF
        /// </summary>
        /// <returns>Array of API pen objects</returns>
        public IPen[] EnumeratePens()
        {
            PAFLogger.Info("ChannelFactory.EnumeratePens: Start.");
            // _library is null when the channel failed to open, or after disposal or service
            // death.
            if (_library == null)
            {
                throw new LibraryException(LIBRARY_ERROR.InitializeFailure);
            }

            List<IPen> penList = new List<IPen>();
            // The service returns addresses; each one is mapped to its shared API pen, which is
            // created when the address is first seen.
            string[] services = _library.EnumeratePens();
            if (services == null)
            {
                return penList.ToArray();
            }
            foreach (string service in services)
            {
                PAFLogger.Info(String.Format("ChannelFactory.EnumeratePens: {0}", service));
                penList.Add(CreateAPIPen(service));
            }
            PAFLogger.Info("ChannelFactory.EnumeratePens: Finish.");
            return penList.ToArray();
        }

        public string GetServiceVersion()
        {
            // Returns an empty string instead of throwing when no channel is open.
            return _library == null ? string.Empty : _library.GetServiceVersion();
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Create an API-pen for a specified pen service
        /// </summary>
        /// <param name="penService">Pen service</param>
        /// <returns>New instance of API-pen</returns>
        private static PenMeta CreateAPIPen(string penService, bool markConnected)
        {
            // The whole lookup-or-create runs under the dictionary lock, so concurrent callers for
            // a new address all get a single pen instance.
            lock (ServiceDictionary)
            {
                if (ServiceDictionary.ContainsKey(penService))
                {
                    PenMeta meta = new PenMeta();
                    meta.Pen = ServiceDictionary[penService].Pen;
                    // The stored ConnectedSent is read before it may be overwritten, so the
                    // returned copy reports the earlier state. Example: the first connect callback
                    // for an enumerated pen reads false and stores true; a second connect reads
                    // true.
                    Boolean oldConnectedMarker = meta.ConnectedSent = ServiceDictionary[penService].ConnectedSent;
                    if (markConnected == true)
                        ServiceDictionary[penService].ConnectedSent = markConnected;
                    return new PenMeta(meta.Pen, false, oldConnectedMarker);
                }
                else
                {
                    // Pen type and mode are parsed from the URL and select the factory that builds
                    // the concrete pen.
                    Evmetix.Live.PenAccess.Common.PenType type = Common.Util.GetTypeFromUrl(penService);
                    Evmetix.Live.PenAccess.Common.PenMode mode = Common.Util.GetModeFromUrl(penService);
                    ApiPenFactory apiPenFac = ApiPenFactory.Instance;
                    IFactory<IPen> fac = apiPenFac.GetPenFactory(type, mode);

                    IPen apiPen = fac.CreatePen(penService);

                    // The stored entry records markConnected, while the returned copy reports
                    // NewlyCreated true and ConnectedSent false.
                    ServiceDictionary[penService] = new PenMeta(apiPen, false, markConnected);

                    PAFLogger.Info(String.Format("ChannelFactory.CreateAPIPen: Api pen {0} created ", penService));
                    return new PenMeta(apiPen, true, false);
                }
            }
        }

        #region events from serviceMonitor
        private void SubscribeForserviceMonitorEvents()
        {
            ServiceMonitor.Instance.ServiceRestarted += PafServiceRestarted;
            ServiceMonitor.Instance.ServiceDied += PafServiceDied;
        }

        /// <summary>
        /// Removes the handlers added in the public constructor; both Dispose and the finalizer
        /// call this.
        /// </summary>
        private void UnsubscribeForserviceMonitorEvents()
        {
            ServiceMonitor.Instance.ServiceRestarted -= PafServiceRestarted;
            ServiceMonitor.Instance.ServiceDied -= PafServiceDied;
        }
        #endregion

        /// <summary>
        /// Removes a pen from the list of pens currently connected to PAF. 
        /// Pens are identified by their service address
        /// </summary>
        /// <param name="penService">The pens service address</param>
        private void RemovePen(string penService)
        {
            // The dictionary and the sent list use separate locks and are cleared one after the
            // other, not as a single step.
            lock (ServiceDictionary)
            {
                if (ServiceDictionary.ContainsKey(penService))
                {
                    ServiceDictionary.Remove(penService);
                }
            }

            lock (connectedEventSendListLock)
            {
                if (connectedEventWasSendForService.Contains(penService))
                {
                    connectedEventWasSendForService.Remove(penService);
                }
            }
        }

        /// <summary>
        /// Returns a snapshot of all pens currently connected to PAF. 
        /// Pens are identified by their service address
        /// </summary>
        /// <returns>All the pens connected to PAF identified by their service addresses</returns>
        private string[] GetPens()
        {
            lock (ServiceDictionary)
            {
                // Copying under the lock gives callers a stable array while callbacks keep
                // changing the dictionary; DisconnectAll depends on this because PenDisconnected
                // removes entries as it goes.
                string[] returnvalue = new string[ServiceDictionary.Keys.Count];
                ServiceDictionary.Keys.CopyTo(returnvalue, 0);
                return returnvalue;
            }
        }

        /// <summary>
        /// Initialize channel used to communicate with PAF
        /// </summary>
        private void InitializeChannel()
        {
            try
            {
                PAFLogger.Info("ChannelFactory.InitializeChannel: Initializing penLibrary channel...");
                // The proxy comes from the duplex factory built with this handler as the callback
                // target.
                _library = _libraryChannelFactory.CreateChannel();
                if (_library == null)
                {
                    throw new Exception("Failed to connect to library service");
                }
                // The count is raised as soon as a channel exists, before the version check,
                // matching the decrement in DisposeServiceHandler, which runs whenever _library is
                // set.
                Interlocked.Increment(ref _refCount);
                if (!_library.IsCompatible(CompatibilityVersion.Version))
                {
                    throw new LibraryException(LIBRARY_ERROR.VersionIncompatible);
                }
                // The handler registers for callbacks only after the version check passes.
                _library.SubscribeForEvents();
                PAFLogger.Info("ChannelFactory.InitializeChannel: Initializing succeeded!");
            }
            catch (LibraryException)
            {
                // Library errors propagate to the caller; any other exception is only logged.
                throw;
            }
            catch (Exception ex)
            {
                PAFLogger.Error("ServiceHandler.InitializeChannel: Unexpected exception caught.", ex);
            }
        }

        /// <summary>
        /// Called by, PAF Service, when the PAF Service has been restarted.
        /// This function will analyze pending lifecycle events and re-create the 
        /// internal state of the object, and send out new lifecycle events if needed.
        /// </summary>
        private void PafServiceRestarted()
        {
            PAFLogger.Info("ChannelFactory.PafServiceRestarted: Handling PAF service restart...");

            // A disconnect is raised for every known pen before the old channel is dropped, so
            // clients see each pen leave before any reconnect.
            DisconnectAll();
            //Dispose old library 
            DisposeServiceHandler();
            PAFLogger.Info("DisconnectAll proccessed");

            InitializeChannel(); //Create a new channel
            PAFLogger.Info("InitializeChannel proccessed");

            //Restore lifecycle events
            if (_library == null)
            {
                // If no new channel could be opened, no pens are restored; a later restart
                // notification runs this path again.
                return;
            }
            // A null list from the service counts as no pens.
            string[] activePens = _library.EnumeratePens() ?? new string[0];
            PAFLogger.Info("Found " + activePens.Length + " pens");

            foreach (string penService in activePens)
            {
                // Replays connect callbacks; because RemovePen cleared the dictionary and the sent
                // list, each pen raises a fresh Connected.
                PenConnected(penService);
            }

        }

        /// <summary>
        /// Called by DLP when the PAF service has died. 
        /// </summary>
        private void PafServiceDied()
        {
            PAFLogger.Info("ChannelFactory.PafServiceDied: Handling PAF service death...");

            //Generate a disconnect event for all pens
            DisconnectAll();
            // Unlike a restart, no new channel is opened here; EnumeratePens throws until a
            // restart notification reinitializes the channel.
            DisposeServiceHandler();
        }

        private void DisconnectAll()
        {
            // Iterates a snapshot because each disconnect removes its pen from the dictionary.
            string[] unsubscribedPens = GetPens();
            foreach (string penService in unsubscribedPens)
            {
                PenDisconnected(penService);
                // Waits, with a 60000 ms limit per pen, for the queued disconnect to be handled
                // before moving to the next pen.
                EventSynchronizer.WaitForEventToProcess(60000);
            }
        }

        private void DisposeServiceHandler()
        {
            try
            {
                PAFLogger.Info("ServiceHandler.Dispose: Dispose service...");
                if (_library != null)
                {
                    //When the last ServiceHandler is disposed we destroy the dictionary.
                    //The dictionary is static and means that it is shared between all instances.
                    Interlocked.Decrement(ref _refCount);
                    // Zero means no instance holds a counted channel, so the shared pen table is
                    // emptied. Example: two handlers open channels and the count is 2; the first
                    // dispose leaves 1 and keeps the pens, and the second reaches 0 and clears
                    // them.
                    if (_refCount == 0L)
                    {

                        lock (ServiceDictionary)
                        {
                            ServiceDictionary.Clear();
                        }
                    }
                    // Unsubscribes before closing so the service stops sending callbacks on this
                    // channel.
                    _library.UnsubscribeFromEvents();
                    IClientChannel channel = _library as IClientChannel;
                    if (channel != null)
                    {
                        channel.Close();
                    }
                    _library = null;
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Info("ServiceHandler.Dispose: Exception during dispose...", ex);
                // If unsubscribing or closing throws, the channel is aborted instead; when
                // _library is already null the cast yields null and nothing is aborted.
                IClientChannel faultedChannel = _library as IClientChannel;
                if (faultedChannel != null)
                {
                    faultedChannel.Abort();
                }
            }
            finally
            {
                // Clearing in finally leaves the handler in the no-channel state that
                // EnumeratePens and GetServiceVersion check for.
                _library = null;
            }
        }
        #endregion
    }
}
