using System.Net.Sockets;


namespace Evmetix.Live.PenDriver.Exceptions
{
    /// <summary>
    /// An exception that can be thrown when a pen error occur because of "pen panic"
    /// </summary>
    internal class PenPanicException : PenException
    {
        public PenPanicException(string message, int code) : base(message + " Error code: " + code)
        {
            Code = code;
        }

        /// <summary>
        /// Returns pen panci error code
        /// </summary>
        public int Code { get; internal set; }
    }
}
