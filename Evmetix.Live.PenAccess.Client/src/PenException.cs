/*
 * Reports a pen-side failure as a PEN_ERROR code, built from a direct code, a typed service fault
 * or any other WCF fault. The constructor that runs is chosen by the static type of the argument.
 * For example, a FaultException<ServiceFault> held in a variable typed FaultException ends up with
 * UNKNOWN rather than its detail code.
 */
using System;
using Evmetix.Live.PenAccess.Common;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Represents a pen related exception
    /// </summary>
    [Serializable]
    public class PenException : PafException
    {
        #region Public Members

        protected PEN_ERROR _errorCode;

        /// <summary>
        /// Internal use only!
        /// Constructs a pen exception by the given pen error
        /// </summary>
        /// <param name="errorCode">The error code</param>
        internal PenException(PEN_ERROR errorCode)
            : base(ErrorUtil.GetDescription(errorCode))
        {
            this._errorCode = errorCode;
        }

        /// <summary>
        /// Internal use only!
        /// Constructs a pen exception by the given pen error
        /// </summary>
        /// <param name="error">The service fault carrying the error code</param>
        internal PenException(FaultException<ServiceFault> error)
            : base(error.Message, error.Detail.InternalException)
        {
            // The detail code is cast to short and then to PEN_ERROR. Unlike the error-code
            // constructor, the message comes from the fault rather than ErrorUtil, and the
            // detail's InternalException becomes the inner exception.
            this._errorCode = (PEN_ERROR)(short)error.Detail.ErrorCode;
        }

        /// <summary>
        /// Internal use only!
        /// Constructs a pen exception describing a fault on the server side
        /// </summary>
        /// <param name="error">The fault received from the server</param>
        internal PenException(FaultException error)
            : base(error.Message, error)
        {
            // A fault without a ServiceFault detail keeps its own message, is stored as the inner
            // exception, and is reported as UNKNOWN.
            this._errorCode = PEN_ERROR.PAF_UNDEFINED_ERROR;
        }

        /// <summary>
        /// Gets a reason for the exception
        /// </summary>
        public PEN_ERROR ErrorCode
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

        /// <summary>
        /// This property contains PenException specific data.
        /// </summary>
        /// This property returns the PenServiceException object if the PenException error code is 
        /// set to PEN_ERROR.PEN_ERROR_SERVICE, otherwise it returns null.
        /// <value>PenServiceException object containing information about the exception</value>
        public new ServiceException ServiseException
        {
            get
            {
                // The property hides the base member with new and returns the _serviceException
                // field inherited from the base class.
                return _serviceException;
            }
            
        }

        internal static void RaiseIfNotSucceeded(NativePAFError result)
        {
            if (result != NativePAFError.PENLIBRARY_API_OK)
                throw new PenException(new Evmetix.Live.PenAccess.Common.PenException(result).ErrorCode);
        }

        #endregion
    }
}
