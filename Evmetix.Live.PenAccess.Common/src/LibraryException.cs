/*
 * Exception carrying a LIBRARY_ERROR code with its message. A code passed in directly takes its
 * message from the enum's Description via ErrorUtil. A native result takes the native library's
 * error text from PafException.GetExceptionMessage and is mapped to a LIBRARY_ERROR.
 * RaiseIfNotSucceeded is the usual way in: it throws for any native result other than
 * PENLIBRARY_API_OK.
 */
using System;

namespace Evmetix.Live.PenAccess.Common
{
    public class LibraryException : PafException
    {
        private LIBRARY_ERROR _errorCode;

        internal LibraryException(LIBRARY_ERROR errorCode) : base(ErrorUtil.GetDescription(errorCode))
        {
            _errorCode = errorCode;
        }

        internal LibraryException(LIBRARY_ERROR errorCode, Exception innerException) : base(ErrorUtil.GetDescription(errorCode), innerException)
        {
            _errorCode = errorCode;
        }

        internal LibraryException(NativePAFError nativeError) : base(PafException.GetExceptionMessage(nativeError))
        {
            _errorCode = ConvertError(nativeError);
        }

        public LIBRARY_ERROR ErrorCode { get { return _errorCode; } }

        internal static void RaiseIfNotSucceeded(NativePAFError result)
        {
            if (result != NativePAFError.PENLIBRARY_API_OK)
            {
                throw new LibraryException(result);
            }
        }


        /// <summary>
        /// Only the OK, wrong-argument and connection-failure results map to their own codes; every
        /// other native result becomes PAF_UNDEFINED_ERROR, so detail survives only in the message.
        /// </summary>
        private LIBRARY_ERROR ConvertError(NativePAFError errorCode)
        {
            switch (errorCode)
            {
                case NativePAFError.PENLIBRARY_API_OK:
                    return LIBRARY_ERROR.PAF_SUCCESS;

                case NativePAFError.PENLIBRARY_API_WRONG_ARGUMENT:
                    return LIBRARY_ERROR.PAF_INVALIDPARAMETER;

                case NativePAFError.PENLIBRARY_API_CONNECTION_FAILURE:
                    return LIBRARY_ERROR.PAF_COMMUNICATIONERROR;

                default:
                    return LIBRARY_ERROR.PAF_UNDEFINED_ERROR;
            }
        }
    }
}
