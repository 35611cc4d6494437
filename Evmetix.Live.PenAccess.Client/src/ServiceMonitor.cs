/*
 * Watches the local service from a background thread by polling its diagnostics contract for the
 * service's starting time every half second. A starting time later than the last one seen counts
 * as a restart. The thread then waits for the pen drivers to report that they are initialized
 * before raising ServiceRestarted and recording the new time. A poll that fails with
 * EndpointNotFoundException raises ServiceDied instead. The constructor builds the diagnostic
 * factory once and also starts the thread, so the first read of Instance begins monitoring.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Class to monitor service restarts and outages
    /// </summary>
    public class ServiceMonitor
    {
        private static ServiceMonitor _instance;

        private long _lastStartTime;

        private readonly ChannelFactory<IDiagnosticsContract> _diagnosicChannelFactory; 

        private Thread _monitoringThread = null; 

        public event RestartNotification ServiceRestarted = null;
        public event ServiceDiedNotification ServiceDied = null;

        internal ServiceMonitor()
        {
            // Throws if the factory cannot be made, and in that case no thread is started.
            _diagnosicChannelFactory = ChannelFactory.Instance.CreateDiagnosticFactory(ServiceSettings.Instance.DiagUrl);
            _monitoringThread = new Thread(MonitorRestart);
            // A background thread does not keep the process alive, so the endless loop ends when
            // the process does.
            _monitoringThread.IsBackground = true;
            _monitoringThread.Start();
        }


      public static ServiceMonitor Instance
      {
         get
         {
             return _instance ?? (_instance = new ServiceMonitor());
         }
      }

        /// <summary>
        /// Returns the failure rather than throwing it, and on failure the ref value keeps its
        /// previous value. Each call opens a fresh channel and closes it afterwards, ignoring any
        /// error from the close.
        /// </summary>
        private Exception SafelyGetStartingTime(ref long srartingTime)
        {
            IDiagnosticsContract channel = _diagnosicChannelFactory.CreateChannel();
            try
            {
                srartingTime = channel.GetStartingTime();
            }
            catch (Exception exc)
            {
                return exc;
            }
            finally
            {
                try
                {
                    var channelObject = channel as IClientChannel;
                    channelObject.Close();
                }
                catch
                {

                }
                channel = null;
            }
            return null;
        }

        private void MonitorRestart()
        {
            // Sets the baseline. If the service is down at this point, _lastStartTime stays 0, so
            // the first successful poll counts as a restart.
            SafelyGetStartingTime(ref _lastStartTime);

            while (true)
            {
                long newStartingTime = 0;
                try
                {
                    Exception exception = SafelyGetStartingTime(ref newStartingTime);
                    if (exception == null)
                    {
                        // Only a strictly later time counts. For example, a last time of 100 and a
                        // new time of 250 is a restart, while an equal value means the same run.
                        if (_lastStartTime < newStartingTime)
                        {
                            try
                            {
                                PAFLogger.Info("ServiceMonitor: Service restart detected.");

                                if (ServiceRestarted != null)
                                {
                                    var channel = _diagnosicChannelFactory.CreateChannel();
                                    try
                                    {
                                        //lets wait for service drivers to be settled
                                        for (int i = 1; i <= 20; ++i)
                                        {
                                            PAFLogger.Info(String.Format("ServiceMonitor: Waiting for pen drivers to be initialized. Attempt: {0}", i));
                                            if (channel.PenDriversInitialized())
                                            {
                                                PAFLogger.Info("ServiceMonitor: Notifying interested parties...");
                                                if (ServiceRestarted != null)
                                                {
                                                    ServiceRestarted();
                                                }
                                                _lastStartTime = newStartingTime;
                                                break;
                                            }
                                            Thread.Sleep(1000);
                                        }
                                        var channelObject = channel as IClientChannel;
                                        channelObject.Close();
                                    }
                                    catch
                                    {
                                        (channel as IClientChannel).Abort();
                                        throw;
                                    }
                                }
                                else
                                {
                                    _lastStartTime = newStartingTime;
                                }
                            }
                            catch(Exception e)
                            {
                                PAFLogger.Info("ServiceMonitor: Exception when notifying about service restart", e);
                            }
                        }
                    }
                    else if ((exception is EndpointNotFoundException) && ServiceDied != null)
                    {
                        // Raised on every failing poll, about twice a second, for as long as the
                        // endpoint is missing. Exceptions of any other type are ignored.
                        ServiceDied();
                    }
                }
                catch{}
                Thread.Sleep(500);
            }
        }
    }
}
