/*
 * Keeps a map from service path to a running WCF host and its idle timer. Subclasses decide the
 * path, the service object and the contract, and how a pen is read back from a host. CreateService
 * either reuses a host already in the map or opens a new one through StartService, retrying while
 * the address is taken. Closing and faulting return through the hosts' Closed and Faulted events:
 * OnHostClosed drops the map entry, and OnHostFaulted aborts the host and creates it again. Every
 * read or change of the map is made under a lock on the map itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Evmetix.Live.PenAccess.PenService
{
    abstract internal class PenServices
    {
        /// <summary>
        /// Keyed by the path that StartService opened, which may end in "_copy" suffixes.
        /// </summary>
        protected Dictionary<string, ServiceContainer> _services;
        /// <summary>
        /// The path a host opened on, keyed by the path it was asked for, where the two differ.
        /// </summary>
        private readonly Dictionary<string, string> _openedPaths = new Dictionary<string, string>();
        protected abstract string EvaluateServiceName(BasicPen pen);
        protected abstract object CreateServiceInstance(BasicPen pen);
        protected abstract void UpdateServiceInstance(ServiceHost host, BasicPen pen, string serviceUrl);
        protected abstract Type GetContractType();
        protected abstract BasicPen GetPenObjectFromHost(ServiceHost host);

        internal PenServices()
        {
            _services = new Dictionary<string, ServiceContainer>();
        }
        ~PenServices()
        {
            lock (_services)
            {
                // ToList copies the values so the loop walks a snapshot, because Close can lead to
                // OnHostClosed removing entries from this same map.
                foreach (var service in _services.Values.ToList())
                {
                    try
                    {
                        service.Host.Close();
                    }
                    catch (Exception e)
                    {
                        PAFLogger.Error("PenServices.~PenServices", e);
                    }
                }

                _services.Clear();
            }
        }

        public virtual string CreateService(BasicPen pen)
        {
            return CreateService(pen, false);
        }
        /// <summary>
        /// With penService false, the path always comes from EvaluateServiceName. With true, the
        /// pen's own ServiceUrl is used unless it is null. When a host is reused, the method
        /// returns that host's base address; otherwise it returns the path the new host opened on.
        /// </summary>
        protected string CreateService(BasicPen pen, bool penService)
        {
            lock (_services)
            {
                string servicePath = pen.ServiceUrl;
                if (!penService || servicePath == null)
                    servicePath = this.EvaluateServiceName(pen);
                string askedPath = servicePath;
                if (_openedPaths.ContainsKey(askedPath))
                    servicePath = _openedPaths[askedPath];
                try
                {
                    if (_services.ContainsKey(servicePath))
                    {
                        ServiceHost existingHost = _services[servicePath].Host;
                        UpdateServiceInstance(existingHost, pen, servicePath);
                        PAFLogger.Info(string.Format("PenServices.CreateService: Service already exists {0}", servicePath));
                        // The existing host is handed to UpdateServiceInstance with this pen, and
                        // no new host or timer is made.
                        return existingHost.BaseAddresses[0].ToString();
                    }
                    object serviceObject = this.CreateServiceInstance(pen);
                    ServiceHost newHost = null;
                    // Loops until a host opens. Any exception other than
                    // AddressAlreadyInUseException leaves the loop and reaches the catch below.
                    while (newHost == null)
                    {
                        try
                        {//create new service
                            newHost = this.StartService(serviceObject, servicePath);
                        }
                        catch (AddressAlreadyInUseException)
                        {
                            // Each clash appends one suffix, so "pen" becomes "pen_copy", then
                            // "pen_copy_copy".
                            servicePath = string.Format("{0}_copy", servicePath);
                        }
                        catch (System.Net.Sockets.SocketException e) when (e.SocketErrorCode == System.Net.Sockets.SocketError.AddressAlreadyInUse)
                        {
                            // Mono's NetTcp gives each host a socket of its own, so a port holds
                            // one host: the clash moves the service to the next port.
                            servicePath = new UriBuilder(servicePath) { Port = new Uri(servicePath).Port + 1 }.Uri.ToString();
                        }
                    }

                    PAFLogger.Info(string.Format("PenServices.CreateService: Service {0} opened!", servicePath));
                    if (servicePath != askedPath)
                        _openedPaths[askedPath] = servicePath;
                    newHost.Closed += new EventHandler(Host_Closed);
                    newHost.Faulted += new EventHandler(Host_Faulted);

                    // The key is the final path, including any suffixes. The timer gets the same
                    // path so that its CloseService call finds this entry.
                    _services[servicePath] = new ServiceContainer(newHost, new IdleTimer(this, servicePath));

                    // The base override stores the final path on the pen, so a later call with
                    // penService true reuses it.
                    this.ServiceCreated(newHost, pen, servicePath);
                }
                catch (Exception e)
                {
                    PAFLogger.Error(string.Format("PenServices.CreateService: Service {0} failed to start!", servicePath), e);
                    throw;
                }
                PAFLogger.Info(string.Format("PenServices.CreateService: Service {0} up and running!", servicePath));
                return servicePath;
            }
        }
        protected ServiceHost StartService(object serviceInstance, string serviceUrl)
        {
            ServiceHost serviceHost = null;
            try
            {
                Uri baseAddress = new Uri(serviceUrl);
                serviceHost = new ServiceHost(serviceInstance, new Uri[] { baseAddress });


                System.ServiceModel.Channels.Binding binding = ServiceSettings.Instance.CreateBinding();
                // An empty relative address puts the endpoint at the base address itself.
                serviceHost.AddServiceEndpoint(this.GetContractType(), binding, "");
                ServiceThrottlingBehavior throttle = new ServiceThrottlingBehavior();
                // The throttle is added before its limits are set. The limits still apply because
                // Open reads this same object.
                serviceHost.Description.Behaviors.Add(throttle);
                // One instance matches the single service object passed to ServiceHost.
                throttle.MaxConcurrentInstances = 1;
                throttle.MaxConcurrentCalls = 100;
                throttle.MaxConcurrentSessions = 500;

                serviceHost.Open();
            }
            catch (Exception e)
            {
                PAFLogger.Error(string.Format("PenServices.StartService: Service {0} failed to open!", serviceUrl), e);
                if (serviceHost != null)
                    serviceHost.Abort();
                throw;
            }
            return serviceHost;
        }
        protected virtual void ServiceCreated(ServiceHost host, BasicPen pen, string penUrl)
        {
            pen.ServiceUrl = penUrl;
        }
        /// <summary>
        /// Takes no lock of its own; callers hold the lock on _services when they call it. Returns
        /// null for an unknown path.
        /// </summary>
        protected ServiceHost GetHost(string serviceUrl)
        {
            if (!_services.ContainsKey(serviceUrl))
                return null;
            return _services[serviceUrl].Host;
        }
        public void CloseService(string serviceUrl)
        {
            PAFLogger.Info(String.Format("PenServices.CloseService: Closing service {0}...", serviceUrl));
            ServiceHost host = null;

            lock (_services)
            {
                host = GetHost(serviceUrl);
                if (host == null)
                {
                    PAFLogger.Info(String.Format("PenServices.CloseService: Can not close service {0}, it's object is missing", serviceUrl));
                    return;
                }
            }
            // Close runs outside the lock. Its Closed event leads to OnHostClosed, which takes the
            // lock and removes the entry.
            host.Close();
        }
        protected virtual void OnHostClosed(ServiceHost host)
        {
            try
            {
                lock (_services)
                {
                    // The entry is found by comparing hosts, because only the host, not its map
                    // key, arrives with the event.
                    foreach (KeyValuePair<string, ServiceContainer> pair in _services)
                        if (pair.Value.Host == host) //we have the entry search by value
                        {
                            _services.Remove(pair.Key);
                            PAFLogger.Info("PenServices:OnHostClosed pen service removed from the list");
                            // Leaving at once is required, because continuing to enumerate the
                            // dictionary after Remove would throw.
                            break;
                        }
                }
                if (host != null)
                {
                    PAFLogger.Info(string.Format("PenServiceManager:OnHostClosed pen service {0} closed", host.BaseAddresses[0]));
                }
            }
            catch (Exception e)
            {
                PAFLogger.Error("PenServices.OnHostClosed: Failed to close service", e);
            }
        }
        protected virtual void OnHostFaulted(ServiceHost host)
        {
            try
            {
                PAFLogger.Info(string.Format("Host foulted! Url {0}", host.BaseAddresses[0].ToString()));
                if (host != null)
                {
                    BasicPen oldPen = this.GetPenObjectFromHost(host);
                    // Abort brings the host to the Closed state, so OnHostClosed drops its entry.
                    // The CreateService call below then opens a new host instead of returning the
                    // faulted one.
                    host.Abort();
                    // Goes through the virtual overload, so a subclass's override applies. In the
                    // base class, the path comes from EvaluateServiceName.
                    this.CreateService(oldPen);

                }
            }
            catch (Exception e)
            {
                PAFLogger.Error("PenServices.OnHostFaulted: Failed to restart service", e);
            }
        }
        public string[] EnumerateServices()
        {
            PAFLogger.Info("PenServices.EnumerateServices: Start...");
            List<string> serviceList = new List<string>();
            lock (_services)
            {
                foreach (var kvp in _services)
                {
                    ServiceHost host = kvp.Value.Host;
                    // Lists the string form of each host's base address, not the map keys.
                    string address = host.BaseAddresses[0].ToString();
                    PAFLogger.Info(String.Format("PenServices.EnumerateServices: {0}", address));
                    serviceList.Add(address);
                }
            }
            PAFLogger.Info("PenServices.EnumerateServices: Finished!");
            return serviceList.ToArray();
        }
        public CommunicationState GetHostState(string serviceUrl)
        {
            // An unknown path reports Closed, the same as a closed host.
            var state = System.ServiceModel.CommunicationState.Closed;
            lock (_services)
            {
                ServiceHost host = GetHost(serviceUrl);
                if (host != null)
                    state = host.State;
            }
            PAFLogger.Info(String.Format("PenServices.GetHostState: {0} for service {1}", state, serviceUrl));
            return state;
        }
        private void Host_Closed(object sender, EventArgs e)
        {
            var host = sender as ServiceHost;
            this.OnHostClosed(host);
        }
        private void Host_Faulted(object sender, EventArgs e)
        {
            var host = sender as ServiceHost;
            this.OnHostFaulted(host);
        }
        public BasicPen GetPenByUrl(string serviceAddress)
        {
            lock (_services)
            {
                foreach (KeyValuePair<string, ServiceContainer> kvp in _services)
                {
                    // Matches against the base address string, the same form that
                    // EnumerateServices lists.
                    string servicePath = kvp.Value.Host.BaseAddresses[0].ToString();
                    if (servicePath == serviceAddress)
                    {
                        return GetPenObjectFromHost(kvp.Value.Host);
                    }
                }
            }
            PAFLogger.Error(string.Format("PenServices.GetPen: BasicPen is not found for service address {0}", serviceAddress));
            // Reached only when no host has that base address.
            throw new Exception("Pen is not found for the service address");
        }
    }
    
}
