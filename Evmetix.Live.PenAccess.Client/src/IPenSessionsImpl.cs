/*
 * Lists, downloads and deletes sessions stored on the pen through the native library. Session
 * names are passed as UTF-8 buffers that are freed in finally blocks. Downloads report progress
 * through OnProgress, which forwards percentages to the owning pen when it implements
 * IProgressCallback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenSessionsImpl : IPenSessions
    {
        private IPenIdentity _identity;
        private InternalCAPI.PenProgressCallback _progressCallback;
        private IPen _pen;

        public IPenSessionsImpl(IPen pen, IPenIdentity identity)
        {
            _pen = pen;
            _identity = identity;
            // The delegate is kept in a field so it stays referenced for as long as native code
            // may call it during a transfer.
            _progressCallback = new InternalCAPI.PenProgressCallback(OnProgress);
        }

        public byte[] GetSessionBytes(string sessionName)
        {
            IntPtr sessionNamePtr = IntPtr.Zero;
            try
            {
                sessionNamePtr = Util.StringToUtf8Native(sessionName);
                IntPtr sessionDataPtr; uint sessionDataSize;
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenSessionsGetBytes(_identity.GetNativeHandle(), sessionNamePtr, out sessionDataPtr, out sessionDataSize, _progressCallback, IntPtr.Zero));

                // The library returns its own buffer and size. The bytes are copied into a managed
                // array, and the native buffer is handed back with PenLibraryFreeArray before
                // returning.
                var data = new byte[sessionDataSize];
                Marshal.Copy(sessionDataPtr, data, 0, (int)sessionDataSize);
                InternalCAPI.PenLibraryFreeArray(sessionDataPtr);
                return data;
            }
            finally
            {
                if (sessionNamePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(sessionNamePtr);
                }
            }
        }

        public string[] GetSessionNames()
        {
            List<string> sessionNames = new List<string>();
            IntPtr result = IntPtr.Zero;
            uint size = 0;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenSessionsGetNames(_identity.GetNativeHandle(), out result, out size));
            // The result is an array of size string pointers. Each string is read without freeing
            // it, and the whole block is released afterwards by PenLibraryFreeSessionNames, so
            // every string must be read first.
            IntPtr[] pointers = new IntPtr[size];
            Marshal.Copy(result, pointers, 0, (int)size);
            for (int i = 0; i < size; i++)
            {
               sessionNames.Add(Util.ExtractStringWithoutFree(pointers[i]));
            }
            InternalCAPI.PenLibraryFreeSessionNames(result);
            return sessionNames.ToArray();
        }

        public void RemoveSession(string sessionName)
        {
            IntPtr sessionNamePtr = IntPtr.Zero;
            try
            {
                sessionNamePtr = Util.StringToUtf8Native(sessionName);
                PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenSessionsRemove(_identity.GetNativeHandle(), sessionNamePtr));
            }
            finally
            {
                if (sessionNamePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(sessionNamePtr);
                }
            }
        }

        /// <summary>
        /// The data argument is ignored. When the pen does not implement IProgressCallback, the
        /// progress is dropped.
        /// </summary>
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
