using System;

namespace Evmetix.Live.Common.Ape.Exceptions
{
    public class ApeException : System.Exception
    {
        public ApeException(String str) : base(str) { }
    }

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

    public class TimeoutException : ApeException
    {
        public TimeoutException(String str) : base(str) { }
    }

    public class UnexpectedException : ApeException
    {
        public UnexpectedException(String str) : base(str) { }
    }
}
