/*
 * Reports a pen's error state from the native library. It attempts recovery by reading a file from
 * the pen through the low-level interface, then reports the state again.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    class IErrorPenImpl : IErrorPen
    {
        public IErrorPenImpl(IPen pen, IPenIdentity identity)
        {
            _pen = pen;
            _identity = identity;
        }

        public PEN_ERROR GetError()
        {
            int penErrorState;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetErrorState(_identity.GetNativeHandle(), out penErrorState));

            // Any nonzero native state maps to DECRYPTION_FAILED, and only 0 counts as success.
            if (penErrorState != 0)
            {
                return PEN_ERROR.DECRYPTION_FAILED;
            }
            return PEN_ERROR.PAF_SUCCESS;
        }

        public ulong GetPenSpecificError()
        {
            int penErrorState;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetErrorState(_identity.GetNativeHandle(), out penErrorState));
            // Casting a negative state wraps around, so -1 is returned as 18446744073709551615.
            return (ulong)penErrorState;
        }

        public PEN_ERROR Recover()
        {
            ILowLevelPen lowLevelPen = _pen as ILowLevelPen;
            if (lowLevelPen == null)
            {
                return PEN_ERROR.PAF_FAIL;
            }

            // The fetched stream is discarded and any failure is only logged, so the result
            // depends solely on the error state read afterwards.
            try
            {
                lowLevelPen.Get("info.json");
            }
            catch (System.Exception exc)
            {
                PAFLogger.Error("Failed to recover pen by getting info.json", exc);
            }
            return this.GetError();
        }
        

        private IPenIdentity _identity;
        private IPen _pen;
    }
}
