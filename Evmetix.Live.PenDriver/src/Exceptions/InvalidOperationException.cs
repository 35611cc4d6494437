using System;

namespace Evmetix.Live.PenDriver.Exceptions
{
    /// <summary>
    /// Thrown when an operation is not supported
    /// </summary>
    public class InvalidOperationException : PenDriverException
    {
        public InvalidOperationException(string message) : base(message)
        {
        }
    }
}
