/*
 * Get, put and delete objects by id on the Pen file system through the owning Pen's client
 * commands. Each call takes the Pen's single-command lock, checks the Pen state, handles a zombie
 * Pen, logs, then sends one request. A StatusCodeException is turned into a LowerLevelException
 * carrying its numeric code. Any other exception goes to the Pen's MapException and is then
 * rethrown. Get and Put attach the Pen's progress handler only for the length of the request, and
 * Delete sends no progress.
 */
using Evmetix.Live.Common.Ape.Exceptions;
using Evmetix.Live.PenDriver.Exceptions;
using System.IO;


namespace Evmetix.Live.PenDriver {
    /// <summary>
    ///   This class contains simple commands for acting on the Pen file system.
    /// </summary>
    public class LowerLevel {

        /// <summary>
        /// Owning Pen; it supplies the lock, state checks, client commands and error mapping that
        /// every call here uses.
        /// </summary>
        private Pen _penInstance;

        internal LowerLevel(Pen penInstance) {
            this._penInstance = penInstance;
        }

        /// <summary>
        ///   Gets the object from the Pen file system.
        /// </summary>
        /// <exception cref="LowerLevelException"></exception>
        /// <param name = "objectId">The object ID.</param>
        /// <returns>The requested object.</returns>
        public Stream Get(string objectId) {
            // The checks and the request all run inside the lock, so no other command on the same
            // Pen can run between them.
            lock (_penInstance._singleCommandLockObject) {
                // This call is outside the try, so anything it throws is neither converted nor
                // passed to MapException.
                _penInstance.CheckIfPenOk();
                MemoryStream memoryStream = null;
                try {
                    _penInstance.CheckAndHandleZombiePen();
                    // Removed again in the finally, so repeated calls do not stack handlers on the
                    // client commands.
                    _penInstance._clientCommands.ProgressEvent += _penInstance.ApeProgressEventHandler;
                    Logger.Info("Lower level call Get in pen using object id:" + objectId);                    
                    memoryStream = _penInstance._clientCommands.GetRequest(objectId);
                    // A null result becomes an empty stream, so callers always receive a stream
                    // and never null.
                    if (memoryStream == null) {
                        memoryStream = new MemoryStream(0);
                    }
                    // Rewound so the caller reads the object from its first byte.
                    memoryStream.Position = 0;                    
                    
                }
                catch (StatusCodeException e) {
                    // Only the numeric status code is kept; the StatusCodeException is not
                    // attached as an inner exception.
                    throw new LowerLevelException("Failed to get object with id: " + objectId + " from  pen.", (int)e.StatusCode);
                }
                catch(System.Exception e) {
                    // If MapException returns without throwing, the bare throw rethrows the
                    // original exception with its stack trace.
                    _penInstance.MapException(e, "Failed to get object with id: " + objectId + " from  pen.");
                    throw;
                }
                finally {
                    // Guards against _clientCommands being null when the finally block runs.
                    if (_penInstance._clientCommands != null)
                        _penInstance._clientCommands.ProgressEvent -= _penInstance.ApeProgressEventHandler;
                }

                // Returned after the finally block has already detached the progress handler.
                return memoryStream;
            }
        }

        /// <summary>
        ///   Sets (overwrites) the specified object.
        /// </summary>
        /// <exception cref="LowerLevelException"></exception>
        /// <param name = "objectData">The new object.</param>
        /// <param name = "objectId">The object ID.</param>
        public void Put(MemoryStream objectData, string objectId) {
            lock (_penInstance._singleCommandLockObject) {
                _penInstance.CheckIfPenOk();
                try {
                    _penInstance.CheckAndHandleZombiePen();
                    _penInstance._clientCommands.ProgressEvent += _penInstance.ApeProgressEventHandler;
                    Logger.Info("Lower level call Put in pen using object id:" + objectId);
                    // CopyTo reads from objectData's current Position, so callers should rewind it
                    // to send the whole object; the request gets this copy and not the caller's
                    // stream.
                    MemoryStream tmp =  new MemoryStream();
                    objectData.CopyTo(tmp);
                    _penInstance._clientCommands.PutRequest(tmp, objectId);
                }
                catch (StatusCodeException e)
                {
                    throw new LowerLevelException("Failed to put object with id: " + objectId + " from  pen.", (int)e.StatusCode);
                }
                catch (System.Exception e)
                {
                    _penInstance.MapException(e, "Failed to put object with id: " + objectId + " from  pen.");
                    throw;
                }
                finally {
                    if (_penInstance._clientCommands != null)
                        _penInstance._clientCommands.ProgressEvent -= _penInstance.ApeProgressEventHandler;
                }
            }
        }

        /// <summary>
        ///   Deletes the specified object.
        /// </summary>
        /// <exception cref="LowerLevelException"></exception>
        /// <param name = "objectId">The id of the object to delete.</param>
        public void Delete(string objectId) {
            // Same lock-check-request pattern as Get and Put, but no progress handler is attached,
            // so there is no finally block.
            lock (_penInstance._singleCommandLockObject) {
                _penInstance.CheckIfPenOk();
                try {
                    _penInstance.CheckAndHandleZombiePen();
                    Logger.Info("Lower level call Delete in pen using object id:" + objectId);
                    _penInstance._clientCommands.DeleteRequest(objectId);
                     
                }
             
                catch (StatusCodeException e) {
                    throw new LowerLevelException("Failed to delete object with id: " + objectId + " from  pen.", (int)e.StatusCode);
                    
                }
                catch(System.Exception e) {
                    // As in Get, a bare throw follows in case MapException returns.
                    _penInstance.MapException(e, "Failed to delete object with id: " + objectId + " from  pen.");
                    throw;
                }
            }
        }
    }
}
