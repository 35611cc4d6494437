/*
 * Builds a TCP binding set up for very large buffered messages, no receive timeout and no
 * security, and supplies the net.tcp scheme prefix for endpoint URLs.
 */
using System;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    internal class NetTcpBindingFactory : IBindingFactory
    {
        public System.ServiceModel.Channels.Binding CreateBinding()
        {
            NetTcpBinding netTcpBinding = new NetTcpBinding();
            netTcpBinding.MaxBufferSize = Int32.MaxValue;
            // The buffer pool is 8192 × 64 = 524,288 bytes, while message size and every reader
            // quota are raised to Int32.MaxValue.
            netTcpBinding.MaxBufferPoolSize = 8192L * 64L;
            netTcpBinding.MaxReceivedMessageSize = Int32.MaxValue;
            netTcpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            netTcpBinding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            netTcpBinding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
            netTcpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            netTcpBinding.ReaderQuotas.MaxDepth = Int32.MaxValue;
            netTcpBinding.TransferMode = TransferMode.Buffered;
            // TimeSpan.MaxValue keeps an idle session from being closed by the receive timeout.
            netTcpBinding.ReceiveTimeout = TimeSpan.MaxValue;
            // Transport and message security are both switched off for this binding.
            netTcpBinding.Security.Mode = SecurityMode.None;
            return netTcpBinding;
        }

        public string GetUrlHead()
        {
            return "net.tcp://";
        }
    }
}
