/*
 * Reads exact byte counts from a stream using asynchronous reads that end early when an abort
 * handle is signalled or a timeout passes. ReadBytes calls ReadSomeBytes repeatedly until the
 * buffer is full, then logs the received bytes. The typed readers decode that buffer with
 * BitConverter in machine byte order.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Evmetix.Live.Common.Ape;

namespace Evmetix.Live.Common
{
    internal class AbortableBinaryReader
    {
        private readonly WaitHandle _abortEvent;
        private readonly Stream _inputStream;
        /// <summary>
        /// The constructor always overwrites this default with the given timeout in milliseconds.
        /// </summary>
        private readonly int _timeout = Timeout.Infinite;

        public AbortableBinaryReader(Stream inputStream, WaitHandle abortEvent, int timeout)
        {
            _inputStream = inputStream;
            _abortEvent = abortEvent;
            _timeout = timeout;
            // A null handle is replaced by an event that nothing here signals, so reads end only
            // on data, end of stream or timeout.
            if (_abortEvent == null)
            {
                _abortEvent = new ManualResetEvent(false);
            }
        }

        public byte[] ReadBytes(int size)
        {
            var result = new byte[size];
            int bytesRead = 0;
            int noDataCount = 0;
            // Each pass asks only for the missing bytes at the current offset; for example, size 4
            // with 3 bytes already read requests 1 byte at offset 3.
            while (bytesRead < size)
            {
                int r = ReadSomeBytes(result, bytesRead, size - bytesRead);
                if (r == 0)
                {
                    // Zero-byte reads are counted across the whole call and never reset, so the
                    // eleventh one throws after ten 100 ms pauses.
                    if (noDataCount == 10)
                    {
                        Logger.Warn("Read past the end of the stream.");
                        throw new IOException("Read past the end of the stream.");
                    }
                    noDataCount++;
                    // Pause and try again later.
                    Thread.Sleep(100);
                }
                bytesRead += r;
            }
            ProtocolLogger.LogDataReceived(result);
            return result;
        }

        public byte ReadByte()
        {
            var result = ReadBytes(1);
            return result[0];
        }

        public short ReadInt16()
        {
            var result = ReadBytes(2);
            return BitConverter.ToInt16(result, 0);
        }

        public int ReadInt32()
        {
            var result = ReadBytes(4);
            return BitConverter.ToInt32(result, 0);
        }

        private int ReadSomeBytes(byte[] data, int offset, int count)
        {
            IAsyncResult readHandle = _inputStream.BeginRead(data, offset, count, null, null);
            WaitHandle[] waitHandleArray = new[] { readHandle.AsyncWaitHandle, _abortEvent };
            // The timeout applies to each partial read separately, not to the whole ReadBytes
            // call.
            int result = WaitHandle.WaitAny(waitHandleArray, _timeout);
            // If both handles are signalled, WaitAny reports the lower index, the read, so
            // completed data wins over abort.
            if (result == Array.IndexOf(waitHandleArray, _abortEvent))
            {
                Logger.Info("Read operation was aborted.");
                //Operation was aborted.
                throw new AbortedException();
            }
            if (result == WaitHandle.WaitTimeout)
            {
                Logger.Warn("Timeout in APE read operation.");
                throw new TimeOutException();
            }
            // EndRead returns the bytes actually read, which may be fewer than requested, or zero
            // at end of stream.
            int bytesRead = _inputStream.EndRead(readHandle);
            return bytesRead;
        }

        internal bool DataAvailable
        {
            get
            {
                // Only a NetworkStream can report pending data; any other stream throws
                // NotSupportedException.
                var streamInput = _inputStream as NetworkStream;
                if (streamInput != null)
                {
                    return streamInput.DataAvailable;
                }
                throw new NotSupportedException();
            }
        }
    }
}
