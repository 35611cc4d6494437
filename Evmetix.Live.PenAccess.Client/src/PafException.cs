/*
 * Exception raised by the client, carrying either a service fault or an inner exception; only code
 * in this assembly can construct it.
 */
using System;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    public class PafException:Exception
    {
        /// <summary>
        /// Set only by the service-fault constructor, otherwise null; subclasses can read it.
        /// </summary>
        protected ServiceException _serviceException;

        internal PafException(string message, ServiceException serviceException)
            : base(message)
        {
            _serviceException = serviceException;
        }

        internal PafException(string message, Exception innerException) : base(message, innerException)
        {
        }

        internal PafException(string message)
            : base(message)
        {
        }
    }
}
