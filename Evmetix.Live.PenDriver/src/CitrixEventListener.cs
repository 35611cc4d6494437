/*
 * Listens on a Citrix virtual channel for pen connect and disconnect packets and turns them into
 * the PenConnected and PenDisconnected events. StartListen opens the channel, starts a background
 * task that runs ListenForEvents, and then sends an initialize packet on the same channel.
 * StopListen cancels that task, waits briefly for it, raises PenDisconnected and disposes the
 * channel. Both methods share eventListenerLock and the isAlreadyInProgress flag, so a repeated
 * start or stop does nothing.
 */
using System;
using System.Text;
using nICAServiceSide;
using Evmetix.Logging;
using System.Threading.Tasks;
using System.Threading;

namespace Evmetix.Live.PenDriver
{
    internal class CitrixEventListener
    {
        /// <summary>
        /// Channel name passed to the CitrixVirtualChannel constructor in StartListen.
        /// </summary>
        private const string LIVEPEN2_EVENT_CHANNEL = "AntEvnt";

        /// <summary>
        /// Held by StartListen and StopListen so the flag, channel, token source and task change
        /// together.
        /// </summary>
        private object eventListenerLock = new object();

        /// <summary>
        /// Event to notify the driver's clients that a pen has been connected
        /// </summary>
        public delegate void CitrixPenConnectedHandler();
        public event CitrixPenConnectedHandler PenConnected;

        /// <summary>
        /// Event to notify the driver's clients that a pen has been disconnected
        /// </summary>
        public delegate void CitrixPenDisconnectedHandler();
        public event CitrixPenDisconnectedHandler PenDisconnected;



        /// <summary>
        /// task for reading package
        /// </summary>
        Task _listnerTask;


        /// <summary>
        /// Notification packet from citrix
        /// </summary>
        CitrixVirtualChannel _citrixEventChannel = null;

        /// <summary>
        /// True from a completed StartListen until the next StopListen. A failed channel creation
        /// leaves it false, so a later StartListen tries again.
        /// </summary>
        bool isAlreadyInProgress = false;

        CancellationTokenSource _cancellationTokenSource;



        /// <summary>
        /// Calls StopListen, which returns at once if listening was never started or has already
        /// stopped.
        /// </summary>
        ~CitrixEventListener()
        {
            StopListen();
        }


        public void StartListen()
        {
            lock (eventListenerLock)
            {
                if (isAlreadyInProgress)
                {
                    return;
                }
                Logger.Info("CitrixEventListener::StartListen");
                try
                {
                    _citrixEventChannel = new nICAServiceSide.CitrixVirtualChannel(LIVEPEN2_EVENT_CHANNEL);

                    //Increase the channel timeout
                    _citrixEventChannel.Timeout = 60 * 1000;
                }
                catch (Exception exc)
                {
                    // Returns before any task exists and before the flag is set, so nothing is
                    // left to stop.
                    Logger.Error("CitrixEventListener" + exc.Message );
                    return;


                }
                // A new token source is made on each start because the previous one was cancelled
                // by StopListen.
                _cancellationTokenSource = new CancellationTokenSource();

                // The reading task is started before Initialize writes the init packet, so the
                // loop is already running when that packet goes out.
                _listnerTask = new Task(
                        () =>
                        {
                            ListenForEvents(_cancellationTokenSource.Token, this);
                        });
                _listnerTask.Start();
                Initialize();
                // The flag is set even if Initialize failed, because Initialize only logs its
                // errors.
                isAlreadyInProgress = true;
            }
        }

        public void StopListen()
        {
            lock (eventListenerLock)
            {
                if (!isAlreadyInProgress)
                {
                    return;
                }
                Logger.Info("Canceling virtual task");
                if (_cancellationTokenSource != null)
                {
                    // The token is only checked at the top of each loop pass, so it does not
                    // interrupt a ReadPacket call that is already waiting.
                    _cancellationTokenSource.Cancel();
                    if (_listnerTask != null)
                    {
                        // Waits at most 200 ms, then continues whether or not the task has
                        // finished.
                        _listnerTask.Wait(200);
                    }
                    Logger.Info("Disconnect all pens");
                    // PenDisconnected is raised here even if no pen-connected packet was ever
                    // received.
                    NotifyDisconected();
                }
                Logger.Info("Disposing event citrix chanel");
                try
                {
                    if ( _citrixEventChannel != null )
                    {
                        _citrixEventChannel.Dispose();
                    }
                    
                }
                catch (Exception exc)
                {
                    Logger.Error("Exception while disposing event virtual channel. " + exc.Message );
                }
                // Reset even if Dispose threw, so the next StartListen opens a fresh channel.
                isAlreadyInProgress = false;
            }
            
        }

        /// <summary>
        /// Initialize event channel
        /// </summary>
        void Initialize()
        {
            Logger.Info("CitirxPenSource::Initialize");

            // Try send init package
            try
            {
                // A failure here is only logged, and StartListen still treats listening as
                // started.
                CitrixProtocol initPackage = new CitrixProtocol();
                initPackage.Type = PackageType.INITIALIZE_EVENT_CHANNEL;
                byte[] serializedInitPackage = initPackage.Serialize();
                _citrixEventChannel.WritePacket(serializedInitPackage);
                Logger.Info("Send initialize package");
            }
            catch (Exception e)
            {
                
                Logger.Error(e.Message);
            }
            
        }


        /// <summary>
        /// Runs on the background task until cancellation is seen. A read timeout loops again at
        /// once. Any other read error waits up to 1 s before retrying, so a broken channel is not
        /// polled in a tight loop.
        /// </summary>
        void ListenForEvents(CancellationToken cancellationToken, CitrixEventListener listener )
        {
            Logger.Info("Start listening for events from citrix");
            while (!cancellationToken.IsCancellationRequested)
            {
                byte[] packageEvent = null;
                try
                {
                    packageEvent = _citrixEventChannel.ReadPacket();
                }
                catch (nICAServiceSide.VirtualChannelTimeoutException exc)
                {
                    Logger.Info("Got time out exception while reading package: " + exc.Message);
                    continue;
                }
                catch (Exception exc)
                {
                    Logger.Error("CitrixEventListener" + exc.Message);
                    // The wait is on the token's handle, so a cancel during the 1 s pause ends the
                    // wait early.
                    cancellationToken.WaitHandle.WaitOne(1000);
                    continue;
                }
                try
                {
                    Logger.Info("Got message from citrix");
                    // A null or zero-length packet is logged and skipped without raising any
                    // event.
                    if (packageEvent != null && packageEvent.Length > 0)
                    {
                        Logger.Info(Encoding.Default.GetString(packageEvent));
                        CitrixProtocol deserializedPackage = new CitrixProtocol();
                        deserializedPackage.Deserialize(packageEvent);
                        switch (deserializedPackage.Type)
                        {
                            case PackageType.PEN_CONNECTED:
                                Logger.Info("Pen with device id connected" + deserializedPackage.PenId);

                                listener.NotifyConnected();
                                break;
                            case PackageType.PEN_DISCONNECTED:
                                Logger.Info("Pen with device id disconnected" + deserializedPackage.PenId);
                                listener.NotifyDisconected();

                                break;

                            case PackageType.RESULT_TYPE:
                                // For a result packet, only the first byte of PackageValue is
                                // checked. A non-success code is logged with its value, and a
                                // success result is logged as an error because result packets are
                                // not expected on this channel.
                                if (deserializedPackage.PackageValue[0] != (Byte)Result.SUCCESS)
                                {
                                    Logger.Error("Get error during communication." + deserializedPackage.PackageValue[0]);
                                }
                                else
                                {
                                    Logger.Error("Received RESULT type in event chanel");
                                }

                                break;
                            default:
                                Logger.Error("Unknown citrix response");
                                break;
                        }
                    }
                    else
                    {
                        Logger.Info("Got empty message from citrix");
                    }

                }
                catch (Exception exc)
                {
                    // Any deserialization or event-handler exception is logged and the loop keeps
                    // reading.
                    Logger.Error("Failed to parse message. ", exc.Message);
                }
            }
            Logger.Info("Finish listening for events from citrix");
        }

        /// <summary>
        /// Subscribers run on the listener task for received packets. When PenDisconnected is
        /// raised from StopListen, its handlers run while eventListenerLock is held.
        /// </summary>
        void NotifyConnected()
        {
            if (PenConnected != null )
            {
                Logger.Info("NotifyConnected");
                PenConnected(); 
            }
        }
        void NotifyDisconected()
        {
            Logger.Info("NotifyDisconnected");
            if (PenDisconnected != null)
            {
                PenDisconnected();
            }
        }
    }
}
