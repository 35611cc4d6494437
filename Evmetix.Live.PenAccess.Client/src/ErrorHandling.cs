/*
 * Maps any exception from a service call onto the client library's exception types. PafException,
 * LibraryException and ArgumentException pass through unchanged, and service faults become
 * PenException. Every other exception, including communication and timeout failures, is wrapped in
 * LibraryException.
 */
using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Turns a failure of a service call into the exception that the client library throws.
    /// </summary>
    internal static class ErrorHandling
    {
        internal static Exception Proceed(Exception error)
        {
            if (error is PafException || error is LibraryException || error is ArgumentException)
                return error;
            // The typed fault is tested before plain FaultException because it derives from it and
            // would otherwise match the broader case.
            if (error is FaultException<ServiceFault> serviceFault)
                return new PenException(serviceFault);
            if (error is FaultException fault)
                return new PenException(fault);
            if (error is CommunicationException communication)
                return new LibraryException(communication);
            if (error is TimeoutException timeout)
                return new LibraryException(timeout);
            return new LibraryException(error);
        }

        internal static void CheckObjectForNull(object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
        }
    }
}
