/*
 * Fetches and removes annotation strokes on a pen through the native library. The fetch returns
 * one data object per item id, either directly or through a callback after running on a task.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    class IPenAnnotStrokesImpl : IPenAnnotStrokes
    {
        public IPenAnnotStrokesImpl(IPen pen, IPenIdentity identity)
        {            
            _pen = pen;
            _identity = identity;
            Console.WriteLine("IPenAnnotStrokesImpl is called");
            // Kept in a field so that the delegate handed to native code stays referenced while
            // this object lives.
            _progressCallback = OnProgress;
        }

        public IPenData[] GetAnnotStrokes()
        {
            IntPtr itemIdsPtr = IntPtr.Zero;
            UInt32 itemCount = 0;

            PenException.RaiseIfNotSucceeded(
                InternalCAPI.PenLibraryGetAnnotStrokes(
                    _identity.GetNativeHandle(),
                    _progressCallback,
                    IntPtr.Zero,
                    out itemIdsPtr,
                    out itemCount));

            // The native call yields a pointer to itemCount 32-bit ids. With a count of 0 the
            // pointer is not read and an empty array is returned, and ids {4, 9} give two
            // PenStrokesDataImpl objects built from 4 and 9, in that order.
            List<PenStrokesDataImpl> retResult = new List<PenStrokesDataImpl>();
            if (itemCount > 0) {
                Int32[] tabItemIds = new Int32[itemCount];
                System.Runtime.InteropServices.Marshal.Copy(itemIdsPtr, tabItemIds, 0, (int)itemCount);
                foreach (Int32 itemid in tabItemIds)
                {
                    retResult.Add( new PenStrokesDataImpl(itemid) );
                }
            }
            return retResult.ToArray();
        }

        public void GetAnnotStrokes(EndGetStrokes callback, object customObject)
        {
            // The result is set only after the strokes are read, so on failure Strokes stays null
            // and CallbackResult carries the exception. Both travel together in GetStrokesResult
            // to the continuation.
            Task.Run<GetStrokesResult>(() =>
            {
                CallbackResult result = null;
                IPenData[] strokeData = null;
                try
                {
                    strokeData = GetAnnotStrokes();
                    result = new CallbackResult();
                }
                catch (Exception e)
                {
                    result = new CallbackResult(e);
                }
                return new GetStrokesResult { Strokes = strokeData, CallbackResult = result };
            }).ContinueWith(res =>
            {
                if(callback != null)
                {
                    callback(res.Result.CallbackResult, _pen, res.Result.Strokes, customObject);
                }
            });
        }

        public void RemoveAnnotStrokes()
        {
            PenException.RaiseIfNotSucceeded(
                InternalCAPI.PenLibraryRemoveAnnotStrokes(
                    _identity.GetNativeHandle()
                    ));

        }

        /// <summary>
        /// Forwards only the percentage, and only when the pen implements IProgressCallback.
        /// </summary>
        private void OnProgress(int percent, IntPtr data)
        {
            IProgressCallback p = _pen as IProgressCallback;
            if (p != null)
                p.PenProgressing(percent);
        }

        private IPenIdentity _identity;
        private InternalCAPI.PenProgressCallback _progressCallback;
        private IPen _pen;
    }
}
