/*
 * Implements the server side of the APE exchange over a pair of streams. NextRequest reads one
 * message from the input stream and turns it into a HandshakeRequest, GetRequest, PutRequest or
 * DeleteRequest, and the caller then answers with the matching Send method. Every reply starts by
 * serializing a message to the output stream, passing the shared abort handle and the Timeout
 * property. Get replies then push the object in DataPackage chunks and wait for a DataConfirm
 * after each one. Put replies read DataPackage messages until a DataEnd arrives, hand each payload
 * to PutDataPackageEvent, and collect the accepted payloads in a MemoryStream. Failures are
 * logged, then either rethrown unchanged (for ApeException) or rethrown as the package's own
 * abort, timeout or unexpected exception types.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.Common.Ape.Message;

namespace Evmetix.Live.Common.Ape
{
    /// <summary>
    /// API towards the APE Protocol server side of communication.
    /// Use as: NextRequest -> commit-> [SendGetResponse | SendPutResponse ]
    /// or
    ///         NextRequest -> commit-> SendDeleteResponse | [SendGetResponse | SendPutResponse ]
    /// </summary>
    internal class ServerCommands
    {
        /// <summary>
        /// Protocol version reported to the client by SendHandshakeResponse as major.minor, here
        /// 1.0.
        /// </summary>
        private const byte _majorVersion = 0x01;
        private const byte _minorVersion = 0x00;

        /// <summary>
        /// Abort handle passed to every Serialize call, to the put deserializers and to the speed
        /// emulation; it stays null when the two-argument constructor is used.
        /// </summary>
        private readonly WaitHandle _abortEvent;
        private readonly Stream _inputStream;
        /// <summary>
        /// Shared deserializer over _inputStream, used by NextRequest and for the DataConfirm
        /// replies during a get transfer; the put methods read through a fresh Deserializer
        /// instead.
        /// </summary>
        private readonly Deserializer _messageDeserializer;
        private readonly Stream _outputStream;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inputStream">inputstream for the port</param>
        /// <param name="outputStream">outputstream for the port</param>
        public ServerCommands(Stream inputStream, Stream outputStream)
        {
            _inputStream = inputStream;
            _outputStream = outputStream;
            // No abort handle is stored by this constructor, so _abortEvent stays null and the
            // shared deserializer is also built with null.
            _messageDeserializer = new Deserializer (_inputStream, null);
            Timeout = DefaultServerTimeout;
            // Passes a label to ProtocolLogger for the thread that constructs this object.
            ProtocolLogger.NameThread("APE Server");
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inputStream">inputstream for the port</param>
        /// <param name="outputStream">outputstream for the port</param>
        /// <param name="abortEvent">WaitHandle for waiting</param>
        public ServerCommands(Stream inputStream, Stream outputStream, WaitHandle abortEvent)
        {
            _inputStream = inputStream;
            _outputStream = outputStream;
            // The same handle goes to the shared deserializer as to every later Serialize call.
            _messageDeserializer = new Deserializer (_inputStream, abortEvent);
            _abortEvent = abortEvent;
            // Reads and writes start with a limit of 2000 ms until the caller changes Timeout.
            Timeout = DefaultServerTimeout;
            ProtocolLogger.NameThread("APE Server");
        }
        /// <summary>
        /// Default ServerTimeout timeout in ms.
        /// </summary>
        public const int DefaultServerTimeout = 2000;

        /// <summary>
        /// Get the timeout used when reading messages from the Client.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Operation to handle async API when waiting for the next request.
        /// </summary>
        /// <returns>The kind of request that was sent</returns>
        public Object NextRequest()
        {
            // Waits for one incoming message through the parameterless NextMessage, unlike the
            // later reads that pass Timeout explicitly.
            try
            {
                Logger.Info("APE Server gets next/new request");
                Object request = null;
                IMessage message = _messageDeserializer.NextMessage();

                // A HandshakeStart yields an empty HandshakeRequest, which the caller is expected
                // to answer with SendHandshakeResponse.
                if (message is HandshakeStart) // specific message
                {
                    request = new HandshakeRequest();
                }
                else if (message is CommandStart) // generic message
                {
                    var commandMessage = (CommandStart)message;

                    // Each request type is built from the whole CommandStart message, so only the
                    // CommandId is inspected here.
                    switch (commandMessage.CommandId)            // specific message
                    {
                        case CommandId.Get:   // the downloaded case
                            request = new GetRequest(commandMessage);
                            break;
                        case CommandId.Put: // the uploaded case
                            request = new PutRequest(commandMessage);
                            break;
                        case CommandId.Delete:
                            request = new DeleteRequest(commandMessage);
                            break;
                        // An unrecognised command id ends in an exception rather than a reply;
                        // SendUnknownCommandResponse is the separate way to answer such a client.
                        default:
                            Logger.Warn("Unknown command: " + (byte) 0x2);
                            throw new Exceptions.InvalidOperationException("Unknown command.");
                    }
                }
                else
                {
                    Logger.Warn("Unknown message:" + (byte) 0x0);
                    throw new ProtocolException("Unknown message.");
                }

                return request;
            }
            catch (AbortedException aex)
            {
                Logger.Info("Ape server was aborted.", aex);
                throw new OperationAbortedInternallyException("Operation Aborted exception.");
            }
            catch (ApeException ex)
            {
                Logger.Warn("ApeException forwarding", ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected exception in NextRequest.", ex);
                throw new UnexpectedException("Unexpected exception in NextRequest.");
            }
        }

        /// <summary>
        /// Operation to send handshake response as a response to a HandShakeStart message
        /// </summary>
        public void SendHandshakeResponse()
        {
            // Writes one HandshakeEnd carrying the fixed version; nothing is read back.
            try
            {
                Logger.Info("APE server sending handshake response about version. Version: " + _majorVersion + "." + _minorVersion);
                var messageEnd = new HandshakeEnd ( _majorVersion, _minorVersion );
                messageEnd.Serialize(_outputStream, _abortEvent, Timeout);
            }
            catch (ApeException ex)
            {
                Logger.Warn("ApeException forwarding.", ex);
                throw;
            }
            catch (AbortedException aex)
            {
                Logger.Warn("Operation aborted.", aex);
                throw new OperationAbortedInternallyException("Operation Aborted exception.");
            }
            catch (TimeOutException tex)
            {
                // A TimeOutException from the serializer is mapped to the package's
                // Exceptions.TimeoutException.
                Logger.Error("Handshake response timed out.", tex);
                throw new Exceptions.TimeoutException("Handshake response timed out.");
            }
            catch (Exception ex)
            {
                Logger.Warn("SendHandshakeResponse unexpected.", ex);
                throw new UnexpectedException("Unexpected exception in SendHandshakeResponse.");
            }
        }


        /// <summary>
        /// Operation to send the get-response as a response to a get message.
        /// (CommandStart with CommandId.get)
        /// </summary>
        /// <param name="status">StatusCode toward client</param>
        /// <param name="objectData">Filedata to upload</param>
        /// <param name="sizeHintValue">SizeHint value to upload.</param>
        public void SendGetResponse(StatusCode status, int sizeHintValue, Stream objectData)
        {
            // The reply sequence is CommandConfirm with the given status, then, only if the status
            // is OK, a SizeHint, the DataPackage chunks (each acknowledged by a DataConfirm), and
            // finally CommandEnd OK. For a non-OK status only the confirm is sent, and objectData
            // is never accessed.
            try
            {
                Logger.Info("APE Server sends get response");
                var messageConfirm = new CommandConfirm ( status );
                messageConfirm.Serialize(_outputStream, _abortEvent, Timeout);

                if (status == StatusCode.OK) // the rest of the stuff.
                {
                    var length = (int) objectData.Length;
                    var sum = 0;
                        
                    // Objects longer than int.MaxValue bytes are refused with UnexpectedException
                    // after CommandConfirm OK has already been sent.
                    if (objectData.Length > int.MaxValue)
                    {
                        Logger.Error("Ape object data is too large.");
                        throw new UnexpectedException("Object data too large.");             
                    }
                    // The SizeHint carries the caller's value, not objectData.Length, so the two
                    // can differ.
                    var sizeHint = new SizeHint ( sizeHintValue );
                    sizeHint.Serialize(_outputStream, _abortEvent, Timeout);

                    var reader = new BinaryReader(objectData);
                    // Rewinds the stream so the whole object is sent even if the caller left its
                    // position at the end after filling it.
                    objectData.Position = 0;

                    // The stopwatch measures each chunk's round trip. The emulation uses the
                    // previous duration to decide how long to sleep before the next chunk; the
                    // first pass starts from zero.
                    var emulation = new TransferSpeedEmulation(_abortEvent);
                    var sw = new Stopwatch();
                    long prevDataPackageExecutionTime = 0;

                    // Chunks are at most 1024 bytes: a 2500-byte object goes out as 1024, 1024 and
                    // 452 bytes, with a DataConfirm awaited after each.
                    while (sum < length)
                    {
                        sw.Restart();
                        emulation.LightSleep(emulation.TimeLeftToNextDataPackage(prevDataPackageExecutionTime));

                        int numberOfBytesToWrite;
                        if (length - sum > 1024)
                        {
                            numberOfBytesToWrite = 1024;
                        }
                        else
                        {
                            numberOfBytesToWrite = (int) (length - sum);
                        }

                        var payload = new byte[numberOfBytesToWrite];
                        // A short read is treated as a protocol error rather than retried.
                        var bytes_read = reader.Read(payload, 0, numberOfBytesToWrite);
                        if (bytes_read != numberOfBytesToWrite)
                        {
                            Logger.Warn("DataPackage write error.");
                            Logger.Debug("DataPackage bytesRead: " + bytes_read + " numberOfBytesToWrite: " + numberOfBytesToWrite);
                            throw new ProtocolException("DataPackage write error.");
                        }

                        var messageDataPackage = new DataPackage ( payload );

                        sum += numberOfBytesToWrite;
                        messageDataPackage.Serialize(_outputStream, _abortEvent, Timeout);

                        // Each chunk must be acknowledged before the next one is read and sent,
                        // and this wait is bounded by Timeout.
                        var resp_message = _messageDeserializer.NextMessage(Timeout);
                        if (resp_message is DataConfirm)
                        {
                            var messageDataConfirm = (DataConfirm) resp_message;
                            var li_statusCodeDataConfirm = messageDataConfirm.StatusCode;
                            // UserAbort stops further chunks but does not raise an error; control
                            // falls through to the CommandEnd OK below.
                            if (li_statusCodeDataConfirm == StatusCode.UserAbort)
                            {
                                Logger.Warn("Confirm: " + li_statusCodeDataConfirm, StatusCodeException.GetStatusCodeMessageString(li_statusCodeDataConfirm));
                                break;
                            }
                            // Any other non-OK confirmation aborts the transfer with a
                            // StatusCodeException carrying that code.
                            if (li_statusCodeDataConfirm != StatusCode.OK)
                            {
                                Logger.Warn("Confirm: " + li_statusCodeDataConfirm, StatusCodeException.GetStatusCodeMessageString(li_statusCodeDataConfirm));
                                throw new StatusCodeException(li_statusCodeDataConfirm);
                            }
                        }
                        else
                        {
                            Logger.Warn("Invalid DataPackage response message.");
                            throw new ProtocolException("Invalid DataPackage response message.");
                        }
                        // The elapsed time covers this chunk's sleep, read, send and confirmation,
                        // and it sets the wait before the next chunk.
                        prevDataPackageExecutionTime = sw.ElapsedMilliseconds;
                    }
                    // CommandEnd OK follows the last chunk, or a UserAbort, and also an empty
                    // object for which the loop never runs.
                    var messageEnd = new CommandEnd ( StatusCode.OK );
                    messageEnd.Serialize(_outputStream, _abortEvent, Timeout);
                }
            }      
            catch (ApeException ex)
            {
                Logger.Warn("ApeException forwarding.", ex);
                throw;
            }
            catch (AbortedException ex)
            {
                Logger.Warn("Operation Aborted exception", ex);
                throw new OperationAbortedInternallyException("Operation Aborted exception.");
            }
            catch (TimeOutException tex)
            {
                Logger.Error("Get response timed out.", tex);
                throw new Exceptions.TimeoutException("Get response timed out.");
            }
            catch (Exception ex)
            {
                // Unexpected failures first try to tell the client with CommandEnd GenericError;
                // if this Serialize call throws, that exception leaves the method instead of the
                // UnexpectedException.
                var messageEnd = new CommandEnd ( StatusCode.GenericError );
                messageEnd.Serialize(_outputStream, _abortEvent, Timeout);
                Logger.Warn("Unexpected exception in SendGetResponse.", ex);
                throw new UnexpectedException("Unexpected exception in SendGetResponse.");
            }
        }

        /// <summary>
        /// Operation to send put-response as a response to a Put message.
        /// (CommandStart with CommandId.Put)
        /// </summary>
        /// <param name="status">Status code to send with confirm message.</param>
        public MemoryStream SendPutResponse(StatusCode status)
        {
            // The reply sequence is CommandConfirm with the status, then, only if the status is
            // OK, DataPackage messages each answered with a DataConfirm until a DataEnd arrives,
            // and finally CommandEnd. The returned MemoryStream is empty for a non-OK status.
            try
            {
                Logger.Info("APE Server sends put response");
                var messageConfirm = new CommandConfirm ( status );
                messageConfirm.Serialize(_outputStream, _abortEvent, Timeout);

                var stream = new MemoryStream();
                if (status == StatusCode.OK)
                {
                    // A new Deserializer over the same input stream is used here, always with the
                    // stored abort handle.
                    var deserializer = new Deserializer (_inputStream, _abortEvent);
                    var li_is = deserializer.NextMessage(Timeout);
                    var emulation = new TransferSpeedEmulation(_abortEvent);
                    var sw = new Stopwatch();
                    long prevDataPackageExecutionTime = 0;

                    // Any message other than DataPackage ends the loop, and that message must then
                    // be a DataEnd or the transfer fails.
                    while (li_is is DataPackage)
                    {
                        sw.Restart();
                        emulation.LightSleep(emulation.TimeLeftToNextDataPackage(prevDataPackageExecutionTime));
                        var li_messageBody = (DataPackage) li_is;
                        // Packages with a size of zero or less are refused with ProtocolException.
                        if (li_messageBody.Size <= 0)
                        {
                            Logger.Warn("Invalid DataPackage response message.");
                            throw new ProtocolException("Invalid DataPackage response message.");
                        }

                        // With no PutDataPackageEvent subscriber, every package is confirmed OK.
                        // The delegate is copied to a local before the null check so that a
                        // subscriber removed between the check and the call cannot cause a
                        // NullReferenceException.
                        var li_statusCodeDataConfirm = StatusCode.OK;
                        var psos_confirm = PutDataPackageEvent;
                        if (psos_confirm != null)
                        {
                            li_statusCodeDataConfirm = psos_confirm(li_messageBody.PayLoad);
                        }

                        // The DataConfirm is sent before the payload is stored. Only OK-confirmed
                        // packages are appended, so rejected ones leave the result unchanged while
                        // the loop goes on reading.
                        var messageDataConfirm2 = new DataConfirm ( li_statusCodeDataConfirm );
                        messageDataConfirm2.Serialize(_outputStream, _abortEvent, Timeout);
                        if (li_statusCodeDataConfirm == StatusCode.OK)
                        {
                            stream.Write(li_messageBody.PayLoad,0,(Int32)li_messageBody.Size);
                        }

                        li_is = deserializer.NextMessage(Timeout);
                        
                        // The elapsed time for this package sets the emulated wait before handling
                        // the next one.
                        prevDataPackageExecutionTime = sw.ElapsedMilliseconds;
                    }

                    DataEnd theDataEnd;
                    if (li_is is DataEnd)
                    {
                        theDataEnd = (DataEnd) li_is;
                    }
                    else
                    {
                        Logger.Warn("Invalid DataEnd response message.");
                        throw new ProtocolException("Invalid DataEnd response message.");
                    }

                    // The CommandEnd status comes from PutDataEndEvent, given the client's DataEnd
                    // status, or is OK when there is no subscriber.
                    var li_statusCodeCommandEnd = StatusCode.OK;
                    var psos_end = PutDataEndEvent;
                    if (psos_end != null)
                    {
                        li_statusCodeCommandEnd = psos_end(theDataEnd.StatusCode);
                    }
                    
                    var messageEnd2 = new CommandEnd ( li_statusCodeCommandEnd );
                    messageEnd2.Serialize(_outputStream, _abortEvent, Timeout);
                    // The CommandEnd is written first so the client gets its reply; only then is a
                    // non-OK DataEnd status raised as StatusCodeException, and the collected
                    // stream is not returned.
                    if (theDataEnd.StatusCode != StatusCode.OK)
                    {
                        Logger.Warn("DataEnd: " + theDataEnd.StatusCode, StatusCodeException.GetStatusCodeMessageString(theDataEnd.StatusCode));
                        throw new StatusCodeException(theDataEnd.StatusCode);
                    }
                }
                // After the writes the stream's position is at its end, so a caller reading it
                // must rewind first.
                return stream;
            }
            catch (ApeException ex)
            {
                Logger.Warn("ApeException forwarding.", ex);
                throw;
            }
            catch (AbortedException ex)
            {
                Logger.Warn("Operation Aborted exception", ex);
                throw new OperationAbortedInternallyException("Operation Aborted exception.");
            }
            catch (TimeOutException tex)
            {
                Logger.Error("Put response timed out.", tex);
                throw new Exceptions.TimeoutException("Put response timed out.");
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected exception in SendPutResponse.", ex);
                throw new UnexpectedException("Unexpected exception in SendPutResponse.");
            }
        }

        /// <summary>
        /// Runs the same exchange as SendPutResponse up to the DataEnd but writes no CommandEnd, so
        /// the caller must finish with CompletePutResponseNoEndMessage once it has chosen the final
        /// status. A non-OK DataEnd status is not raised here, and the return value of
        /// PutDataEndEvent is ignored.
        /// </summary>
        public MemoryStream SendPutResponseNoEndMessage(StatusCode status)
        {
            try
            {
                Logger.Info("APE Server sends put response");
                var messageConfirm = new CommandConfirm ( status );
                messageConfirm.Serialize(_outputStream, _abortEvent, Timeout);

                var stream = new MemoryStream();
                if (status == StatusCode.OK)
                {
                    var deserializer = new Deserializer (_inputStream, _abortEvent);
                    var li_is = deserializer.NextMessage(Timeout);
                    var emulation = new TransferSpeedEmulation(_abortEvent);
                    var sw = new Stopwatch();
                    long prevDataPackageExecutionTime = 0;

                    while (li_is is DataPackage)
                    {
                        sw.Restart();
                        emulation.LightSleep(emulation.TimeLeftToNextDataPackage(prevDataPackageExecutionTime));
                        var li_messageBody = (DataPackage)li_is;
                        if (li_messageBody.Size <= 0)
                        {
                            Logger.Warn("Invalid DataPackage response message.");
                            throw new ProtocolException("Invalid DataPackage response message.");
                        }

                        var li_statusCodeDataConfirm = StatusCode.OK;
                        var psos_confirm = PutDataPackageEvent;
                        if (psos_confirm != null)
                        {
                            li_statusCodeDataConfirm = psos_confirm(li_messageBody.PayLoad);
                        }

                        var messageDataConfirm2 = new DataConfirm(li_statusCodeDataConfirm);
                        messageDataConfirm2.Serialize(_outputStream, _abortEvent, Timeout);
                        if (li_statusCodeDataConfirm == StatusCode.OK)
                        {
                            stream.Write(li_messageBody.PayLoad, 0, (int)li_messageBody.Size);
                        }

                        li_is = deserializer.NextMessage(Timeout);
                        prevDataPackageExecutionTime = sw.ElapsedMilliseconds;
                    }

                    DataEnd theDataEnd;
                    if (li_is is DataEnd)
                    {
                        theDataEnd = (DataEnd)li_is;
                    }
                    else
                    {
                        Logger.Warn("Invalid DataEnd response message.");
                        throw new ProtocolException("Invalid DataEnd response message.");
                    }

                    var psos_end = PutDataEndEvent;
                    if (psos_end != null)
                    {
                        psos_end(theDataEnd.StatusCode);
                    }
                }
                return stream;
            }
            catch (ApeException ex)
            {
                Logger.Warn("ApeException forwarding.", ex);
                throw;
            }
            catch (AbortedException ex)
            {
                Logger.Warn("Operation Aborted exception", ex);
                throw new OperationAbortedInternallyException("Operation Aborted exception.");
            }
            catch (TimeOutException tex)
            {
                Logger.Error("Put response timed out.", tex);
                throw new Exceptions.TimeoutException("Put response timed out.");
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected exception in SendPutResponse.", ex);
                throw new UnexpectedException("Unexpected exception in SendPutResponse.");
            }
        }

        /// <summary>
        /// Writes the CommandEnd that SendPutResponseNoEndMessage withheld, carrying the status the
        /// caller chose.
        /// </summary>
        public void CompletePutResponseNoEndMessage(StatusCode status)
        {
            try
            {
                var messageEnd2 = new CommandEnd(status);
                messageEnd2.Serialize(_outputStream, _abortEvent, Timeout);
            }
            catch (ApeException ex)
            {
                Logger.Warn("ApeException forwarding.", ex);
                throw;
            }
            catch (AbortedException ex)
            {
                Logger.Warn("Operation Aborted exception", ex);
                throw new OperationAbortedInternallyException("Operation Aborted exception.");
            }
            catch (TimeOutException tex)
            {
                Logger.Error("Put response timed out.", tex);
                throw new Exceptions.TimeoutException("Put response timed out.");
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected exception in SendPutResponse.", ex);
                throw new UnexpectedException("Unexpected exception in SendPutResponse.");
            }
        }

        /// <summary>
        /// Operation to send unknown command response as a response to an unknown command. 
        /// </summary>
        public void SendUnknownCommandResponse()
        {
            // Answers with a CommandConfirm of UnknownCommand and nothing else.
            try
            {
                Logger.Info("APE Server sends unknown command response");
                var messageConfirm = new CommandConfirm ( StatusCode.UnknownCommand );
                messageConfirm.Serialize(_outputStream, _abortEvent, Timeout);
            }
            catch (ApeException ex)
            {
                Logger.Warn("ApeException forwarding.", ex);
                throw;
            }
            catch (AbortedException ex)
            {
                Logger.Warn("Operation Aborted exception", ex);
                throw new OperationAbortedInternallyException("Operation Aborted exception.");
            }
            catch (TimeOutException tex)
            {
                Logger.Error("Unknown command response timed out.", tex);
                throw new Exceptions.TimeoutException("Delete timed out.");
            }
            catch (Exception ex)
            {
                Logger.Error("Unknown command response unexpected exception", ex);
                throw new UnexpectedException("Unexpected exception in unknown command response.");
            }
        }

        /// <summary>
        /// Operation to send delete response as a response to a delete message. 
        /// (CommandStart with CommandId.Delete)
        /// </summary>
        /// <param name="status">Status code to send with confirm message.</param>
        public void SendDeleteResponse(StatusCode status)
        {
            // A delete reply is only a CommandConfirm with the given status; nothing further is
            // read or written.
            try
            {
                Logger.Info("APE Server sends delete response");
                var messageConfirm = new CommandConfirm ( status );
                messageConfirm.Serialize(_outputStream, _abortEvent, Timeout);
            }
            catch (ApeException ex)
            {
                Logger.Warn("ApeException forwarding.", ex);
                throw;
            }
            catch (AbortedException ex)
            {
                Logger.Warn("Operation Aborted exception", ex);
                throw new OperationAbortedInternallyException("Operation Aborted exception.");
            }
            catch (TimeOutException tex)
            {
                Logger.Error("Delete response timed out.", tex);
                throw new Exceptions.TimeoutException("Delete timed out.");
            }
            catch (Exception ex)
            {
                Logger.Error("SendDeleteResponse unexpected exception", ex);
                throw new UnexpectedException("Unexpected exception in SendDeleteResponse.");
            }
        }

        #region events
        /// <summary>
        /// Register method to event called when a put data package request is received. The method should return a confirmation of wether the package was ok or not.
        /// Please note that the get data package events are synchronised - the next package will not be sent until the confirmation event has finished.
        /// </summary>
        public event PutDataPackageEventHandler PutDataPackageEvent;

        /// <summary>
        /// Register method to event called when a put data end request is received. The method should return the confirmation status to send to the client.
        /// </summary>
        public event PutDataEndEventHandler PutDataEndEvent;

        /// <summary>
        /// Prototype for event handling when a put data package request is received. The method should return a confirmation of wether the package was ok or not.
        /// </summary>
        public delegate StatusCode PutDataPackageEventHandler(byte[] payload);

        /// <summary>
        /// Prototype for event handling when a put data end request is received. The method can return the confirmation status to send to the client.
        /// </summary>
        public delegate StatusCode PutDataEndEventHandler(StatusCode status);
        #endregion

    }
}
