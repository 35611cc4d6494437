/*
 * Pairs an open host with its idle timer. When that timer runs out, it asks the PenServices passed
 * by the timer to close the service at the URL the timer carries.
 */
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.PenService
{
    internal class ServiceContainer
    {
        private ServiceHost _wcfHost;
        private IdleTimer _idleTimer;

        public ServiceContainer(ServiceHost wcfHost, IdleTimer timer)
        {
            _wcfHost = wcfHost;
            _idleTimer = timer;
            // Subscribing here ties the timer's single firing to closing this host's service
            // entry.
            _idleTimer.IdleElapsed += new ServiceIdleElapsedDelegate(this._idleTimer_IdleElapsed);
        }
    
        public ServiceHost Host { get { return _wcfHost; } }
        public IdleTimer IdleTimer { get { return _idleTimer; } }

        private void _idleTimer_IdleElapsed(PenServices serviceContainer, string penServiceUrl)
        {
            PAFLogger.Info(string.Format("Idle time elapsed for service {0}, {1}. Service will be closed...", penServiceUrl, serviceContainer.ToString()));
            serviceContainer.CloseService(penServiceUrl);
        }
    }
}
