/*
 * Blocks a named-pipe server until a client connects, while letting a caller's wait handle cancel
 * the wait by throwing AbortedException, both before and after the connect completes.
 */
using System;
using System.IO.Pipes;
using System.Threading;

namespace Evmetix.Live.Common
{
    internal class Abortable
    {
        public static void WaitForConnection(NamedPipeServerStream serverPipe, WaitHandle abortEvent)
        {
            if (abortEvent == null)
            {
                // A null handle is replaced by an event that nothing here signals, so only a
                // connection can end the wait.
                abortEvent = new ManualResetEvent(false);
            }

            IAsyncResult waitHandle = serverPipe.BeginWaitForConnection(null, null);

            WaitHandle[] waitHandleArray = new[] { waitHandle.AsyncWaitHandle, abortEvent };
            // WaitAny returns the index of the first signalled handle: 0 for the connection, 1 for
            // abort.
            int result = WaitHandle.WaitAny(waitHandleArray);
            if (result == 1)
            {
                Logger.Warn("Blocking operation.");
                //Operation was aborted.
                throw new AbortedException();
            }
            else
            {
                serverPipe.EndWaitForConnection(waitHandle);

                // Check for abort so the service can be shut down, without client connected.
                while (!serverPipe.IsConnected)
                {
                    // Polls the abort handle every 10 ms until the pipe reports it is connected.
                    if (abortEvent.WaitOne(10))
                    {
                        Logger.Warn("Blocking operation.");
                        //Operation was aborted.
                        throw new AbortedException();
                    }
                }
            }
        }
    }
}
