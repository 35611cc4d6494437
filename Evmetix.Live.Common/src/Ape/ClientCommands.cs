/*
 * Runs the client side of the pen command protocol over an input/output stream pair. Each request
 * writes a start message, then reads replies through HandleNextMessage, which passes any
 * notifications that arrive in between to NotificationEvent before returning the next real reply.
 * Every exchange holds _apeInputStreamLock, including those of the background monitor task, so one
 * thread never consumes bytes meant for another. A timeout in any exchange sets
 * serialPortStreamBroken and cancels the monitor, and from then on every request fails at once.
 * StartWaitingForNotifications must be called to launch the monitor, and Dispose cancels it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.Common.Ape.Message;

namespace Evmetix.Live.Common.Ape
{
    /// <summary>
    /// One instance serves one stream pair, and every public request blocks its caller until the
    /// whole exchange finishes or fails.
    /// </summary>
    internal class ClientCommands: IPenCommands, IDisposable
    {
        /// <summary>
        /// Timeout in milliseconds handed to every serialize and deserialize call. Both
        /// constructors set it to 2000, the same value as DefaultClientTimeout.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Test hook read only by GetRequest for the object strokes.stf2: a positive value sleeps
        /// that many milliseconds before the data packages are read, and 666 throws a timeout
        /// instead. It is static, so it affects every instance.
        /// </summary>
        internal static int GetStrokesDelay { get; set; }

        /// <summary>
        /// Only logged in HandshakeRequest, next to the server's major version.
        /// </summary>
        private const byte _acceptedMajorVersion = (byte)1;
        /// <summary>
        /// Also the monitor's sleep between handshake probes when the input is not a NetworkStream.
        /// </summary>
        public const int DefaultClientTimeout = 2000;
        /// <summary>
        /// Null when the two-argument constructor is used. It is passed to every Serialize call,
        /// Deserializer and reader, and the AbortedException catches turn an abort into
        /// OperationAbortedInternallyException.
        /// </summary>
        private readonly WaitHandle _abortEvent;
        private readonly Stream _inputStream;
        private readonly Stream _outputStream;
        /// <summary>
        /// Held for each complete request/reply exchange, by callers and by the monitor task alike,
        /// so a notification poll cannot read part of a command reply.
        /// </summary>
        private readonly object _apeInputStreamLock = new object();
        /// <summary>
        /// Set by ControlledAbort and cleared by whichever request acts on it. It is volatile so
        /// that a set made on another thread is seen inside GetRequest's package loop.
        /// </summary>
        private volatile bool _controlledAbort;
        /// <summary>
        /// These backing delegates are raised on the thread running the request or the monitor,
        /// while _apeInputStreamLock is held.
        /// </summary>
        private ProgressEventHandler progressEvent;
        private NotificationEventHandler notificationEvent;
        private SerialPortBrokenEventHandler serialPortBrokenEvent;
        /// <summary>
        /// Replaced on every StartListeningForNotificationThread call and cancelled by
        /// StopListeningForNotificationThread. It is volatile because the monitor task reads it.
        /// </summary>
        private volatile CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Once true, every request and probe throws TimeoutException before touching the streams.
        /// This field is private and no method here resets it to false, so talking to the pen again
        /// needs a new instance.
        /// </summary>
        private volatile bool serialPortStreamBroken;

        /// <summary>
        /// This is the constructor ClientCommandsFactory uses, and it leaves _abortEvent null.
        /// </summary>
        public ClientCommands(Stream inputStream, Stream outputStream)
        {
            this._inputStream = inputStream;
            this._outputStream = outputStream;
            this.Timeout = 2000;
            ProtocolLogger.NameThread("APE Client");
            Logger.Info("ClientCommands(Stream inputStream, Stream outputStream)");
        }

        public ClientCommands(Stream inputStream, Stream outputStream, WaitHandle abortEvent)
        {
            this._inputStream = inputStream;
            this._outputStream = outputStream;
            this._abortEvent = abortEvent;
            this.Timeout = 2000;
            ProtocolLogger.NameThread("APE Client");
            Logger.Info("ClientCommands(Stream inputStream, Stream outputStream, WaitHandle abortEvent)");
        }

        /// <summary>
        /// Only stops the monitor task; the streams are not closed here, so whoever owns them must
        /// dispose them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.StopListeningForNotificationThread();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Reports a running byte count against a total during Get and Put. The Synchronized
        /// accessors lock on this instance.
        /// </summary>
        public event ProgressEventHandler ProgressEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.progressEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.progressEvent -= value; }
        }

        public event NotificationEventHandler NotificationEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.notificationEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.notificationEvent -= value; }
        }

        /// <summary>
        /// Raised from the monitor task's thread when a probe or poll times out, not from a
        /// caller's thread.
        /// </summary>
        public event SerialPortBrokenEventHandler SerialPortBrokenEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            {
                this.serialPortBrokenEvent += value; 
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            {
                this.serialPortBrokenEvent -= value; 
            }
        }

        /// <summary>
        /// Notifications go through EventSynchronizer.Send instead of being raised directly. The
        /// reading thread may be the monitor or a running request, and the input lock is still held
        /// at this point.
        /// </summary>
        private void PenNotified(short size, byte[] payload)
        {
            EventSynchronizer.Send(() => InvokeNotifyEvent(size, payload));
        }

        /// <summary>
        /// The delegate is copied to a local first, so a concurrent remove cannot null it between
        /// the check and the call.
        /// </summary>
        internal void InvokeNotifyEvent(short size, byte[] payload)
        {
            NotificationEventHandler notificationEvent = this.notificationEvent;
            if (notificationEvent != null)
            {
                Logger.Info("Client Command - Sending notification event");
                notificationEvent(size, payload);
            }
        }

        /// <summary>
        /// Sends HandshakeStart and accepts a HandshakeEnd whose major version is 0 or 1, with any
        /// minor version. For example, a reply of 2.0 raises IncompatibleException, which passes
        /// through the ApeException catch unchanged.
        /// </summary>
        public HandshakeResponse HandshakeRequest()
        {
            lock (this._apeInputStreamLock)
            {
                // This check is inside the lock but outside the try, so the TimeoutException
                // reaches the caller without being wrapped or logged.
                if (this.serialPortStreamBroken)
                {
                    throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Pen is already in error state");
                }

                try
                {
                    Logger.Info("APE Client handshake");
                    ProtocolLogger.NameThread("APE Client");
                    ProtocolLogger.LogCommandStart("handshake");
                    HandshakeStart start = new HandshakeStart();
                    start.Serialize(this._outputStream, this._abortEvent, this.Timeout);
                    
                    Deserializer deserializer = new Deserializer(this._inputStream, this._abortEvent);
                    IMessage message = HandleNextMessage(deserializer, this.Timeout);
                    
                    HandshakeResponse response;
                    if (message is HandshakeEnd)
                    {
                        HandshakeEnd response2 = (HandshakeEnd) message;
                        Logger.Info("Client APE accepted major version: " + _acceptedMajorVersion);
                        Logger.Info("Server APE major version: " + response2.MajorVersion);

                        if (response2.MajorVersion > 1)
                        {
                            Logger.Info("Unsupported major version of APE protocol.");
                            throw new IncompatibleException("Unsupported major version of APE protocol.");
                        }
                        response = new HandshakeResponse(response2.MajorVersion, response2.MinorVersion);
                    }
                    else
                    {
                        Logger.Info("Invalid handshake response message.");
                        throw new ProtocolException("Invalid handshake response message.");
                    }
                    ProtocolLogger.LogCommandEnd("handshake");
                    return response;
                }
                catch (AbortedException exception)
                {
                    Logger.Error("Operation aborted exception." + exception.Message);
                    throw new OperationAbortedInternallyException("Operation aborted exception.");
                }
                catch (TimeOutException exception2)
                {
                    // Only a TimeOutException marks the link broken. It also cancels the monitor
                    // so that it stops probing a dead stream.
                    Logger.Error("Handshake request timed out." + exception2.Message);
                    this.serialPortStreamBroken = true;
                    this.StopListeningForNotificationThread();
                    throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Handshake request timed out.");
                }
                catch (ApeException exception3)
                {
                    Logger.Error("ApeException, forwarding." + exception3.Message);
                    throw;
                }
                catch (Exception exception4)
                {
                    Logger.Error("HandshakeRequest unexpected exception." + exception4.Message);
                    // The original exception is only logged; the UnexpectedException carries no
                    // inner exception.
                    throw new UnexpectedException("Unexpected exception in HandshakeRequest.");
                }
            }
        }

        /// <summary>
        /// The exchange is CommandStart(Get), CommandConfirm, SizeHint, then DataPackages, each
        /// answered by a DataConfirm, until CommandEnd. The returned stream holds the payloads in
        /// arrival order with Position left at the end, so a reader must rewind it first.
        /// </summary>
        public MemoryStream GetRequest(string objectId)
        {
            Logger.Info(" ClientCommands :: GetRequest");
            lock (this._apeInputStreamLock)
            {
                if (this.serialPortStreamBroken)
                {
                    throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Pen is already in error state");
                }

                try
                {
                    Logger.Info("Sending APE Get request for object named " + objectId);
                    ProtocolLogger.NameThread("APE Client");
                    ProtocolLogger.LogCommandStart("get " + objectId);
                    MemoryStream objectData = new MemoryStream();
                    CommandStart start = new CommandStart(CommandId.Get, objectId);
                    start.Serialize(this._outputStream, this._abortEvent, this.Timeout);
                    Deserializer deserializer = new Deserializer(this._inputStream, this._abortEvent);
                    IMessage message = this.HandleNextMessage(deserializer, this.Timeout);
                    if (message is CommandConfirm)
                    {
                        StatusCode statusCode = ((CommandConfirm)message).StatusCode;
                        if (statusCode != StatusCode.OK)
                        {
                            Logger.Warn("Request failed. APE server sent status code: " + statusCode);
                            throw new StatusCodeException(statusCode);
                        }
                    }
                    else
                    {
                        Logger.Warn("Invalid get response message.");
                        throw new ProtocolException("Invalid get response message.");
                    }
                    // dataSize only feeds progress reporting; the loop ends on CommandEnd, not on
                    // reaching this size.
                    long dataSize = 0;
                    message = this.HandleNextMessage(deserializer, this.Timeout);
                    if (message is SizeHint)
                    {
                        SizeHint hint2 = (SizeHint)message;
                        dataSize = hint2.Size;
                    }
                    else
                    {
                        Logger.Warn("Invalid get response message.");
                        throw new ProtocolException("Invalid get response message.");
                    }

                    // fake a timeout or a delay, used for testing
                    if (objectId == "strokes.stf2") 
                    {
                        // This TimeoutException is an ApeException, so it is rethrown as it is.
                        // Unlike a real TimeOutException, it does not mark the link broken or stop
                        // the monitor.
                        if (ClientCommands.GetStrokesDelay == 666)
                        {
                            Logger.Info("Faking a timeout exception for testing purposes");
                            throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Faking a timeout exception for testing purposes");
                        }
                        else
                        {
                            if (ClientCommands.GetStrokesDelay > 0)
                            {
                                Logger.Info("Faking a delay of " + ClientCommands.GetStrokesDelay + "ms for testing purposes");
                                Thread.Sleep(ClientCommands.GetStrokesDelay);
                            }
                        }
                    }
        
                    message = this.HandleNextMessage(deserializer, this.Timeout);
                    while (message is DataPackage)
                    {
                        DataPackage package = (DataPackage)message;
                        // The chunk is stored before the abort check, but an abort then throws, so
                        // the partial stream is never returned.
                        objectData.Write(package.PayLoad, 0, (int)package.Size);
                        // An abort is honoured only between packages: the pen gets a UserAbort
                        // DataConfirm in place of OK and must answer with CommandEnd.
                        if (this._controlledAbort)
                        {
                            DataConfirm accepted = new DataConfirm(StatusCode.UserAbort);
                            accepted.Serialize(this._outputStream, this._abortEvent, this.Timeout);
                            // The flag is cleared once the UserAbort confirm has been sent, so the
                            // next request starts with no pending abort.
                            this._controlledAbort = false;
                            message = this.HandleNextMessage(deserializer, this.Timeout);
                            if (message is CommandEnd)
                            {
                                StatusCode statusCode = ((CommandEnd)message).StatusCode;
                                // Both an OK and a non-OK CommandEnd end in
                                // StatusCodeException(UserAbort), so the caller sees an abort
                                // either way.
                                if (statusCode != StatusCode.OK)
                                {
                                    Logger.Info("Operation Aborted: " + StatusCode.UserAbort, StatusCodeException.GetStatusCodeMessageString(StatusCode.UserAbort));
                                    throw new StatusCodeException(StatusCode.UserAbort);
                                }
                                else
                                {
                                    Logger.Warn("Operation Aborted not complete: " + statusCode, StatusCodeException.GetStatusCodeMessageString(statusCode));
                                    throw new StatusCodeException(StatusCode.UserAbort);
                                }
                            }
                            else
                            {
                                Logger.Warn("Invalid get response message.");
                                throw new ProtocolException("Invalid get response message.");
                            }
                        }
                        else
                        {
                            DataConfirm confirm2 = new DataConfirm(StatusCode.OK);
                            confirm2.Serialize(this._outputStream, this._abortEvent, this.Timeout);
                            // Progress is reported after each confirm is sent, as the running
                            // total against the SizeHint. For example, a 2500-byte hint with
                            // 1024-byte packages gives 1024/2500, 2048/2500 and 2500/2500.
                            ProgressEventHandler progressHandler = this.progressEvent;
                            if (progressHandler != null)
                            {
                                progressHandler(objectData.Length, dataSize);
                            }
                            message = this.HandleNextMessage(deserializer, this.Timeout);
                        }
                    }
                    // A CommandEnd can come straight after the SizeHint with no packages, which
                    // gives an empty stream.
                    if (message is CommandEnd)
                    {
                        StatusCode statusCode = ((CommandEnd)message).StatusCode;
                        if (statusCode != StatusCode.OK)
                        {
                            Logger.Warn("Command complete: " + statusCode, StatusCodeException.GetStatusCodeMessageString(statusCode));
                            throw new StatusCodeException(statusCode);
                        }
                    }
                    else
                    {
                        Logger.Warn("Invalid get response message.");
                        throw new ProtocolException("Invalid get response message.");
                    }

                    ProtocolLogger.LogCommandEnd("get");
                    Logger.Info("APE object received successfully.");
                    return objectData;
                }
                catch (AbortedException exception)
                {
                    Logger.Warn("Operation Aborted.", exception);
                    throw new OperationAbortedInternallyException("Operation Aborted exception.");
                }
                catch (TimeOutException exception2)
                {
                    Logger.Error("Get request timed out.", exception2);
                    this.serialPortStreamBroken = true;
                    this.StopListeningForNotificationThread();
                    throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Get request timed out.");
                }
                catch (ApeException exception3)
                {
                    Logger.Warn("ApeException forwarding", exception3);
                    throw;
                }
                catch (Exception exception4)
                {
                    Logger.Warn("GetRequest unexpected exception", exception4);
                    throw new UnexpectedException("Unexpected exception in GetRequest.");
                }
            }
        }

        /// <summary>
        /// Rewinds objectData and sends it as DataPackages of at most 1024 bytes, waiting for a
        /// DataConfirm after each one, then sends DataEnd and expects CommandEnd. A pending
        /// ControlledAbort is checked only on entry: it is cleared and the request fails before
        /// anything is sent.
        /// </summary>
        public void PutRequest(MemoryStream objectData, string objectId)
        {
            lock (this._apeInputStreamLock)
            {
                if (!this._controlledAbort)
                {
                    if (this.serialPortStreamBroken)
                    {
                        throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Pen is already in error state");
                    }

                    try
                    {
                        Logger.Info("Sending APE Put request for object named " + objectId);
                        ProtocolLogger.NameThread("APE Client");
                        ProtocolLogger.LogCommandStart("Put " + objectId);
                        // The length is cast to int. An empty stream skips the send loop and goes
                        // straight to DataEnd.
                        int streamLength = (int)objectData.Length;
                        BinaryReader reader = new BinaryReader(objectData);
                        // Reading always starts at offset 0, whatever Position the caller left.
                        objectData.Position = 0L;
                        int bytesSent = 0;
                        StatusCode commandConfirmStatusCode = StatusCode.OK;
                        StatusCode dataConfirmStatusCode = StatusCode.OK;
                        StatusCode commandEndStatusCode = StatusCode.OK;
                        CommandStart start = new CommandStart(CommandId.Put, objectId);
                        start.Serialize(this._outputStream, this._abortEvent, this.Timeout);
                        Deserializer deserializer = new Deserializer(this._inputStream, this._abortEvent);
                        
                        IMessage message = this.HandleNextMessage(deserializer, this.Timeout);
                        if (!(message is CommandConfirm))
                        {
                            Logger.Warn("Invalid put response message.");
                            throw new ProtocolException("Invalid put response message.");
                        }
                        commandConfirmStatusCode = ((CommandConfirm)message).StatusCode;
                        if (commandConfirmStatusCode != StatusCode.OK)
                        {
                            Logger.Warn("Request failed. APE server sent status code: " + commandConfirmStatusCode);
                            throw new StatusCodeException(commandConfirmStatusCode);
                        }

                        while (bytesSent < streamLength)
                        {
                            int packageSize = 0;
                            // For example, 2500 bytes are sent as 1024, 1024 and 452.
                            if ((streamLength - bytesSent) > 1024)
                            {
                                packageSize = 1024;
                            }
                            else
                            {
                                packageSize = streamLength - bytesSent;
                            }
                            byte[] payLoad = new byte[packageSize];
                            int numRead = reader.Read(payLoad, 0, packageSize);
                            // A short read ends in ArgumentException, which the final catch wraps
                            // as UnexpectedException.
                            if (numRead != packageSize)
                            {
                                Logger.Warn("DataPackage write error.");
                                throw new ArgumentException("DataPackage write error.");
                            }
                            DataPackage package = new DataPackage(payLoad);
                            bytesSent += packageSize;
                            package.Serialize(this._outputStream, this._abortEvent, this.Timeout);
                            ProgressEventHandler progressHandler = this.progressEvent;
                            if (progressHandler != null)
                            {
                                // Progress counts bytes as soon as they are written, before the
                                // pen has confirmed them.
                                progressHandler(bytesSent, streamLength);
                            }

                            message = this.HandleNextMessage(deserializer, this.Timeout);
                            if (!(message is DataConfirm))
                            {
                                Logger.Warn("Invalid DataPackage response message.");
                                throw new ProtocolException("Invalid DataPackage response message.");
                            }
                            dataConfirmStatusCode = ((DataConfirm)message).StatusCode;
                            // A non-OK confirm stops sending, but the exchange is still closed
                            // with DataEnd below. The saved status is thrown only after CommandEnd
                            // has been read.
                            if (dataConfirmStatusCode != StatusCode.OK)
                            {
                                // this will break the loop
                                Logger.Warn("Confirm: " + dataConfirmStatusCode, StatusCodeException.GetStatusCodeMessageString(dataConfirmStatusCode));
                                break;
                            }
                        }

                        // For the object fw.bin, any failure in this closing step, including a
                        // wrong reply or a timeout, is swallowed and treated as OK. For every
                        // other object the exception reaches the outer handlers.
                        try
                        {
                            DataEnd end = new DataEnd(StatusCode.OK);
                            end.Serialize(this._outputStream, this._abortEvent, this.Timeout);

                            message = this.HandleNextMessage(deserializer, this.Timeout);
                            if (message is CommandEnd)
                            {
                                commandEndStatusCode = ((CommandEnd)message).StatusCode;
                                if (commandEndStatusCode != StatusCode.OK)
                                {
                                    Logger.Warn("Error received from APE server Command End message of Put command: " + commandEndStatusCode, StatusCodeException.GetStatusCodeMessageString(commandEndStatusCode));
                                }
                            }   
                            else
                            {
                                Logger.Warn("Invalid APE message from server in Put command. Expected Command End but got something else.");
                                throw new Evmetix.Live.Common.Ape.Exceptions.ProtocolException("Invalid APE message from server in Put command. Expected Command End but got something else.");
                            }
                        }
                        catch (Exception)
                        {
                            // Swallow exception when sending the firmware file.
                            if (objectId == "fw.bin")
                            {
                                commandEndStatusCode = StatusCode.OK; //OK when we are sending fw.bin
                            }
                            else
                            {
                                throw;
                            }
                        }

                        ProtocolLogger.LogCommandEnd("put");
                        // dataConfirmStatusCode is checked first, so a rejected package is
                        // reported ahead of a failing CommandEnd.
                        if (dataConfirmStatusCode != StatusCode.OK)
                        {
                            throw new StatusCodeException(dataConfirmStatusCode);
                        }
                        if (commandEndStatusCode != StatusCode.OK)
                        {
                            throw new StatusCodeException(commandEndStatusCode);
                        }
                        Logger.Info("APE object sent successfully.");
                    }
                    catch (ApeException exception)
                    {
                        Logger.Warn("ApeException forwarding", exception);
                        throw;
                    }
                    catch (AbortedException exception2)
                    {
						Logger.Warn("Operation Aborted.", exception2);
                        throw new Evmetix.Live.Common.Ape.Exceptions.OperationAbortedInternallyException("Operation Aborted exception.");
                    }
                    catch (TimeOutException exception3)
                    {
                        Logger.Error("Put request timed out.", exception3);
                        this.serialPortStreamBroken = true;
                        this.StopListeningForNotificationThread();
                        throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Put request timed out.");
                    }
                    catch (Exception exception4)
                    {
                        Logger.Warn("PutRequest unexpected exception", exception4);
                        throw new UnexpectedException("Unexpected exception in PutRequest.");
                    }
                }
                else
                {
                    this._controlledAbort = false;
                    Logger.Warn("Operation Aborted.");
                    throw new Evmetix.Live.Common.Ape.Exceptions.OperationAbortedInternallyException("Operation Aborted exception.");
                }
            }
        }

        /// <summary>
        /// Unlike Put, this method checks for a pending abort before taking the lock. Success is a
        /// CommandConfirm with OK, and no CommandEnd is read.
        /// </summary>
        public void DeleteRequest(string objectId)
        {
            if (!this._controlledAbort)
            {
                lock (this._apeInputStreamLock)
                {
                    if (this.serialPortStreamBroken)
                    {
                        throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Pen is already in error state");
                    }

                    try
                    {
                        ProtocolLogger.NameThread("APE Client");
                        ProtocolLogger.LogCommandStart("delete " + objectId);
                        CommandStart start = new CommandStart(CommandId.Delete, objectId);
                        start.Serialize(this._outputStream, this._abortEvent, this.Timeout);
                        
                        Deserializer deserializer = new Deserializer(this._inputStream, this._abortEvent);
                        IMessage message = this.HandleNextMessage(deserializer, this.Timeout);
                        if (message is CommandConfirm)
                        {
                            StatusCode statusCode = ((CommandConfirm)message).StatusCode;
                            if (statusCode != StatusCode.OK)
                            {
                                Logger.Info("Command complete: " + statusCode, StatusCodeException.GetStatusCodeMessageString(statusCode));
                                ProtocolLogger.LogCommandEnd("delete");
                                throw new StatusCodeException(statusCode);
                            }
                        }
                        else
                        {
                            throw new ProtocolException("Invalid delete response message.");
                        }
                    }
                    catch (AbortedException exception)
                    {
                        Logger.Warn("Operation Aborted exception", exception);
                        throw new Evmetix.Live.Common.Ape.Exceptions.OperationAbortedInternallyException("Operation Aborted exception.");
                    }
                    catch (TimeOutException exception2)
                    {
                        Logger.Error("Delete request timed out.", exception2);
                        this.serialPortStreamBroken = true;
                        this.StopListeningForNotificationThread();
                        throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Delete request timed out.");
                    }
                    catch (ApeException exception3)
                    {
                        Logger.Warn("ApeException forwarding", exception3);
                        throw;
                    }
                    catch (Exception exception4)
                    {
                        Logger.Warn("DeleteRequest unexpected exception", exception4);
                        throw new UnexpectedException("Unexpected exception in DeleteRequest.");
                    }
                }
            }
            else
            {
                this._controlledAbort = false;
                Logger.Warn("Operation Aborted.");
                throw new Evmetix.Live.Common.Ape.Exceptions.OperationAbortedInternallyException("Operation Aborted exception.");
            }
        }

        /// <summary>
        /// Only sets a flag and sends nothing itself. A running GetRequest acts on it at its next
        /// package; otherwise the next Put or Delete fails on entry and clears it.
        /// </summary>
        public void ControlledAbort()
        {
            this._controlledAbort = true;
        }

        /// <summary>
        /// Reads messages until one is not a Notification and delivers each notification on the
        /// way, so callers only ever see command replies.
        /// </summary>
        private IMessage HandleNextMessage(Deserializer deserializer, int timeout)
        {
            IMessage message;
            while ((message = deserializer.NextMessage(this.Timeout)) is Notification)
            {
                Logger.Info("We received notification from server");
                PenNotified(((Notification)message).Size, ((Notification)message).Payload);
            }
            return message;
        }

        public void StartWaitingForNotifications()
        {
            this.StartListeningForNotificationThread();
        }

        /// <summary>
        /// The token is also passed to StartNew, so a cancel that comes before the task is
        /// scheduled keeps the task from running at all.
        /// </summary>
        private void StartListeningForNotificationThread()
        {
            this.cancellationTokenSource = new CancellationTokenSource();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                this.MonitorNotifications(this.cancellationTokenSource.Token);
            }, cancellationTokenSource.Token);
        }

        private void MonitorNotifications(System.Threading.CancellationToken cancellationToken)
        {
            Logger.Info("MonitorNotifications::Started waiting for notifications");
            int timeout = DefaultClientTimeout;
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (!this.serialPortStreamBroken)
                    {
                        try
                        {
                            // A NetworkStream is polled for notifications every 200 ms. Any other
                            // stream is probed with a handshake every 2000 ms, so a dead link
                            // shows up as a timeout.
                            System.Net.Sockets.NetworkStream netStream = this._inputStream as System.Net.Sockets.NetworkStream;
                            if (netStream != null)
                            {
                                // override timeout if network stream 
                                timeout = 200;
                                this.ReadNotificationAttempt();
                            }
                            else
                            {
                                this.SimplifiedHandshakeRequest();
                            }
                        }
                        catch (TimeOutException exception3)
                        {
                            // A timed-out poll or probe is treated as a broken link: the flag
                            // makes later requests fail, the event is raised from this task's
                            // thread, and the loop exits.
                            Logger.Error("Peek TimeOutException exception." + exception3.Message + ". Will stop notification thread.");
                            this.serialPortStreamBroken = true;
                            SerialPortBrokenEventHandler brokenHandler = this.serialPortBrokenEvent;
                            if (brokenHandler != null)
                            {
                                brokenHandler();
                            }
                            break;

                        }
                        catch (Exception exception2)
                        {
                            // Other failures are logged, and the loop carries on after the usual
                            // sleep.
                            Logger.Error("Exception." + exception2.Message + exception2.StackTrace + exception2.ToString() + "Will continue notification thread.");
                        }
                    }
                    // Cancellation is only checked between iterations, so stopping can lag by one
                    // sleep plus any exchange already in progress.
                    Thread.Sleep(timeout);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Was not able to create stream reader" + exception.Message);
            }
            Logger.Info("MonitorNotifications Shut Down");
        }

        /// <summary>
        /// Reads at most one message, and only when DataAvailable reports waiting bytes.
        /// </summary>
        private void ReadNotificationAttempt()
        {
            
            lock (_apeInputStreamLock)
            {
                if (this.serialPortStreamBroken)
                {
                    throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Pen is already in error state");
                }

                try
                {
                    AbortableBinaryReader reader = new AbortableBinaryReader(this._inputStream, this._abortEvent, this.Timeout);

                    if (reader.DataAvailable)
                    {
                        byte messageId = reader.ReadByte();
                        // Only id 9 is parsed further, as a 16-bit size followed by the payload;
                        // for any other id the byte is consumed and nothing more is read.
                        if (messageId == 9)
                        {
                            // The size arrives in network byte order; for example, bytes 00 20
                            // give 32 on a little-endian host.
                            short size = IPAddress.NetworkToHostOrder(reader.ReadInt16());
                            byte[] payLoad = reader.ReadBytes(size);
                            Logger.Info("Received notification");
                            PenNotified(size, payLoad);
                        }
                    }
                }
                catch( Exception ) { 
                    throw;
                }
            }
        }

        /// <summary>
        /// A keep-alive probe that runs a full handshake and discards the reply. Notifications that
        /// arrive before the reply are still delivered, and a TimeOutException escapes to
        /// MonitorNotifications.
        /// </summary>
        private void SimplifiedHandshakeRequest()
        {
            lock (this._apeInputStreamLock)
            {
                if (this.serialPortStreamBroken)
                {
                    throw new Evmetix.Live.Common.Ape.Exceptions.TimeoutException("Pen is already in error state");
                }

                try
                {
                    Logger.Info("APE Client SimplifiedHandshakeRequest");

                    HandshakeStart start = new HandshakeStart();
                    start.Serialize(this._outputStream, this._abortEvent, this.Timeout);

                    Deserializer deserializer = new Deserializer(this._inputStream, this._abortEvent);
                    HandleNextMessage(deserializer, this.Timeout); // ignore response
                }
                catch (Exception) {
                    throw;
                }
            }
        }
  
        /// <summary>
        /// Does nothing if the monitor was never started. A running task notices the cancel only at
        /// its next loop check.
        /// </summary>
        private void StopListeningForNotificationThread()
        {
            Logger.Info("Stop Listening for notification thread");
            if( cancellationTokenSource != null )
            {
                cancellationTokenSource.Cancel();
            }
        }
    }
}
