/*
 * Defines four exception kinds: abort, protocol, socket and serial port. Each derives from
 * ApeException and passes only its message to the base constructor.
 */
using System;

namespace Evmetix.Live.Common.Ape.Exceptions
{
    public class AbortException : ApeException
    {
        public AbortException(String str) : base(str)  { }
    }

    public class ProtocolException : ApeException
    {
        public ProtocolException(String str) : base(str) { }
    }

    public class SocketException : ApeException
    {
        public SocketException(String str) : base(str) { }
    }

    public class SerialPortException : ApeException
    {
        public SerialPortException(String str) : base(str) { }
    }

}
