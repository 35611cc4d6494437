/*
 * Connects the native pen library's callbacks to public .NET events and lets callers get,
 * enumerate or wait for pens. All managers share one static pen store and one lazily created
 * native event source. Each manager adds its own handlers to that source and removes them when
 * disposed. Native connect, disconnect, update and notification callbacks look the pen up in the
 * store for this manager. They wake any threads blocked in WaitForPen and raise the public events
 * through EventSynchronizer. Disposing also returns every pen this manager obtained. The class
 * also exports native and wrapper logs to a folder after checking that the folder can be written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evmetix.Live.PenAccess.Common;
using System.IO;
using System.Threading;
using System.Reflection;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// PenManager, mainly for handling pen connections and token communication.
    /// </summary>
    /// <seealso cref="IPenUser"/>
    public class PenManager : IDisposable, IPenUser
    {
        /// <summary>
        /// Shared by every PenManager. Pens are handed out per user (this) and returned when that
        /// user disposes.
        /// </summary>
        private static IPenStore _penStore = new PenStoreImpl();
        /// <summary>
        /// One native event source for the whole process, created under _penEventsGuard. Every
        /// manager's handlers are attached to it.
        /// </summary>
        private static PenEvents _penEvents = null;
        private static Object _penEventsGuard = new Object();
        
        /// <summary>
        /// Per-instance map from a pen identity string to the events of threads blocked in
        /// WaitForPen for that pen. Keys stay once added; only the events inside are removed.
        /// </summary>
        private Dictionary<string, List<ManualResetEvent>> _penWaiters = new Dictionary<string, List<ManualResetEvent>>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <exception cref="LibraryException">Thrown if the pen library fails to initialize.</exception>
        public PenManager()
        {
            // The lock keeps creating, checking and subscribing atomic against other constructors
            // and against Dispose, which unsubscribes under the same lock.
            lock (_penEventsGuard)
            {
                if (_penEvents == null)
                {
                    _penEvents = new PenEvents();
                }

                NativePAFError initStatus = _penEvents.InitState;

                // Clearing the failed instance means the next constructor builds a new PenEvents
                // and retries initialization instead of reusing the failure.
                if (initStatus != NativePAFError.PENLIBRARY_API_OK)
                {
                    // Reset the singleton 
                    _penEvents = null;

                    // Throw our exception
                    throw new LibraryException(new Evmetix.Live.PenAccess.Common.LibraryException(initStatus).ErrorCode);
                }

                // These bound methods receive every native event and turn it into this instance's
                // public events.
                _penEvents.PenConnected += new InternalCAPI.PenConnectedCallback(PenConnectedNative);
                _penEvents.PenDisconnected += new InternalCAPI.PenDisconnectedCallback(PenDisconnectedNative);
                _penEvents.PenUpdated += new InternalCAPI.PenUpdateCallback(PenUpdateNative);
                _penEvents.PenNotification += new PenEventsPenNotificationCallback(PenNotificationNative);
            }
        }

        /// <summary>
        /// Runs only when Dispose was skipped, so the handlers are detached and the pens are
        /// returned anyway.
        /// </summary>
        ~PenManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal by target and
        /// method. Pens are returned even when the shared event source has been cleared.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (_penEventsGuard)
            {
                if (_penEvents != null)
                {
                    _penEvents.PenConnected -= new InternalCAPI.PenConnectedCallback(PenConnectedNative);
                    _penEvents.PenDisconnected -= new InternalCAPI.PenDisconnectedCallback(PenDisconnectedNative);
                    _penEvents.PenUpdated -= new InternalCAPI.PenUpdateCallback(PenUpdateNative);
                    _penEvents.PenNotification -= new PenEventsPenNotificationCallback(PenNotificationNative);
                }
            }
             
            // Disposes all pens that this user has.
            _penStore.ReturnPens(this);
        }

        /// <summary>
        /// Releases the pen manager and all pens it holds.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Event that is invoked when a pen connects.
        /// </summary>
        public event PenConnectedDelegate PenConnected;

        /// <summary>
        /// Event that is invoked when a pen disconnects.
        /// </summary>
        public event PenDisconnectedDelegate PenDisconnected;

        /// <summary>
        /// Event that is invoked when a pen is updated with more functionality at runtime.
        /// <para>
        /// Pens can be extended at runtime with more functionality.
        /// For example, on a normal digital pen, you may later upgrade it with Bluetooth capabilities.
        /// When the Bluetooth functionality is detected, this event will be thrown.
        /// </para>
        /// </summary>
        public event PenUpdatedDelegate PenUpdated;

        /// <summary>
        /// Event that is invoked when notification data is sent between host (PC) and pen.
        /// </summary>
        public event PenNotificationDelegate PenNotification;

        /// <summary>
        /// Event that is invoked when notification data is sent between host (PC) and pen.
        /// </summary>
        public event PenNotificationBinaryDelegate PenNotificationBinary;

        /// <summary>
        /// Event that is invoked when errornous pen connects.
        /// <para>For errornous pens, only <see cref="IPen.GetError"/>, <see cref="IPen.GetId"/>, <see cref="IPen.Reset"/>, <see cref="IErrorPen.GetFirmwareVersion"/>, <see cref="IErrorPen.GetManufactureId"/> works from the pen object in the event argument.</para>
        /// </summary>
        public event MalfunctionedPenConnectedDelegate MalfunctionedPenConnected;

        /// <summary>
        /// Returns the version of the PenManager.
        /// </summary>
        public static string Version
        {
            get
            {
                // Reports the version of this managed assembly, not of the native library.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Returns the version of the service.
        /// </summary>
        public string ServiceVersion
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Exports current logs to a folder.
        /// </summary>
        /// <param name="folderPath">The complete path to a folder in which logs have to be exported.</param>
        /// <exception cref="LibraryException">Thrown if the folder does not exist or is not writable.</exception>
        public void ExportLogs(string folderPath)
        {
            // Check access to the folder
            if (folderPath == null || !new DirectoryInfo(folderPath).Exists)
            {
                // A null path or a missing folder fails before any file is created.
                throw new LibraryException(LIBRARY_ERROR.LIBRARY_ERROR_FILE_ACCESS);
            }

            try
            {
                // Creating and then deleting a temporary file proves that the folder is writable.
                // Any failure is rethrown as FILE_NOT_ACCESIBLE, with the original exception kept
                // as the inner exception.
                string tmpFileName = Path.GetRandomFileName();

                string file = Path.Combine(folderPath, tmpFileName);
                File.Create(file).Dispose();
                File.Delete(file);
            }
            catch(Exception ex)
            {
                PAFLogger.Error("Export logs failed: Target directory is read only.", ex);
                throw new LibraryException(LIBRARY_ERROR.LIBRARY_ERROR_FILE_NOT_ACCESIBLE, ex);
            }

            // Export CPP PAF logs 
            // PAF logs are exported before the wrapper logs.

            PAFLogger.Info("Exporting CPP PAF logs.");

            // Each of the four native log exports has its own try block. A failure is logged and
            // the remaining exports still run, so the method does not throw for them.
            try
            {
                LogUtils.ExportServiceLogSystemProfile(folderPath);
            }
            catch (Exception ex)
            {
                PAFLogger.Error("Failed to export service logs system profile.", ex);
            }

            try
            {
                LogUtils.ExportServiceLogUserProfile(folderPath);
            }
            catch (Exception ex)
            {
                PAFLogger.Error("Failed to export service logs user profile.", ex);
            }

            try
            {
                LogUtils.ExportClientLogSystemProfile(folderPath);
            }
            catch (Exception ex)
            {
                PAFLogger.Error("Failed to export client logs system profile.", ex);
            }

            try
            {
                LogUtils.ExportClientLogUserProfile(folderPath);
            }
            catch (Exception ex)
            {
                PAFLogger.Error("Failed to export client logs user profile.", ex);
            }

            // Export C# wrapper logs

            PAFLogger.Info("Exporting CPP PAF C# wrapper logs.");

            // A null or empty path means wrapper logging is off. The method then ends after
            // exporting the native logs.
            string currentLog = PAFLogger.GetCurrentLog();

            if ( String.IsNullOrEmpty(currentLog) ) 
            {
                PAFLogger.Info("CPP PAF C# wrapper logs not enabled, skipping...");
                return;
            }

            try
            {
                FileInfo current = new FileInfo(currentLog);

                if (current.Exists)
                {
                    // The log is copied under its own file name and overwrites an earlier export
                    // in the folder. A copy failure is only logged.
                    current.CopyTo(System.IO.Path.Combine(folderPath, current.Name), true);
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Info("Failed to copy wrapper client log", ex);
            }
        }

        /// <summary>
        /// Returns all the pens currently connected.
        /// </summary>
        /// <returns>All pens connected.</returns>
        public IPen[] EnumeratePens()
        {
            // Gets the native list of device ids. Each id becomes a pen for this manager through
            // the store.
            int[] penIdentities = _penEvents.EnumeratePens();
            List<IPen> pens = new List<IPen>();

            for (int i = 0; i < penIdentities.Length; i++)
            {
                // A failure for one pen is logged and skipped. If three ids are reported and one
                // fails, two pens are returned.
                try
                {
                    pens.Add(GetPen(new PenIdentity(penIdentities[i])));
                }
                catch (Exception ex)
                {
                    PAFLogger.Error("Problem enumeration pens", ex);
                }
            }

            return pens.ToArray();
        }

        /// <summary>
        /// Returns the pen at once if the store already has it. Otherwise blocks for up to timeout
        /// milliseconds until a connect callback signals this identity, and returns null on
        /// timeout.
        /// </summary>
        internal IPen WaitForPen(IPenIdentity penIdentity, int timeout)
        {
            // Check if pen has been connected already
            if (_penStore.HasPen(penIdentity))
            {
                return GetPen(penIdentity);
            }

            ManualResetEvent penArrivedEvent = new ManualResetEvent(false);

            try
            {
                // The event is registered before waiting, so any connect after this point sets it.
                // A ManualResetEvent stays set, so a signal that arrives before WaitOne is not
                // lost.
                AddPenWaiter(penIdentity, penArrivedEvent);

                // Wait for the event to be signaled
                if (penArrivedEvent.WaitOne(timeout) || _penStore.HasPen(penIdentity))
                {
                    return GetPen(penIdentity);
                }

                // Else it timed out.
                return null;
            }
            finally
            {
                // The waiter is always removed in finally, including when GetPen throws, so the
                // list does not keep stale events.
                if (penArrivedEvent != null)
                {
                    RemovePenWaiter(penIdentity, penArrivedEvent);
                    penArrivedEvent.Close();
                }
            }
        }

        private void AddPenWaiter(IPenIdentity penIdentity, ManualResetEvent penArrivedEvent)
        {
            string key = penIdentity.GetIdentity();

            lock (_penWaiters)
            {
                if (!_penWaiters.ContainsKey(key))
                {
                    _penWaiters.Add(key, new List<ManualResetEvent>());
                }

                _penWaiters[key].Add(penArrivedEvent);
            }
        }

        private void RemovePenWaiter(IPenIdentity penIdentity, ManualResetEvent penArrivedEvent)
        {
            string key = penIdentity.GetIdentity();

            lock (_penWaiters)
            {
                if (_penWaiters.ContainsKey(key))
                {
                    _penWaiters[key].Remove(penArrivedEvent);
                }
            }
        }

        /// <summary>
        /// Sets every event waiting on this identity. It does this under the same lock as Add and
        /// Remove, so the list cannot change during enumeration. Errors are only logged, so connect
        /// handling goes on.
        /// </summary>
        private void NotifyAllWaiters(IPenIdentity penIdentity)
        {
            try
            {
                string identity = penIdentity.GetIdentity();

                lock (_penWaiters)
                {
                    if (_penWaiters.ContainsKey(identity))
                    {
                        foreach (ManualResetEvent resetEvent in _penWaiters[identity])
                        {
                            resetEvent.Set();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Error("Failed to notify waiters", ex);
            }
        }

        /// <summary>
        /// The store keys pens by both this user and the identity. That lets ReturnPens later
        /// release exactly the pens this manager received.
        /// </summary>
        internal IPen GetPen(IPenIdentity identity)
        {
            return _penStore.GetPen(this, identity);
        }

        private void RemovePen(IPenIdentity identity)
        {
            _penStore.ReturnPen(this, identity);
        }

        /// <summary>
        /// Catches every exception so that none propagates back into the native callback.
        /// </summary>
        private void PenConnectedNative(int device, IntPtr sender)
        {
            try
            {
                PenIdentity penIdentity = new PenIdentity(device);

                // The pen is fetched from the store before waiters are signaled, and waiters are
                // signaled before any public connect event is raised.
                IPen pen = GetPen(penIdentity);

                // Make sure pen waiters are notified first
                NotifyAllWaiters(penIdentity);

                PAFLogger.Info("PenConnectedNative: " + pen.GetId());

                // Handle if pen error
                IErrorPen errorPen = pen as IErrorPen;
                // A pen reporting an error raises only MalfunctionedPenConnected and returns, so
                // PenConnected never fires for it. A pen that is not an IErrorPen, or reports
                // NO_ERROR, takes the normal path.
                if (errorPen != null && errorPen.GetError() != PEN_ERROR.PAF_SUCCESS)
                {
                    // The handler is copied to a local before the null check, so a subscriber
                    // removed between the check and the call cannot cause a null invocation. The
                    // lambda captures that local.
                    MalfunctionedPenConnectedDelegate malfunctionedPenConnectedHandler = MalfunctionedPenConnected;
                    if (malfunctionedPenConnectedHandler != null)
                    {
                        PAFLogger.Info(string.Format("PenConnectedNative pen is calling MalfunctionedPenConnected client event handler. Pen error == {0}", errorPen.GetError().ToString()));
                        // Handlers are dispatched through EventSynchronizer.SendOtherEvent rather
                        // than called directly on the callback thread.
                        EventSynchronizer.SendOtherEvent(() => malfunctionedPenConnectedHandler(errorPen));
                    }
                    
                    return;
                }

                // Handle normal pen connected
                PenConnectedDelegate penConnectedHandler = PenConnected;
                if (penConnectedHandler != null)
                {
                    PAFLogger.Info("PenConnectedNative pen is calling PenConnected client event handler");
                    EventSynchronizer.SendOtherEvent(() => penConnectedHandler(pen));
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Error("PenConnectedNative failed:", ex);
            }
        }

        /// <summary>
        /// The pen is looked up before it is returned, so the handler still receives the pen
        /// object. RemovePen sits outside the try, so the pen goes back to the store even when
        /// lookup or dispatch fails.
        /// </summary>
        private void PenDisconnectedNative(int device, IntPtr sender)
        {
            // The device is already disconnected, just return it to the pen store
            IPenIdentity identity = new PenIdentity(device);

            try
            {
                IPen pen = GetPen(identity);
                PenDisconnectedDelegate handler = PenDisconnected;

                if (handler != null)
                {
                    PAFLogger.Info("PenDisconnectedNative pen is calling client event handler");
                    EventSynchronizer.SendOtherEvent(() => handler(pen));
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Error("PenDisconnectedNative failed", ex);
            }

            // Return the pen
            RemovePen(identity);
        }

        private void PenUpdateNative(int device, IntPtr sender)
        {
            try
            {
                IPenIdentity identity = new PenIdentity(device);

                // Raises PenUpdated with the same store-provided pen object for this device.
                IPen pen = GetPen(identity);

                PenUpdatedDelegate handler = PenUpdated;

                if (handler != null)
                {
                    PAFLogger.Info("PenUpdateNative pen is calling client event handler");
                    EventSynchronizer.SendOtherEvent(() => handler(pen));
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Error("PenUpdateNative failed", ex);
            }
        }

        private void PenNotificationNative(int device, PenNotificationType type, byte[] data, IntPtr param)
        {
            try
            {
                IPen pen = GetPen(new PenIdentity(device));

                // Both raises the string event and then the binary event with the same bytes.
                // Other types go to one event, and unknown values are only logged.
                if (type == PenNotificationType.Any)
                {
                    InvokePenNotification(pen, data);
                    InvokePenNotificationBinary(pen, data);
                    return;
                }

                if (type == PenNotificationType.Json)
                {
                    InvokePenNotification(pen, data);
                }
                else if (type == PenNotificationType.Binary)
                {
                    InvokePenNotificationBinary(pen, data);
                }
                else
                {
                    PAFLogger.Info(string.Format("PenNotificationNative: unknown type of notification: {0}",type));
                }
            }
            catch (Exception ex)
            {
                PAFLogger.Error("PenNotificationNative failed", ex);
            }
        }

        private void InvokePenNotification(IPen pen, byte[] data)
        {
            PenNotificationDelegate threadSafePenNotification = PenNotification;

            if (threadSafePenNotification != null)
            {
                PAFLogger.Info("PenNotificationNative pen is calling client event handler");
                // The bytes are decoded as UTF-8 and always reported as NotifyType.SendData. For
                // example, bytes 0x4F 0x4B arrive as "OK".
                EventSynchronizer.SendOtherEvent(() => threadSafePenNotification(pen, NotifyType.SendData, Encoding.UTF8.GetString(data)));
            }
        }

        private void InvokePenNotificationBinary(IPen pen, byte[] data)
        {
            PenNotificationBinaryDelegate threadSafePenNotificationBin = PenNotificationBinary;

            if (threadSafePenNotificationBin != null)
            {
                PAFLogger.Info("PenNotificationNative pen is calling client binary event handler");
                // Binary handlers receive the raw bytes unchanged, through the same dispatcher as
                // the string event.
                EventSynchronizer.SendOtherEvent(() => threadSafePenNotificationBin(pen, data));
            }
        }
    }
}
