/*
 * Wraps the native archive event calls for a pen: listing items as a string, optionally from a
 * start time, and adding one item by document id and copy number. Each call writes a line to the
 * console and passes the native status to PenException.RaiseIfNotSucceeded before returning.
 */
using Evmetix.Live.PenAccess.Common;
using System;

namespace Evmetix.Live.PenAccess.Client
{
    class IPenArchiveInfoImpl : IPenArchiveInfo
    {
        public IPenArchiveInfoImpl(IPen pen, IPenIdentity identity)
        {            
            _pen = pen;
            _identity = identity;
            _progressCallback = OnProgress;
        }

        public String GetItems()
        {
            Console.WriteLine("GET ARCHIVE ITEMS");
            String itemsPtr;

            // Passes a start time of 0, so this overload makes the same native call as
            // GetItems(0).
            PenException.RaiseIfNotSucceeded(
                InternalCAPI.PenLibraryArchiveEventGetItems(
                    _identity.GetNativeHandle(),
                    0,
                    out itemsPtr));
            return itemsPtr;
        }

        public String GetItems(UInt64 startTime)
        {
            Console.WriteLine("GET ARCHIVE ITEMS = {0}", startTime);
            String itemsPtr;

            PenException.RaiseIfNotSucceeded(
                InternalCAPI.PenLibraryArchiveEventGetItems(
                    _identity.GetNativeHandle(),
                    startTime,
                    out itemsPtr));
            return itemsPtr;
        }

        public Int32 PutItem(String docID, UInt32 copy)
        {
            Console.WriteLine("PUT ITEM: docID = {0}, copy = {1}", docID, copy);
            Int32 success = 0;
            // The returned value is the one written by the native call through its out parameter,
            // separate from the call status checked here.
            PenException.RaiseIfNotSucceeded(
                InternalCAPI.PenLibraryArchiveEventPutItem(
                    _identity.GetNativeHandle(),
                    docID,
                    copy,
                    out success));
            return success;
        }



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
