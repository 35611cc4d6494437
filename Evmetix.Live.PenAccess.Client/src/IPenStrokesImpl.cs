/*
 * Downloads the strokes stored on the pen and removes them, through the native library keyed by
 * the identity's handle. GetStrokes runs synchronously and wraps each entry the library returns in
 * PenStrokesDataImpl. The callback overload runs the same method on a worker task and hands the
 * strokes, or the caught exception, to the caller's EndGetStrokes delegate. Download progress is
 * forwarded to the pen if it implements IProgressCallback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenStrokesImpl : IPenStrokes
    {
        private IPenIdentity _identity;
        private InternalCAPI.PenProgressCallback _progressCallback;
        private IPen _pen;

        public IPenStrokesImpl(IPen pen, IPenIdentity identity)
        {
            _pen = pen;
            _identity = identity;
            // Held in a field so the delegate stays referenced while native code can call it.
            _progressCallback = new InternalCAPI.PenProgressCallback(OnProgress);
        }
        /// <summary>
        /// Get strokes from the pen. The pen will send the strokes if any are available.
        /// </summary>
        /// <returns>Returns an array of IPenData objects </returns>
        /// <exception cref="PenException">Thrown when PEN library returns failure</exception>
        public IPenData[] GetStrokes()
        {
            IntPtr strokesData;
            uint numberOfStrokes;

            PenException.RaiseIfNotSucceeded (InternalCAPI.PenLibraryGetStrokes(_identity.GetNativeHandle(), _progressCallback, IntPtr.Zero, out strokesData, out numberOfStrokes));
            List<PenStrokesDataImpl> strokes = new List<PenStrokesDataImpl>();

            // The library returns numberOfStrokes int entries, and each is wrapped in its own
            // PenStrokesDataImpl. With zero strokes the pointer is not read and an empty array is
            // returned.
            if (numberOfStrokes > 0)
            {
                int[] pointers = new int[numberOfStrokes];
                Marshal.Copy(strokesData, pointers, 0, (int)numberOfStrokes);

                foreach (int pointer in pointers)
                {
                    strokes.Add(new PenStrokesDataImpl(pointer));
                }
            }

            return strokes.ToArray();
        }

        public void GetStrokes(EndGetStrokes callback, object customObject)
        {
            Task.Run(() =>
            {
                CallbackResult cbr = null;
                IPenData[] penDataObjects = null;
                
                // Every exception is caught inside the task and carried in CallbackResult, so
                // reading res.Result in the continuation does not throw.
                try
                {
                    penDataObjects = GetStrokes();
                    cbr = new CallbackResult();
                }
                catch (Exception ex)
                {
                    cbr = new CallbackResult(ex);
                }
                return new GetStrokesResult
                {
                    Strokes = penDataObjects,
                    CallbackResult = cbr,
                };
            }).ContinueWith((res) =>
            {
                // With a null callback the download still runs and its result is discarded.
                if (callback != null)
                {
                    callback(res.Result.CallbackResult, _pen, res.Result.Strokes, customObject);
                }
            });
        }


        /// <summary>
        /// Remove strokes from the pen.
        /// </summary>
        /// <exception cref="PenException">Thrown when PEN library returns failure</exception>
        public void RemoveStrokes()
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryRemoveStrokes(_identity.GetNativeHandle()));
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

    /// <summary>
    /// Carries the strokes and the outcome from the worker task to its continuation. Strokes is
    /// null when the download failed.
    /// </summary>
    internal class GetStrokesResult
    {
        public CallbackResult CallbackResult { get; set; }
        public IPenData[] Strokes { get; set; }
    }
}
