/*
 * Forwards fingerprint get, put, delete and cancel requests to the native library for the pen
 * behind the shared identity handle, checking each status with PenException.RaiseIfNotSucceeded.
 * Progress percentages are relayed to the owning pen.
 */
namespace Evmetix.Live.PenAccess.Client
{
	using Evmetix.Live.PenAccess.Common;
	using System;

    class IPenFingerPrintImpl : IPenFingerPrint
	{
        private IPenIdentity _identity;
        private InternalCAPI.PenProgressCallback _progressCallback;
        private IPen _pen;

		public IPenFingerPrintImpl(IPen pen, IPenIdentity identity)
		{
            _pen = pen;
			_identity = identity;
	        // The delegate wraps OnProgress and is created once per instance; this field holds it
	        // for the object's lifetime.
	        _progressCallback = new InternalCAPI.PenProgressCallback(this.OnProgress);
		}

		public string FingerGet()
		{
			string result;
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryFingerGet(_identity.GetNativeHandle(), out result));	
			return result;
		}

		public void FingerPut(ulong userID)
		{
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryFingerPut(_identity.GetNativeHandle(), userID));
		}

		public void FingerDel(ulong userID)
		{
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryFingerDel(_identity.GetNativeHandle(), userID));
		}

		public void FingerCancel()
		{
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryFingerCancel(_identity.GetNativeHandle()));
		}

        private void OnProgress(int percent, IntPtr data)
        {
            // Progress reaches the pen only if the pen implements IProgressCallback; otherwise it
            // is dropped. The data pointer is ignored in both cases.
            IProgressCallback progress = _pen as IProgressCallback;
            if (progress != null)
            {
                progress.PenProgressing(percent);
            } 
        }
	}
}
