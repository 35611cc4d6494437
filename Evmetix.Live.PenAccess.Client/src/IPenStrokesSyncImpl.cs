/*
 * Reads strokes from the pen by range. GetStrokesSyncRange asks the native library for a start and
 * an end bound, and SyncStrokes downloads the data between two long bounds as raw bytes. The
 * library's buffer is copied into a managed array, released with PenLibraryFreeArray and returned
 * wrapped in BytesDataImpl. Progress is forwarded to the pen when it implements IProgressCallback.
 */
using System;
using System.Runtime.InteropServices;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenStrokesSyncImpl : IPenStrokesSync
    {
        private IPenIdentity _identity;
        private InternalCAPI.PenProgressCallback _progressCallback;
        private IPen _pen;

        public IPenStrokesSyncImpl(IPen pen, IPenIdentity identity)
        {
            _pen = pen;
            _identity = identity;
            _progressCallback = new InternalCAPI.PenProgressCallback(OnProgress);
        }

        public void GetStrokesSyncRange(out long rangeStart, out long rangeEnd)
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenStrokesSyncGetRange(_identity.GetNativeHandle(), out rangeStart, out rangeEnd));
        }

        public IPenData SyncStrokes(long rangeStart, long rangeEnd)
        {
            IntPtr sessionDataPtr;
            uint sessionDataSize;
            
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenStrokesSyncReadData(_identity.GetNativeHandle(), rangeStart, rangeEnd, out sessionDataPtr, out sessionDataSize, _progressCallback, IntPtr.Zero));

            // The copy must finish before PenLibraryFreeArray runs, since the managed array is all
            // that remains of the native buffer.
            byte[] data = new byte[sessionDataSize];
            Marshal.Copy(sessionDataPtr, data, 0, (int)sessionDataSize);
            InternalCAPI.PenLibraryFreeArray(sessionDataPtr);
            return new BytesDataImpl(data);
        }

        private void OnProgress(int percent, IntPtr data)
        {
            var callback = _pen as IProgressCallback;
            if (callback != null)
            {
                callback.PenProgressing(percent);
            }
        }
    }
}
