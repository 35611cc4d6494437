/*
 * Exception carrying a PEN_ERROR code. A code passed in directly takes its message from the enum
 * Description. A native result takes the native error text and is mapped to PEN_ERROR by using its
 * number as an index into _errors.
 */
using System;

namespace Evmetix.Live.PenAccess.Common
{
    public class PenException : PafException
    {
        /// <summary>
        /// Counts NativePAFError's declared members; native numbers from here up are not looked up
        /// in _errors.
        /// </summary>
        protected static readonly int _numOfErrors = Enum.GetValues(typeof(NativePAFError)).Length;

        /// <summary>
        /// Position matters: entry n is the PEN_ERROR for native value n, so reordering shifts
        /// every mapping after it.
        /// </summary>
        private static readonly PEN_ERROR[] _errors =
            {
                PEN_ERROR.PAF_SUCCESS
                , PEN_ERROR.PAF_INVALIDPARAMETER
                , PEN_ERROR.PAF_FAIL
                , PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED
                , PEN_ERROR.PAF_PENTIMEOUT
                , PEN_ERROR.PAF_PENNOTCONNECTED
                , PEN_ERROR.PAF_PEN_TEMPORARY_BLOCKED
                , PEN_ERROR.PAF_PENACCESSDENIED
                , PEN_ERROR.PAF_OBJECT_REFUSED_BY_PEN
                , PEN_ERROR.PAF_OBJECT_NOT_FOUND
            };

        private PEN_ERROR _errorCode;

        internal PenException(PEN_ERROR errorCode) : base(ErrorUtil.GetDescription(errorCode))
        {
            _errorCode = errorCode;
        }

        internal PenException(NativePAFError nativeError) : base(PafException.GetExceptionMessage(nativeError))
        {
            int nativeInt = (int)nativeError;
            // Native value 1 yields _errors[1], PAF_INVALIDPARAMETER; values at or above
            // _numOfErrors become PAF_UNDEFINED_ERROR.
            _errorCode = nativeInt >= _numOfErrors ? PEN_ERROR.PAF_UNDEFINED_ERROR : _errors[nativeInt];
        }

        public PEN_ERROR ErrorCode { get { return _errorCode; } }


        internal static void RaiseIfNotSucceeded(NativePAFError result)
        {
            if (result != NativePAFError.PENLIBRARY_API_OK)
            {
                throw new PenException(result);
            }
        }
    }
}
