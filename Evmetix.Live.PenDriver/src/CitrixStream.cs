/*
 * Adapts a Citrix virtual channel into a Stream for the pen protocol, and also offers packet-level
 * reads and writes for IPacketReadWriter. On the first Read, a long-running task starts pulling
 * packets from the channel into a shared byte list. Read polls that list every 100 ms until enough
 * bytes are there or the wait exceeds ReadTimeout, then takes exactly the requested bytes from the
 * front. Write, WritePacket and ReadPacket talk to the channel directly, bypassing the list. Close
 * cancels the reader task, waits briefly and disposes the channel, and channel progress callbacks
 * are forwarded as ProgressEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Evmetix.Live.Common;
using nICAServiceSide;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Evmetix.Live.PenDriver
{
    class CitrixStream : Stream, IPacketReadWriter
    {
		#region Private members
        private const string LIVEPEN2CHANNEL = "AntPens";
        CitrixVirtualChannel _citrixVirtualChannel;
        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        Task _readerTask;
        /// <summary>
        /// Total budget in ms that ReadPacket and WritePacket spend retrying after channel
        /// timeouts. The constructor fixes it at 60000.
        /// </summary>
        private uint _readWriteTimeout;
        /// <summary>
        /// Per-call channel timeout, one tenth of the total: 60000 / 10 = 6000 ms. A later
        /// ReadTimeout or WriteTimeout set replaces the channel value, not this field.
        /// </summary>
        private uint _citrixInnerReadTimeout;
        /// <summary>
        /// Bytes the reader task has received that Read has not consumed yet. The list is also the
        /// lock object for every access to it.
        /// </summary>
        List<byte> _readBuffer = new List<byte>();
        /// <summary>
        /// ProgressEvent implements event system IPacketReadWriter ProgressEvent 
        /// need to listen to citrix network event and bubble it to TrackMan
        /// <v>1 when data is comming </v>
        /// <v>0 when data is not expected to come for a while</v>
        /// </summary>
        volatile Boolean _dataComing = false;        
        #endregion
        public CitrixStream()
            : base()
        {
			_readWriteTimeout= 60000;
            _citrixInnerReadTimeout= _readWriteTimeout / 10;
			_citrixVirtualChannel = new CitrixVirtualChannel(LIVEPEN2CHANNEL);
            _citrixVirtualChannel.Timeout = _citrixInnerReadTimeout; 
			// The channel reports transfer progress through this handler, which passes it on to
			// ProgressEvent subscribers.
			_citrixVirtualChannel.DataProgress += new ProgressFunction(NetworkProgressEventHandler);
        }

        #region Stream implementation
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanTimeout
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override long Length
        {
            get { throw new System.NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new System.NotSupportedException();
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// ReadTimeout and WriteTimeout both map to the one channel Timeout, so setting either
        /// changes both. CitrixPenSource sets both to its ReadWriteTimeout.
        /// </summary>
        public override int ReadTimeout
        {
            get
            {
                return (int)_citrixVirtualChannel.Timeout;
            }
            set
            {
                _citrixVirtualChannel.Timeout = (uint)value;
            }
        }

        public override int WriteTimeout
        {
            get
            {
                return (int)_citrixVirtualChannel.Timeout;
            }
            set
            {
                _citrixVirtualChannel.Timeout = (uint)value;
            }
        }

        /// <summary>
        /// Called only from the reader task; appends to the end, so bytes keep their arrival order.
        /// </summary>
        private void AddBytes(byte[] newBytes)
        {
            lock (_readBuffer)
            {
                _readBuffer.AddRange(newBytes);
                Logger.Info(String.Format("Added new bytes, len {0}", newBytes.Length));
            }
        }

        private int AvailableBytes
        {
            get 
            {
                lock (_readBuffer)
                {
                    return _readBuffer.Count;
                }
            }
        }

        private class NotEnoughBytesException : Exception
        {
            public NotEnoughBytesException()
                : base()
            { }
        }

        /// <summary>
        /// Takes from the front, so bytes come out in arrival order. Asking for more than is
        /// buffered throws NotEnoughBytesException and removes nothing.
        /// </summary>
        private byte[] FetchBytes(int len)
        {
            byte[] ret;
            lock (_readBuffer)
            {
                if (len > _readBuffer.Count)
                    throw new NotEnoughBytesException();
                ret = _readBuffer.GetRange(0, len).ToArray();
                _readBuffer.RemoveRange(0, len);
                Logger.Info(String.Format("Fetched bytes, len {0}", len));
                return ret;
            }
        }

        /// <summary>
        /// Loops until the token is cancelled. Timeouts and every other exception are logged and
        /// the read is retried, so the task ends only through cancellation.
        /// </summary>
        private void VirtualChannelReader(CancellationToken cancellationToken)
        {
            Logger.Info("Starting thread VirtualChannelReader");
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    byte[] message = _citrixVirtualChannel.ReadPacket();
                    Logger.Info("Got data from client. Lenth " + message.Length);
                    AddBytes(message);
                }
                catch (VirtualChannelTimeoutException e)
                {
                    Logger.Error("Got time out exception while reading package: " + e.Message);
                }
                catch (Exception e)
                {
                    Logger.Error("Error happens while reading data from citrix chanell: " + e.Message);
                }
            }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {


            int len = 0;
            int waitTime = 0;
            byte[] data = null;
            Logger.Info("CitrixStream.Read: stream read timeout "+ReadTimeout);
            // Starts the reader lazily on the first Read. The captured token lets Close stop it,
            // and LongRunning hints the scheduler to give it a dedicated thread.
            if (_readerTask == null)
            {
                CancellationToken token = _cancellationTokenSource.Token;
                _readerTask = Task.Factory.StartNew(() => VirtualChannelReader(token), TaskCreationOptions.LongRunning);
            }
            // Waits until at least count bytes are buffered. waitTime resets whenever the buffer
            // grows during a 100 ms sleep, so the limit measures time without new data: with
            // ReadTimeout 6000, 61 idle polls (6100 ms > 6000) throw TimeoutException.
            for (int aval = AvailableBytes; count > aval; aval = AvailableBytes)
            {
                System.Threading.Thread.Sleep(100);
                Logger.Info(String.Format("Bytes available {0} requested {1}", aval, count));
                if (aval < AvailableBytes)
                {
                    Logger.Info("Data is comming reseting wait time");
                    waitTime = 0;
                }
                else
                {
                    waitTime += 100;
                }

                Logger.Info(String.Format("Already waited {0} time out {1}",waitTime, ReadTimeout));

                if (waitTime > ReadTimeout)
                    throw new System.TimeoutException();
            }

            try
            {
                // Takes exactly count bytes; anything extra stays buffered for the next Read.
                data = FetchBytes(count);
            }
            catch (Exception e)
            {

                Logger.Error("Error in read: "+e.Message);
                throw;
            }

            if (data == null)
            {
                throw new System.TimeoutException();
            }

            // Copies all count bytes to the caller and reports count, never a shorter read.
            System.Buffer.BlockCopy(data, 0, buffer, offset, count);
            len = count;

            return len;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new System.NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new System.NotSupportedException();
        }

        // I'm not sure if this is the correct way to do the Write data out, however is has yet
        // never been called on Citrix. If and when it does we should check it works. 
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new System.ArgumentNullException();
            }

            // The bounds check runs before the sign check, so a negative offset or count that
            // passes it still raises ArgumentOutOfRangeException.
            if (offset + count > buffer.Length)
            {
                throw new System.ArgumentException();
            }

            if (offset < 0 || count < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            // After validation, count never exceeds buffer.Length, so writeOut equals count. For
            // example, count 10 with a 16-byte buffer sends 10 bytes as one packet.
            int writeOut = (count < buffer.Length) ? count : buffer.Length;

            byte[] message = new byte[writeOut];
            System.Buffer.BlockCopy(buffer, offset, message, 0, writeOut);
            try
            {
                _citrixVirtualChannel.WritePacket(message);
            }
            catch(Exception e)
            {
                Logger.Error("Error happens while writing data to citrix chanell" + e.Message );
                throw;
            }
        }

        // I'm not currently sure at which point we should close the Citrix connection. 
        // This method is called in the PenControl closing code, however as PenControl may be 
        // started many times by different users they are deifferent sessions. At the moment it 
        // seems like the Citrix connection is closed after the PenControl session is closed
        // I. e. it cannot be kept alive based on PenControl lifecycle
        // Maybe it can be connected to the Citrix session lifecycle, however it 
        // must be checked. 
        public override void Close()
        {
            Logger.Info("Closing citrix datat straem");
            try
            {
                Logger.Info("Canceling reading from citrix thread");
                // Cancelling first lets the reader loop exit. Wait(200) bounds how long Close
                // blocks if the reader is still inside a channel read.
                _cancellationTokenSource.Cancel();
                if (_readerTask != null)
                {
                    _readerTask.Wait(200);
                }
                Logger.Info("Canceled reading from citrix thread");

                Logger.Info("Closing virtual chanell.");
                // No matter what we must close virtual channels. Otherwise the next play will not be
                // able to initialize citrix channels and TrackMan will hang. (Pen Manager say that
                // There was an error initializing "DriverType.")
                if (_citrixVirtualChannel != null)
                {
                    _citrixVirtualChannel.Dispose();
                    // Cleared so a second Close skips the dispose.
                    _citrixVirtualChannel = null;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error when closing virtual channels" + e.Message);
            }
        }
        
        #endregion
        
      #region IPacketReadWriter Members

        public event ProgressEventDelegate ProgressEvent;

        public bool IsDataComing()
        {
            return _dataComing;
        }

        public void ResetDataComing()
        {
            Logger.Info("ResetDataComing");
            _dataComing = false;
        }

        public void SetDataComing()
        {
            Logger.Info("SetDataComing");
            _dataComing = true;
        }

        /// <summary>
        /// Always returns true to the channel and forwards progress only when ProgressEvent has
        /// subscribers.
        /// </summary>
        private bool NetworkProgressEventHandler(uint dataDone, uint dataToDo)
        {
            if (ProgressEvent != null)  {
                Logger.Info ("Notify network progress is going" + dataDone + " out of " + dataToDo);
                ProgressEvent(dataDone, dataToDo);
            }
            return true;
        }

        #endregion
		/// <summary>
		/// Retries the channel read until it succeeds or the summed timeouts reach
		/// _readWriteTimeout. Each TimeoutException adds the channel Timeout, so at 6000 ms the
		/// loop gives up after 10 timeouts (60000). Other exceptions are logged and rethrown.
		/// </summary>
		public byte[] ReadPacket()
        {
			uint waitTime=0;
			while(waitTime<_readWriteTimeout)
            {
                try
                {
                    // Sets the dataComing flag to false after data has arrived
                    if (IsDataComing())
                    {
                        // Data arriving since the last attempt restarts the budget, so a slow but
                        // active transfer is not cut off.
                        waitTime = 0;
                        ResetDataComing();
                    }
                    byte[] message = _citrixVirtualChannel.ReadPacket();
					return message;
                }
                catch (TimeoutException e)
                {
					// The amount added is the current channel Timeout. If ReadTimeout was set to
					// 60000, one timeout uses the whole budget and the loop ends.
					waitTime+=_citrixVirtualChannel.Timeout;
                    Logger.Error("Time out error happens while reading data from citrix chanell: " + e.Message+" .Continuing...");
                    continue;
                }
                catch (Exception e)
                {
                    Logger.Error("Error happens while reading data from citrix chanell: " + e.Message);
                    throw e;
                }
            }
			Logger.Debug("We are here the we used all the time");
            throw new TimeoutException();
        }

        /// <summary>
        /// Uses the same timeout budget as ReadPacket but never resets it on incoming data. It
        /// returns after the first successful write.
        /// </summary>
        public void WritePacket(byte[] buffer)
        {
			uint waitTime=0;
			while(waitTime<_readWriteTimeout)
            {
                try
                {
                    _citrixVirtualChannel.WritePacket(buffer);
                    return;
                }
                catch (TimeoutException e)
                {
					waitTime+=_citrixVirtualChannel.Timeout;
                    Logger.Error("Time out error happens while reading data from citrix chanell: " + e.Message+" .Continuing...");
                    continue;
                }
                catch (Exception e)
                {
                    Logger.Error("Error happens while writing data to citrix chanell: " + e.Message);
                    throw e;
                }
            }
			Logger.Debug("We are here the we used all the time");
            throw new TimeoutException();
        }
    }
}
