/*
 * Writes byte arrays and single values to a stream using one asynchronous write per call, which is
 * cut short when the abort handle is signalled or the timeout in milliseconds passes. Values are
 * turned into bytes with BitConverter in machine byte order, and each array is logged as sent
 * before the write begins.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Evmetix.Live.Common.Ape;

namespace Evmetix.Live.Common
{
    internal class AbortableBinaryWriter
    {
        private readonly WaitHandle _abortEvent;
        private readonly Stream _outputStream;
        private readonly int _timeout = Timeout.Infinite;

        public AbortableBinaryWriter(Stream inputStream, WaitHandle abortEvent, int timeout)
        {
            _outputStream = inputStream;
            _abortEvent = abortEvent;
            _timeout = timeout;
            // A null handle is replaced by an event that nothing here signals, so only completion
            // or timeout ends a write.
            if (_abortEvent == null)
            {
                _abortEvent = new ManualResetEvent(false);
            }
        }

        public void Write(byte[] data)
        {
            // Logging happens first, so data is logged as sent even when the write then aborts or
            // times out.
            ProtocolLogger.LogDataSent(data);
            IAsyncResult writeHandle = _outputStream.BeginWrite(data, 0, data.Length, null, null);
            WaitHandle[] waitHandleArray = new[] { writeHandle.AsyncWaitHandle, _abortEvent };
            int result = WaitHandle.WaitAny(waitHandleArray, _timeout);
            // If both handles are signalled, WaitAny reports index 0, so a completed write is not
            // treated as aborted.
            if (result == Array.IndexOf(waitHandleArray, _abortEvent))
            {
                Logger.Warn("Blocking operation.");
                //Operation was aborted.
                throw new AbortedException();
            }
            if (result == WaitHandle.WaitTimeout)
            {
                Logger.Warn("Timeout in APE write operation.");
                throw new TimeOutException();
            }
            // EndWrite runs only after the wait reports completion; on abort or timeout it is
            // never called.
            _outputStream.EndWrite(writeHandle);
        }

        public void Write(byte value)
        {
            byte[] data = new byte[1] { value };
            Write(data);
        }

        public void Write(short value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Write(data);
        }

        public void Write(int value)
        {
            byte[] data = BitConverter.GetBytes(value);
            Write(data);
        }
    }
}
