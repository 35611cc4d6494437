using System;

namespace Evmetix.Live.Common
{
    /// <summary>
    /// Thrown when the abort handle stops a blocking read, write or wait.
    /// </summary>
    internal class AbortedException : Exception
    {
        public AbortedException()
        {
        }

        public AbortedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when a blocking read or write does not finish within its timeout.
    /// </summary>
    internal class TimeOutException : Exception
    {
        public TimeOutException()
        {
        }
    }
}
