/*
 * Defines the exceptions the protocol client throws. Every type derives from ApeException, so one
 * ApeException catch covers them all, and each type offers the three usual Exception constructors.
 */
using System;

namespace Evmetix.Live.Common.Ape.Exceptions
{
    public class ApeException : Exception
    {
        public ApeException()
        {
        }

        public ApeException(string message)
            : base(message)
        {
        }

        public ApeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// ClientCommands.HandshakeRequest throws this when the pen reports a major protocol version
    /// above 1.
    /// </summary>
    internal class IncompatibleException : ApeException
    {
        public IncompatibleException()
        {
        }

        public IncompatibleException(string message)
            : base(message)
        {
        }

        public IncompatibleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }

    /// <summary>
    /// Shares its name with System.InvalidOperationException, so code that imports both namespaces
    /// must qualify it.
    /// </summary>
    internal class InvalidOperationException : ApeException
    {
        public InvalidOperationException()
        {
        }

        public InvalidOperationException(string message)
            : base(message)
        {
        }

        public InvalidOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown when ControlledAbort or the abort handle stops a request.
    /// </summary>
    internal class OperationAbortedInternallyException : ApeException
    {
        public OperationAbortedInternallyException()
        {
        }

        public OperationAbortedInternallyException(string message)
            : base(message)
        {
        }

        public OperationAbortedInternallyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }

    /// <summary>
    /// Shares its name with System.TimeoutException, which is why ClientCommands writes it fully
    /// qualified. Callers get it when an exchange times out or the link is already marked broken.
    /// </summary>
    internal class TimeoutException : ApeException
    {
        public TimeoutException()
        {
        }

        public TimeoutException(string message)
            : base(message)
        {
        }

        public TimeoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }

    /// <summary>
    /// Wraps failures that are not protocol exceptions; ClientCommands only logs the original and
    /// does not attach it.
    /// </summary>
    internal class UnexpectedException : ApeException
    {
        public UnexpectedException()
        {
        }

        public UnexpectedException(string message)
            : base(message)
        {
        }

        public UnexpectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
