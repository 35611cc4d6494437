/*
 * Reports a library-side failure as a LIBRARY_ERROR code whose message always comes from
 * ErrorUtil. Each constructor maps one kind of failure to a code: connection problems to
 * LIBRARY_ERROR_CONNECTION_FAILED, timeouts to LIBRARY_ERROR_TIMEOUT, and anything else to
 * LIBRARY_ERROR_UNEXPECTED_ERROR. Each of these keeps the original exception as the inner
 * exception.
 */
using System;
using Evmetix.Live.PenAccess.Common;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Represents library related exception. This kind of error is caused by incorrect usage of
    /// the library or having a fatal error whrl library is trying to process data.
    /// </summary>    
    [Serializable]
    public class LibraryException : Exception
    {
        #region Public Methods

        protected LIBRARY_ERROR _errorCode;

        #region Constructors
        /// <summary>
        /// Internal use only!
        /// Constructs a library exception by the given error code
        /// </summary>
        /// <param name="errorCode">The error code</param>
        internal LibraryException(LIBRARY_ERROR errorCode)
            : base(ErrorUtil.GetDescription(errorCode))
        {
            this._errorCode = errorCode;
        }

        /// <summary>
        /// The detail code is cast through short to LIBRARY_ERROR and used for both the message and
        /// the stored code. The fault itself is not kept as the inner exception.
        /// </summary>
        internal LibraryException(FaultException<ServiceFault> error)
            : base(ErrorUtil.GetDescription((LIBRARY_ERROR)(short)error.Detail.ErrorCode))
        {
            this._errorCode = (LIBRARY_ERROR)(short)error.Detail.ErrorCode;
        }

        /// <summary>
        /// Internal use only!
        /// Constructs a library exception by the given error code and inner exception
        /// </summary>
        /// <param name="errorCode">The error code</param>
        /// <param name="innerException">The inner exception</param>
        internal LibraryException(LIBRARY_ERROR errorCode, Exception innerException)
            : base(ErrorUtil.GetDescription(errorCode), innerException)
        {
            this._errorCode = errorCode;
        }
        #endregion
        
        /// <summary>
        /// Overloads are picked by the argument's static type, so a TimeoutException passed through
        /// a variable typed Exception reaches the general constructor and becomes
        /// LIBRARY_ERROR_UNEXPECTED_ERROR. A FaultException&lt;ServiceFault&gt; is also a
        /// CommunicationException, but when passed with that static type the more specific fault
        /// overload wins.
        /// </summary>
        internal LibraryException(CommunicationException error)
            : base(ErrorUtil.GetDescription(LIBRARY_ERROR.PAF_COMMUNICATIONERROR), error)
        {
            this._errorCode = LIBRARY_ERROR.PAF_COMMUNICATIONERROR;
        }

        internal LibraryException(TimeoutException error)
            : base(ErrorUtil.GetDescription(LIBRARY_ERROR.PAF_SERVICETIMEOUT), error)
        {
            this._errorCode = LIBRARY_ERROR.PAF_SERVICETIMEOUT;
        }        

        internal LibraryException(Exception error)
            : base(ErrorUtil.GetDescription(LIBRARY_ERROR.PAF_UNDEFINED_ERROR), error)
        {
            this._errorCode = LIBRARY_ERROR.PAF_UNDEFINED_ERROR;
        }
        /// <summary>
        /// Gets a reason for the exception
        /// </summary>
        public LIBRARY_ERROR ErrorCode
        {
            get
            {
                return this._errorCode;
            }
            internal set
            {
                this._errorCode = value;
            }
        }       

        #endregion

        internal static void RaiseIfNotSucceeded(NativePAFError result)
        {
            if (result != NativePAFError.PENLIBRARY_API_OK)
                throw new LibraryException(new Evmetix.Live.PenAccess.Common.LibraryException(result).ErrorCode);
        }

    }      
}
