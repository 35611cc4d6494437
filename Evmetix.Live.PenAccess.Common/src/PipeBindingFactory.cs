/*
 * Builds a named-pipe binding with the same large-message, buffered, no-receive-timeout settings
 * as the TCP factory, and supplies the net.pipe scheme prefix for endpoint URLs.
 */
using System;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    internal class PipeBindingFactory: IBindingFactory
    {
        public System.ServiceModel.Channels.Binding CreateBinding()
        {
            NetNamedPipeBinding PipeBinding = new NetNamedPipeBinding();
            PipeBinding.MaxBufferSize = Int32.MaxValue;
            // The buffer pool is limited to 8192 × 64 = 524,288 bytes, and every other size limit
            // is Int32.MaxValue.
            PipeBinding.MaxBufferPoolSize = 8192L * 64L;
            PipeBinding.MaxReceivedMessageSize = Int32.MaxValue;
            PipeBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            PipeBinding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            PipeBinding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
            PipeBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            PipeBinding.ReaderQuotas.MaxDepth = Int32.MaxValue;
            PipeBinding.TransferMode = TransferMode.Buffered;
            // No receive timeout, so idle channels are not closed for inactivity.
            PipeBinding.ReceiveTimeout = TimeSpan.MaxValue;
            return PipeBinding;
        }

        public string GetUrlHead()
        {
            return "net.pipe://";
        }
    }
}
