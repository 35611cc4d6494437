/*
 * Hosts the WCF endpoints of the pen service: a library service at LibrayUrl and a diagnostic
 * service at DiagUrl. Each gets a binding from ServiceSettings, the same throttling defaults and
 * one contract endpoint at its base address. Each host also gets a Faulted handler that aborts it
 * and starts a replacement, so a faulted host is rebuilt rather than left dead. Starting the
 * library service also starts TempFolderCleaner; StopDrivers stops it and disposes the
 * GenericPenManager singleton.
 */
using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenAccess.LibraryLogic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/magazine/cc163590.aspx
    /// 
    /// http://msdn.microsoft.com/en-us/library/aa751796.aspx
    /// 
    /// To test web comm off the wire use Wireshark.
    /// 
    /// </summary>
    public static class PafService
    {
        /// <summary>
        /// Errors from building or opening the host are not caught here and reach the caller, and
        /// the cleaner starts only after Open has succeeded.
        /// </summary>
        public static ServiceHost StartLibraryService()
        {
            Uri baseAddress = new Uri(ServiceSettings.Instance.LibrayUrl);

            PAFLogger.Info(String.Format("PafService.StartLibraryService: Creating service host..."));
            var host = new ServiceHost(typeof(PenLibraryContractImpl), baseAddress);

            PAFLogger.Info(String.Format("PafService.StartLibraryService: Creating binding..."));

            Binding binding = ServiceSettings.Instance.CreateBinding();

            PAFLogger.Info(String.Format("PafService.StartLibraryService: adding service point..."));
            host.AddServiceEndpoint(typeof(IPenLibraryContract), binding, "");

            PAFLogger.Info(String.Format("PafService.StartLibraryService: configuring service throttling..."));
            ConfigureThrottling(host);

            PAFLogger.Info(String.Format("PafService.StartLibraryService: About to start a service..."));
            host.Open();
            // The handlers are attached after Open, so a fault raised during Open itself does not
            // trigger a restart.
            host.Faulted += new EventHandler(LibraryHost_Faulted);
            host.Closed += new EventHandler(LibraryHost_Closed);
            PAFLogger.Info(String.Format("PafService.StartLibraryService: Library service up and running!"));

            // Runs on every successful start, including each restart made by LibraryHost_Faulted.
            TempFolderCleaner.Instance.Start();
            return host;
        }

        /// <summary>
        /// Every exception is logged and swallowed, so the caller gets null if the host could not
        /// be constructed, or a host that may not be open if a later step failed.
        /// </summary>
        public static ServiceHost StartDiagnosticService()
        {
            ServiceHost host = null;
            try
            {
                Uri baseAddress = new Uri(ServiceSettings.Instance.DiagUrl);
                host = new ServiceHost(typeof(DiagnosticsContractimpl), baseAddress);

                Binding binding = ServiceSettings.Instance.CreateBinding();
                host.AddServiceEndpoint(typeof(IDiagnosticsContract), binding, "");
                ConfigureThrottling(host);
                host.Open();
                host.Faulted += new EventHandler(DiagHost_Faulted);
                PAFLogger.Info(String.Format("PafService.StartDiagnosticService: Diagnostic service up and running!"));
            }
            catch (Exception ex)
            {
                PAFLogger.Error("PafService.StartDiagnosticService", ex);
            }
            return host;
        }

        /// <summary>
        /// Stops the cleaner started by StartLibraryService, then disposes the pen manager whose
        /// events the library contract listens to.
        /// </summary>
        public static void StopDrivers()
        {
            TempFolderCleaner.Instance.Stop();

            var man = GenericPenManager.Instance;
            man.Dispose();
        }

        /// <summary>
        /// A throttle behavior that is already present is kept untouched, and these limits apply
        /// only when none exists.
        /// </summary>
        private static void ConfigureThrottling(ServiceHost host)
        {
            ServiceThrottlingBehavior throttle = null;
            // Get the service's existing throttle settings if there are any
            throttle = host.Description.Behaviors.Find<ServiceThrottlingBehavior>();
            if (throttle == null)
            {
                // Otherwise create a new one and set the limits
                throttle = new ServiceThrottlingBehavior();
                // One instance fits single-instance services such as the library; with concurrent
                // calls allowed, up to 200 calls may run in it at once.
                throttle.MaxConcurrentInstances = 1;
                throttle.MaxConcurrentCalls = 200;
                throttle.MaxConcurrentSessions = 1000;
                // Add the new trottle behavior setting to the behaviors for this service
                host.Description.Behaviors.Add(throttle);
            }
        }

        private static void LibraryHost_Faulted(object sender, EventArgs args)
        {
            var host = sender as ServiceHost;
            // The replacement is a fresh host whose return value is discarded, so a caller still
            // holding the first host holds the aborted one.
            host.Abort();

            // aborting a faulted service creates a new service in this case
            StartLibraryService();
        }

        private static void LibraryHost_Closed(object sender, EventArgs args)
        {
            PAFLogger.Warn("Main penLibrary service closed");
        }

        private static void DiagHost_Faulted(object sender, EventArgs args)
        {
            var host = sender as ServiceHost;
            // Same abort-and-restart as the library host; because StartDiagnosticService swallows
            // errors, a failed restart is only logged.
            host.Abort();

            // aborting a faulted service creates a new service in this case
            StartDiagnosticService();
        }

    }
}
