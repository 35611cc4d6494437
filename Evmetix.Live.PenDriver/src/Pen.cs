/*
 * Wraps one connection to a pen behind a single command lock: Connect runs the protocol handshake
 * on a stream and starts listening for notifications, and Get, Put and Delete then send one
 * request at a time through the command object that Connect created. Before each request, a pen
 * marked as zombie (after a protocol timeout or a broken serial port) is reconnected through its
 * source, and every failure is turned by MapException into the driver's own exceptions. Settings
 * and status objects read by Get are kept for a fraction of a second, and Put or Delete
 * invalidates them. Progress and notification callbacks are relayed through EventSynchronizer, and
 * notifications are held back until the connection has been announced. A second Pen can take over
 * a live connection from an existing one, which leaves the old instance detached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;

using Microsoft.Win32;
using InTheHand.Net;
using InTheHand.Net.Sockets;

using Evmetix.Live.Common;
using Evmetix.Live.Common.Ape;
using Evmetix.Live.Common.Json.Ares;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.Common.Ape.Message;
using Evmetix.Live.PenDriver.Exceptions;

using CommonExceptions = Evmetix.Live.PenDriver.Exceptions;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Dispose and the finalizer both end in Disconnect, so an instance that is only dropped still
    /// closes its stream when it is collected.
    /// </summary>
    public abstract class Pen : IDisposable
    {
        /// <summary>
        /// Lifetime given to each CachedObject entry; whether an entry still counts as Valid in
        /// GetCacheObject is judged against it.
        /// </summary>
        private static TimeSpan _cacheValidTime = TimeSpan.FromSeconds(0.2);

        /// <summary>
        /// Names of the objects that may be cached, filled by the static constructor. Every cache
        /// method returns early for other names, so objects such as info.json always go to the pen.
        /// </summary>
        internal static HashSet<string> _cachableValues = new HashSet<string>();
        /// <summary>
        /// Holds one entry per cached name, created on the first store and reused afterwards; the
        /// copy constructor hands this same dictionary to the new owner.
        /// </summary>
        internal Dictionary<string, CachedObject<MemoryStream>> _cacheDictionary = new Dictionary<string, CachedObject<MemoryStream>>();
        /// <summary>
        /// A notification that arrived while ConnectionNotified was false, kept with its size and
        /// payload so it can be replayed later.
        /// </summary>
        private class Notification
        {
            public Int16 size;
            public Byte[] playLoad;
        };
        /// <summary>
        /// Buffered notifications in arrival order; SendCachedNotificationEvent replays them and
        /// then replaces the list.
        /// </summary>
        private List<Notification> cachedNotifications = new List<Notification>();

        /// <summary>
        /// Command object bound to the current stream. Disconnect and ForgetAll set it to null and
        /// Connect creates it again, so every use depends on a connection having been made.
        /// </summary>
        private IPenCommands _clientCommands;
        private Stream _penStream;
        private System.IO.Ports.SerialPort _streamPort;
        /// <summary>
        /// Source that supplied the stream and can close or reopen it. It is null only after the
        /// parameterless constructor, and CheckIfPenOk and Connect then reject the pen.
        /// </summary>
        internal readonly IPenSource _communicationSource;
        internal Evmetix.Live.Common.ICommandFactory _commandFactory;
        /// <summary>
        /// Taken by every request, by Connect, Disconnect and the resume handshake, so only one
        /// exchange with the pen runs at a time. Monitor locks are re-entrant, so Get can call
        /// Reconnect, which locks again on the same thread.
        /// </summary>
        private readonly object _singleCommandLockObject;
        internal ulong _error;
        /// <summary>
        /// Location values returned by GetPort and GetHub; they stay zero until
        /// InitializePortAndHub sets them.
        /// </summary>
        private uint _port;
        private uint _hub;
        internal string _debugId = "";

        static Pen()
        {
            _cachableValues.Add("settings.json");
            _cachableValues.Add("status.json");
        }

        /// <summary>
        /// Builds a pen with no source, so CheckIfPenOk and Connect refuse it; it only receives the
        /// default command factory.
        /// </summary>
        internal Pen()
        {
            Initialize();
            _singleCommandLockObject = new object ();
            _commandFactory = new Common.Ape.ClientCommandsFactory();

            _port = 0;
            _hub = 0;
        }

        /// <summary>
        /// The pen starts disconnected and zombie and stays that way until Connect succeeds on a
        /// stream from the source.
        /// </summary>
        internal Pen(IPenSource communicationSource, Evmetix.Live.Common.ICommandFactory factory)
        {
            Initialize();
            _singleCommandLockObject = new object ();
            _communicationSource = communicationSource;
            _commandFactory = factory;
        }

        /// <summary>
        /// Takes over a live connection from pen. State, stream, command object, cache and pending
        /// notifications are shared, and handlers move to this instance. pen is then stripped by
        /// ForgetAll, so its own Dispose or finalizer finds no stream or command object to close
        /// and leaves the connection to the new owner.
        /// </summary>
        internal Pen(Pen pen)
        {
            this.IsConnected = pen.IsConnected;
            this.IsZombie = pen.IsZombie;
            this.Id = pen.Id;
            this.ProductName = pen.ProductName;

            _singleCommandLockObject = new object();
            _communicationSource = pen._communicationSource;
            _clientCommands = pen._clientCommands;
            _commandFactory = pen._commandFactory;
            _penStream = pen._penStream;
            _port = pen._port;
            _hub = pen._hub;
            _streamPort = pen._streamPort;
            _cacheDictionary = pen._cacheDictionary;

            this.ProductId = pen.ProductId;
            this.VendorId = pen.VendorId;
            this.FirmwareVersion = pen.FirmwareVersion;

            this.Id = pen.Id;

            SystemEvents.PowerModeChanged += SystemEventsPowerModeChanged;

            // Subscribed before ForgetAll clears pen's reference; this instance already holds the
            // same command object, so it stays reachable.
            _clientCommands.NotificationEvent += NotifyMessageHandler;
            _clientCommands.SerialPortBrokenEvent += SerialPortBrokenEventHandler;
            cachedNotifications = pen.cachedNotifications;
            InstanceCount++;

            pen.ForgetAll();
        }

        /// <summary>
        /// Detaches this instance without closing anything: handlers leave the shared command
        /// object and the static power event, and the references are cleared so a later Disconnect
        /// has nothing to close. Leaving the static SystemEvents event matters because a static
        /// event keeps its subscribers reachable.
        /// </summary>
        private void ForgetAll()
        {
            _clientCommands.NotificationEvent -= NotifyMessageHandler;
            _clientCommands.ProgressEvent -= ApeProgressEventHandler;
            _clientCommands.SerialPortBrokenEvent -= SerialPortBrokenEventHandler;
            SystemEvents.PowerModeChanged -= SystemEventsPowerModeChanged;
            _clientCommands = null;
            _penStream = null;
            this.IsConnected = false;
            _streamPort = null;
        }

        /// <summary>
        /// Shared by the two source-based constructors; it counts the instance in InstanceCount,
        /// which the finalizer decrements again.
        /// </summary>
        private void Initialize()
        {
            this.IsConnected = false;
            this.IsZombie = true;
            this.Id = PenId.Undefined;
            this.ProductName = "Evmetix Live pen";
            InstanceCount++;
        }

        /// <summary>
        /// Keeps the serial port referenced for the life of the connection; Disconnect and
        /// ForgetAll drop the reference.
        /// </summary>
        internal void KeepSerialPort(System.IO.Ports.SerialPort port)
        {
            _streamPort = port;
        }

        ~Pen()
        {
            Dispose(false);
            Logger.Debug(_debugId, "PenDriver.Pen is garbage collected.");
            InstanceCount--;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Any exception from Disconnect is swallowed, so Dispose never throws and the finalizer
        /// cannot fail; the info line is logged only when Disconnect completed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                Disconnect();
                Logger.Info(_debugId, "PenDriver.Pen disposed (Invoked Dispose()).");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Run first by Get, Put and Delete. A pen without a source is a configuration error and a
        /// disconnected pen gives PenException; neither case sends anything to the pen.
        /// </summary>
        void CheckIfPenOk()
        {
            if (_communicationSource == null)
                throw new CommonExceptions.InvalidOperationException("Bad configuration of pen instance.");
            if (IsConnected == false)
            {
                Logger.Info(_debugId, "Invalid operation, device disconnected.");
                throw new PenException("Invalid operation, device disconnected.");
            }
        }

        /// <summary>
        /// Probes the link with a fresh handshake on the current stream and reports any failure as
        /// false instead of throwing.
        /// </summary>
        private bool CheckIfConnected()
        {
            lock (_singleCommandLockObject)
            {
                try
                {
                    CheckIfPenOk();

                    // The probe's command object is built directly rather than through
                    // _commandFactory and replaces the stored one.
                    _clientCommands = new ClientCommands(_penStream, _penStream);

                    Logger.Info(_debugId, "CheckIfConnected: Performing APE handshake to check if pen is still connected");
                    _clientCommands.HandshakeRequest();
                }
                catch (Exception ex)
                {
                    Logger.Info("CheckIfConnected. exception", ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A null command object also counts, because Disconnect and ForgetAll clear it. When
        /// Reconnect fails it throws PenException, and the caller's catch passes that exception
        /// through MapException unchanged.
        /// </summary>
        void CheckAndHandleZombiePen()
        {
            if(_clientCommands == null || IsZombie)
            {
                Logger.Info(_debugId, "Pen is zombie. Trying to resurrect it");
                Reconnect();
            }
        }

        /// <summary>
        /// Volatile so that a read from another thread sees the latest value without taking the
        /// command lock.
        /// </summary>
        volatile bool _isConnected = false;
        private volatile bool _isConnectedNotified = false;
        /// <summary>
        /// Number of live instances, incremented by Initialize and the copy constructor and
        /// decremented by the finalizer.
        /// </summary>
        internal static int InstanceCount = 0;

        public int VendorId { get; internal set; }
        public int ProductId { get; internal set; }
        public string FirmwareVersion { get; internal set; }
        public PenId Id { get; internal set; }
        public ulong ObjRev { get; internal set; }
        string ProductName { get; set; }

        public bool IsConnected
        {
            get { return _isConnected; }
            private set { _isConnected = value;} 
        }

        /// <summary>
        /// While this is false, InvokeNotifyEvent buffers notifications instead of raising
        /// NotificationEvent.
        /// </summary>
        internal bool ConnectionNotified
        {
            get { return _isConnectedNotified; }
            set { _isConnectedNotified = value; }
        }

        /// <summary>
        /// True when the link is assumed dead. It is set at the start of Connect, by a protocol
        /// timeout in MapException and by a broken serial port, and the next Get, Put or Delete
        /// then reconnects first.
        /// </summary>
        public bool IsZombie { get; private set; }

        public int ConnectTimeout { get; set; }

        public delegate void DisconnectedEventHandler(Pen sender);
        public delegate void NotificationEventHandler(Pen pen, Int16 size, Byte[] payload);
        public delegate void ProgressEventHandler(Pen sender, Int64 transferredBytes, Int64 expectedTotalBytes);

        public event DisconnectedEventHandler DisconnectedEvent;
        public event ProgressEventHandler ProgressEvent;
        public event NotificationEventHandler NotificationEvent;


        /// <summary>
        /// A pen with no source counts as emulated, the same as one built on an EmulatorPenSource.
        /// </summary>
        public bool IsEmulated()
        {
            if (_communicationSource == null
                || _communicationSource is EmulatorPenSource)
                return true;

            return false;
        }

        /// <summary>
        /// Only a Bluetooth source gives CONNECTION_TYPE_BT; emulated pens and pens with no source
        /// report USB.
        /// </summary>
        public Common.ConnectionType GetConnectionType()
        {
            if (_communicationSource != null
                && _communicationSource is BluetoothPenSources)
                return Common.ConnectionType.BLUETOOTHPEN;
            return Common.ConnectionType.USBPEN;
        }

        /// <summary>
        /// Stores a private copy, so later changes to the caller's stream do not alter the cached
        /// bytes. The caller's stream is rewound to 0 before and after the copy, and a second store
        /// under the same name replaces the value in the existing entry.
        /// </summary>
        internal void CacheObject(string objectName, MemoryStream  objectItself)
        {
            if (!_cachableValues.Contains(objectName))
                return;
            if (!_cacheDictionary.ContainsKey(objectName))
                _cacheDictionary[objectName] = new CachedObject<MemoryStream>(_cacheValidTime);
            Int32 length = (int)objectItself.Length;   // possible error here but requirement of cached values is low
            MemoryStream buffer = new MemoryStream(length);
            objectItself.Position = 0;
            objectItself.CopyTo(buffer);        // ref copy, to not affect any dependencies (like caller)
            objectItself.Position = 0;
            _cacheDictionary[objectName].Value = buffer;
        }

        /// <summary>
        /// Returns a fresh copy of a valid entry, so each caller gets its own stream and reading it
        /// never moves the cached one. The copy is left at its end, which is why Get rewinds it.
        /// Null means the name is not cachable, was never stored or has expired, and Get then asks
        /// the pen.
        /// </summary>
        internal System.IO.MemoryStream GetCacheObject(string objectName)
        {
            if (!_cachableValues.Contains(objectName))
                return null;
            if (_cacheDictionary.ContainsKey(objectName) && _cacheDictionary[objectName].Valid)
            {
                Int32 length = (int)_cacheDictionary[objectName].Value.Length;  // possible error here but requirement of cached values is low
                MemoryStream buffer = new MemoryStream(length);
                _cacheDictionary[objectName].Value.Position = 0;
                _cacheDictionary[objectName].Value.CopyTo(buffer);        // ref copy, to not affect any dependencies (like result)
                return buffer;
            }
            return null;
        }

        /// <summary>
        /// Makes the next Get of this name go to the pen; Put and Delete call it because either can
        /// change the object on the pen.
        /// </summary>
        internal void MarkCacheNotValid(string objectName)
        {
            if (!_cachableValues.Contains(objectName))
                return;
            if (_cacheDictionary.ContainsKey(objectName))
                _cacheDictionary[objectName].MarkNotValid();
        }

        /// <summary>
        /// Under the command lock it runs the zombie check and a possible reconnect, then tries the
        /// cache, and only then sends a GetRequest with progress relayed to ProgressEvent. A null
        /// reply becomes an empty stream, so callers always receive a stream positioned at 0. For
        /// example, a second read of settings.json while its entry is still valid is served from
        /// the cache and sends nothing to the pen.
        /// </summary>
        public MemoryStream Get(string objectId)
        {
            lock (_singleCommandLockObject)
            {
                CheckIfPenOk();
                MemoryStream retval = null;
                try
                {
                    CheckAndHandleZombiePen();

                    retval = GetCacheObject(objectId);
                    if (retval != null)
                    {
                        Logger.Info("Pen.Get: Using cached value" + objectId);
                        retval.Position = 0;
                        return retval;
                    }

                    // Added only for this request and removed in the finally block; without the
                    // removal, each call would add one more handler and every progress report
                    // would be raised several times.
                    _clientCommands.ProgressEvent += ApeProgressEventHandler;

                    Logger.Info("Pen.Get: object id:" + objectId);
                    retval = _clientCommands.GetRequest(objectId);
                    if (retval == null)
                        retval = new MemoryStream(0);
                    retval.Position = 0;
                    // Only cachable names are stored; CacheObject rewinds retval to 0 again.
                    CacheObject(objectId, retval);

                }
                catch (Exception exception)
                {
                    // For a caught exception MapException always throws a translated exception, so
                    // the rethrow below is not reached.
                    MapException(exception, "Failed to get object with id: " + objectId + " from  pen.");
                    throw;
                }
                finally
                {
                    if (_clientCommands != null)
                        _clientCommands.ProgressEvent -= ApeProgressEventHandler;
                }
                return retval;
            }
        }

        /// <summary>
        /// Sends a copy read from position 0 of objectData, whatever its current position, and
        /// leaves objectData at its end. A successful write invalidates the cache entry of that
        /// name.
        /// </summary>
        public void Put(MemoryStream objectData, string objectId)
        {
            lock (_singleCommandLockObject)
            {
                CheckIfPenOk();
                try
                {
                    //memcpy because I can't understand why objectData.Position
                    // is incremented all the time
                    CheckAndHandleZombiePen();
                    _clientCommands.ProgressEvent += ApeProgressEventHandler;

                    Logger.Info("Pen.Put: object id:" + objectId);

                    MemoryStream objectDataCopy = new MemoryStream();
                    objectData.Position = 0;
                    objectData.CopyTo(objectDataCopy);
                    _clientCommands.PutRequest(objectDataCopy, objectId);

                    MarkCacheNotValid(objectId);
                }
                catch (Exception exception)
                {
                    MapException(exception, "Failed to put object with id: " + objectId + " from  pen.");
                    throw;
                }
                finally
                {
                    if (_clientCommands != null)
                        _clientCommands.ProgressEvent -= ApeProgressEventHandler;
                }
            }
        }

        /// <summary>
        /// Uses the same lock, guard and zombie handling as Put but reports no progress; after a
        /// successful delete the cache entry is invalidated, so the next Get asks the pen.
        /// </summary>
        public void Delete(string objectId)
        {
            lock (_singleCommandLockObject)
            {
                CheckIfPenOk();
                try
                {
                    CheckAndHandleZombiePen();
                    Logger.Info("Pen.Delete object id:" + objectId);
                    _clientCommands.DeleteRequest(objectId);

                    MarkCacheNotValid(objectId);
                }
                catch (Exception exception)
                {
                    MapException(exception, "Failed to delete object with id: " + objectId + " from  pen.");

                    throw;
                }
            }
        }

        /// <summary>
        /// Sends the firmware image as the object fw.bin. The second log line is written only after
        /// Put returned, and failures reach the caller already translated by Put.
        /// </summary>
        internal void PutFirmwareObject(MemoryStream fwBinary)
        {
            Logger.Info(_debugId, "Upgrading Firmware in pen");

            try
            {
                Put(fwBinary, "fw.bin");
            }
            catch (Exception)
            {
                throw;
            }

            Logger.Info(_debugId, "Firmware binary successfully sent to pen. Waiting for upgrade result.");
        }

        /// <summary>
        /// Progress callback from the command object, passed through EventSynchronizer.Send before
        /// ProgressEvent is raised.
        /// </summary>
        internal void ApeProgressEventHandler(Int64 transferredBytes, Int64 sizeHint)
        {
            EventSynchronizer.Send(new Action(() => { InvokeProgressEvent(transferredBytes, sizeHint); }));
        }

        internal void InvokeProgressEvent(Int64 transferredBytes, Int64 sizeHint)
        {
            // Copied to a local first, so a handler removed on another thread between the null
            // check and the call cannot cause a NullReferenceException.
            ProgressEventHandler Evt = ProgressEvent;
            if (Evt != null)
                Evt(this, transferredBytes, sizeHint);
        }

        /// <summary>
        /// Serialises the command and writes it as command.json; errors from serialisation or from
        /// Put reach the caller unchanged.
        /// </summary>
        internal void RunCommand(Command commandJson)
        {
            System.IO.MemoryStream commandJsonData;

            try
            {
                commandJsonData = JsonSerializer.CreateCommandStream(commandJson);
                Put(commandJsonData, "command.json");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// _debugId is set before PenId is built, so log lines use the new text even if PenId
        /// rejects it. A rejected id is only logged, and Id keeps its previous value.
        /// </summary>
        internal void SetDefaultIdSafely(string defaultId)
        {
            try
            {
                _debugId = defaultId;
                Id = new PenId(defaultId);
            }
            catch (Exception ex)
            {
                Logger.Warn(string.Format("Failed to set default ID {0}", defaultId), ex);
            }
        }

        /// <summary>
        /// Used for commands that a password or lock can refuse. Three status codes become
        /// WrongPasswordException, PenIsLockedException and NotSupportedException, and any
        /// PenException becomes NotSupportedException. Everything else, including other status
        /// codes, falls through to MapException, so a non-null exception always ends in a throw.
        /// </summary>
        internal void MapPasswordRelatedException(Exception e, string context)
        {
            if (e is StatusCodeException)
            {
                var sce = (StatusCodeException)e;
                if (sce.StatusCode == StatusCode.ObjectRefused)
                {
                    Logger.Warn(this._debugId + ": " + context + " Failed due to object is refused", sce);
                    throw new CommonExceptions.WrongPasswordException(context + "Failed due to object is refused");
                }
                else if (sce.StatusCode == StatusCode.NotPermitted)
                {
                    Logger.Warn(this._debugId + ": " + context + " Failed due to operation is not permitted", sce);
                    throw new CommonExceptions.PenIsLockedException(context + "Failed due to operation is not permitted");
                }
                else if (sce.StatusCode == StatusCode.ObjectNotFound)
                {
                    Logger.Warn(this._debugId + ": " + context + " Failed due to operation is not supported", sce);
                    throw new NotSupportedException(context + "Failed due to operation is not suppoted");
                }
            }
            else if (e is CommonExceptions.PenException)
            {
                Logger.Warn(this._debugId + ": " + context + " Failed due to operation is not supported", e);
                throw new NotSupportedException(context + "Failed due to operation is not supported");

            }          
            MapException(e, context);
        }

        /// <summary>
        /// Always throws unless e is null, testing cases in order: specific status codes, protocol
        /// timeouts, internal aborts, other protocol errors, then parse errors. PenException passes
        /// through as it is and anything else becomes the driver's UnexpectedException. For a
        /// generic failure the result depends on IsConnected; for example, after Disconnect cleared
        /// it the caller gets PenException "no longer connected" instead of an UnexpectedException.
        /// </summary>
        internal void MapException(Exception e, string context)
        {
            if (e is StatusCodeException)
            {
                var sce = (StatusCodeException)e;
                if (sce.StatusCode == StatusCode.UserAbort)
                {
                    Logger.Warn(this._debugId + ": " + context + " Transfer was aborted by user", sce);
                    throw new OperationAbortedException(context + " Transfer was aborted by user.");
                }
                else if (sce.StatusCode == StatusCode.ObjectNotFound)
                {

                    Logger.Warn(this._debugId + ": " + context + "Failed due to trying to access unknown object.", e);
                    throw new PenException(context + "Failed due to trying to access unknown object.");
                }
                else
                {
                    Logger.Warn(this._debugId + ": " + context + " Failed to read APE object from pen.", sce);
                    if (IsConnected)
                        throw new Evmetix.Live.Common.Ape.Exceptions.UnexpectedException(context + " An unexpected error occurred.");
                    else
                        throw new PenException(context + " The pen is no longer connected.");
                }
            }
            else if (e is Evmetix.Live.Common.Ape.Exceptions.TimeoutException)
            {
                var te = (Evmetix.Live.Common.Ape.Exceptions.TimeoutException)e;
                Logger.Error(this._debugId + ": " + context + " A timeout occurred in the APE protocol.", te);
                // The next Get, Put or Delete sees this flag and reconnects before sending
                // anything.
                IsZombie = true;
                throw new PenException(context + " The pen did not respond within the timeout period.");
            }
            else if (e is OperationAbortedInternallyException)
            {
                var iae = (OperationAbortedInternallyException)e;
                Logger.Warn(this._debugId + ": " + context + " The operation was aborted internally (i.e. not by the user).", iae);
                throw new OperationAbortedException(context + " The operation was aborted internally.");
            }
            else if (e is ApeException)
            {
                var ae = (ApeException)e;

                Logger.Warn(this._debugId + ": " + context + " Failed to read APE object from pen.", ae);
                if (IsConnected)
                    throw new CommonExceptions.UnexpectedException(context + " An unexpected error occurred.");
                else
                    throw new PenException(context + " The pen is no longer connected.");
            }
            else if (e is System.Runtime.Serialization.SerializationException)
            {
                var se = (System.Runtime.Serialization.SerializationException)e;

                Logger.Warn(this._debugId + ": " + context + " Failed to parse APE data from pen.", se);
                throw new CommonExceptions.UnexpectedException(context + " An unexpected error occurred.");
            }
            else if (e is CommonExceptions.PenException)
            {
                // Rethrown unchanged, so messages from CheckIfPenOk or Reconnect reach the caller
                // as they were written.
                throw e;
            }
            else if (e != null)
            {
                Logger.Warn(this._debugId + ": " + context + " Unexpected failure in pen / APE communication", e);
                throw new CommonExceptions.UnexpectedException(context + " Unexpected failure in pen / APE communication");
            }
            else
            {
                //no exception - just return;
                return;
            }
        }

        public uint GetPort()
        {
            return _port;
        }

        public uint GetHub()
        {
            return _hub;
        }

        internal void InitializePortAndHub(uint port, uint hub)
        {
            _port = port;
            _hub = hub;
        }

        /// <summary>
        /// Formats a 64-bit address as colon-separated hex bytes, most significant first.
        /// BitConverter yields the least significant byte first on little-endian hosts, and the
        /// reverse turns that around. All eight bytes are kept: 0x0000001122AABBCC becomes
        /// 00:00:00:11:22:AA:BB:CC.
        /// </summary>
        internal string ConvertBtToStringHexFormat(UInt64 btAddress)
        {
            string btAddressHex = "";
            string btHubAddress = "";
            Byte[] battrAddressBytes = BitConverter.GetBytes(btAddress);
            Array.Reverse(battrAddressBytes);
            btHubAddress = BitConverter.ToString(battrAddressBytes);
            btAddressHex = btHubAddress.Replace("-", ":");
            return btAddressHex;
        }

        /// <summary>
        /// Runs without the command lock, so it does not wait for a Get or Put in progress. Any
        /// failure, including a NullReferenceException when no command object exists, is logged and
        /// rethrown as UnexpectedException.
        /// </summary>
        public void Abort()
        {
            try
            {
                _clientCommands.ControlledAbort();
            }
            catch (Exception exception)
            {
                Logger.Warn(this._debugId + ": Abort failed due to an unexpected exception.", exception);
                throw new Evmetix.Live.Common.Ape.Exceptions.UnexpectedException("Abort failed due to an unexpected exception.");
            }
        }

        /// <summary>
        /// Creates the command object through the factory, subscribes to notifications, runs the
        /// handshake, then listens for resume events, clears the zombie flag and starts
        /// notification listening. IsConnected is set only after all of that succeeded, so a
        /// failing handshake leaves the pen disconnected and zombie, and the exception reaches the
        /// caller.
        /// </summary>
        internal void Connect(Stream penStream)
        {
            if (_communicationSource == null)
                throw new CommonExceptions.InvalidOperationException("Bad configuration of pen instance.");

            HandshakeResponse handshakeResponse;

            lock (_singleCommandLockObject)
            {
                try
                {
                    // set the ules flag but we may still be zombie within this block, so must
                    // be brave while messing around that this should not have any side-consequences
                    IsZombie = true;

                    _penStream = penStream;
                    _clientCommands = _commandFactory.Create(_penStream, _penStream);

                    Logger.Info(_debugId, "Subscribed for notification handler");
                    _clientCommands.NotificationEvent += NotifyMessageHandler;

                    Logger.Info("Performing APE handshake.");
                    handshakeResponse = _clientCommands.HandshakeRequest();

                    Logger.Info("Handshake completed. This pen speaks APE of version " + handshakeResponse.MajorVersion + "." + handshakeResponse.MinorVersion); 
                    // Subscribed only after the handshake answered, so a failed Connect leaves no
                    // resume handler attached.
                    SystemEvents.PowerModeChanged += SystemEventsPowerModeChanged;

                    IsZombie = false;

                    _clientCommands.SerialPortBrokenEvent += SerialPortBrokenEventHandler;
                    _clientCommands.StartWaitingForNotifications();
                }
                catch (Exception exception)
                {
                    Logger.Warn(this._debugId + ": Exception caught and rethrown in Pen.Connect", exception);
                    throw;
                }
                IsConnected = true;
            }
        }


        /// <summary>
        /// Under the command lock the source force-closes the stream, and then the command object
        /// is told to abort. The finally block always drops the stream and port, detaches handlers,
        /// disposes the command object when it is IDisposable and leaves the power event, even if
        /// closing or aborting threw; such exceptions still propagate unless Dispose is the caller.
        /// </summary>
        internal void Disconnect()
        {
            lock (_singleCommandLockObject)
            {
                try
                {
                    if(_penStream != null && _communicationSource != null)
                        _communicationSource.ForceCloseStream(_penStream);

                    IsConnected = false;
                    if (_clientCommands != null)
                    {
                        _clientCommands.ControlledAbort();
                        Logger.Info("Un-subscribed from Notification handler.");
                    }
                }
                finally
                {
                    _streamPort = null;
                    _penStream = null;
                    if (_clientCommands != null)
                    {
                        _clientCommands.NotificationEvent -= NotifyMessageHandler;
                        _clientCommands.ProgressEvent -= ApeProgressEventHandler;
                        if (_clientCommands is IDisposable)
                            ((IDisposable)_clientCommands).Dispose();
                        _clientCommands = null;
                    }
                    // Leaving the static SystemEvents event lets a disconnected pen be collected,
                    // since a static event keeps its handlers' targets reachable.
                    SystemEvents.PowerModeChanged -= SystemEventsPowerModeChanged;
                }
            }
        }

        /// <summary>
        /// Marks the pen disconnected at once and then raises DisconnectedEvent through
        /// EventSynchronizer; nothing is closed here.
        /// </summary>
        internal void SendDisconnectEvent()
        {
            this.IsConnected = false;
            EventSynchronizer.Send(new Action(() => { InvokeDisconnectEvent(); }));
        }
        internal void InvokeDisconnectEvent()
        {
            DisconnectedEventHandler Evt = DisconnectedEvent;
            if (Evt != null)
            {
                Logger.Info(_debugId, "Sending Pen Disconnected Event to listener(s)");
                Evt(this);
            }
        }

        /// <summary>
        /// Disconnect drops the old stream and command object, the source supplies a new stream for
        /// this pen, and Connect handshakes on it. A null stream, or no source at all, ends in
        /// PenException, and so does an IOException. Other exceptions, such as a failed handshake,
        /// propagate unchanged. Get, Put and Delete call this while holding the command lock, which
        /// works because the lock is re-entrant.
        /// </summary>
        internal void Reconnect()
        {
            try
            {
                if (this._communicationSource != null)
                {
                    Disconnect();
                    var penStream = this._communicationSource.Reconnect(this);
                    if (penStream != null)
                    {
                        Connect(penStream);
                        _penStream = penStream;
                        IsZombie = false;
                    }
                    else
                    {
                        throw new PenException("Could not connect to the pen because of a timeout.");
                    }
                }
                else
                {
                    throw new PenException("Could not connect to the pen because of a timeout (No pen source available when reconnecting.)");
                }
            }
            // IO exception caught, possible thrown in live pen serial irq handler
            catch (IOException ex)
            {
                Logger.Warn(this._debugId + ": Reconnection to a pen failed because of a timoeut", ex);
                throw new PenException("Could not connect to the pen because of a timeout.");
            }
        }

        /// <summary>
        /// Notification callback from the command object, passed through EventSynchronizer.Send to
        /// InvokeNotifyEvent, where it is either raised or buffered.
        /// </summary>
        internal void NotifyMessageHandler(Int16 size, Byte[] payload)
        {
            EventSynchronizer.Send(new Action(() => { InvokeNotifyEvent(size, payload); }));
        }

        /// <summary>
        /// Replays buffered notifications in arrival order through InvokeNotifyEvent and then
        /// starts a new empty list; an empty list is left as it is.
        /// </summary>
        internal void SendCachedNotificationEvent()
        {
           if(cachedNotifications.Count != 0)
            {
                for (int i = 0; i < cachedNotifications.Count; i++)
                {
                    InvokeNotifyEvent(cachedNotifications[i].size, cachedNotifications[i].playLoad);
                }

                cachedNotifications = new List<Notification>();
            }
        }

        /// <summary>
        /// Raises NotificationEvent only once ConnectionNotified is true, and buffers the
        /// notification before that. For example, two notifications that arrive before the flag is
        /// set are both delivered, in order, by a later SendCachedNotificationEvent.
        /// </summary>
        internal void InvokeNotifyEvent(Int16 size, Byte[] payload)
        {
            if (ConnectionNotified)
            {
                NotificationEventHandler Evt = NotificationEvent;
                if (Evt != null)
                {
                    Logger.Info("Pen object sending notification event");
                    Evt(this, size, payload);
                }
            }
            else
            {
                Notification notification = new Notification();
                notification.size = size;
                notification.playLoad = payload;

                cachedNotifications.Add(notification);
            }

        }


        /// <summary>
        /// Only a resume triggers anything. The handshake runs under the command lock, and a
        /// failure is only logged, without marking the pen as zombie.
        /// </summary>
        void SystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume)
            {
                // Handshake is necessary within a resume event in order to make sure that command mode on pen has not changed while
                // the PC has been sleeping (scenario ongoing sync with Live Pen Manager.)
                HandshakeResponse handshakeResponse;

                lock (_singleCommandLockObject)
                {
                    try
                    {
                        Logger.Info(_debugId, "Performing APE handshake after system resume.");
                        handshakeResponse = _clientCommands.HandshakeRequest();
                        Logger.Info(_debugId, "Handshake completed. This pen speaks APE of version " + handshakeResponse.MajorVersion + "." + handshakeResponse.MinorVersion);
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn(this._debugId + ": Handshake with pen failed after resume", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Raised by the command object when its serial port breaks. Only the zombie flag is set
        /// here, so the reconnect happens at the next Get, Put or Delete.
        /// </summary>
        private void SerialPortBrokenEventHandler()
        {
            IsZombie = true;
        }
 
    }

}
