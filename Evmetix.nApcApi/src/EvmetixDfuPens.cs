/*
 * Owns the native DFU session. The constructor calls apcDfuInitialize with static attach and
 * detach delegates, and Dispose disconnects every cached EvmetixDfuPen and then calls apcDfuExit.
 * When the native layer reports a docked pen, AttachFunction wraps it in a DfuDiscovery, appends
 * it to the static list and raises PenConnected. DetachFunction finds the matching entry, raises
 * PenDisconnected and removes it. DownloadFirmware sends one image to several pens at once by
 * copying their handles into unmanaged memory. The lists and the connect events are static, so
 * every instance shares them.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// Collection of pens used for device firmware upgrades
    /// </summary>
    /// ----------------------------------------------------------------------------
    public class EvmetixDfuPens : IDisposable
    {
        #region Private fields

        // --------------------------------------------------
        //      Global Functions:
        //      apcDfuInitialize()                       // Initialize APC API
        //      apcDfuExit()                             // Close APC DFU API
        //      apcDfuDisconnectPen()                    // Disconnect the pen
        //      apcDfuAbort()                            // Abort current operation
        //
        //      Pen API:
        //      apcDfuDownloadFirmware()                 // Download firmware to pen
        //      apcDfuDownloadMultipleFirmware()         // Download firmware to multiple pens
        //      
        //      apcSetDfuMode()                          // Set the Pen to DFU mode
        //      apcSetApplicationMode()                  // Set the Pen to Application mode
        //
        //      apcGetDeviceLocation                     // Get the USB port of the Pen
        // 
        // --------------------------------------------------

        // currently inserted discoveries
        private static List<DfuDiscovery> _connectedDiscoveries;
        // pens that are currently known by the api
        private static List<EvmetixDfuPen> _connectedPens;

        /// <summary>
        /// Static backing delegates for PenConnected and PenDisconnected, invoked from the native
        /// attach and detach callbacks.
        /// </summary>
        private static DfuDiscoveryHandler _penConnected = null;
        private static DfuDiscoveryHandler _penDisconnected = null;
        /// <summary>
        /// Per-instance progress subscribers for multi-pen downloads started through this object.
        /// </summary>
        private event DownloadHandler DownloadProgress = null;

        #endregion Private fields

        /// <summary>
        /// EvmetixDfuPens constructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        public EvmetixDfuPens()
        {
            // The lists are static, so constructing a second instance replaces the ones the first
            // instance was using. They must exist before initialization, because AttachFunction
            // appends to _connectedDiscoveries whenever the native layer reports a docked pen.
            _connectedDiscoveries = new List<DfuDiscovery>();
            _connectedPens = new List<EvmetixDfuPen>();

            // The attach and detach delegates are static fields, and static initializers run
            // before the constructor, so both delegates exist when they are handed to native code
            // here.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcDfuInitialize(ptrAttach, ptrDetach, IntPtr.Zero));
        }

        /// <summary>
        /// EvmetixDfuPens destructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        ~EvmetixDfuPens()
        {
            // The finalizer still disposes cached pens and calls apcDfuExit, through the same
            // Dispose(false) path.
            Dispose(false);
        }

        /// <summary>
        /// Gets a list of recently discovered pens that are docked
        /// </summary>
        /// ----------------------------------------------------------------------------
        public List<DfuDiscovery> GetDockedDiscoveries()
        {
            // Returns the live static list rather than a copy, so what the caller holds changes as
            // pens attach and detach.
            return _connectedDiscoveries;
        }

        internal static void AddPenToCache(EvmetixDfuPen pen)
        {
            // Locks the list itself; Dispose takes the same lock while it empties the cache.
            lock (_connectedPens)
            {
                _connectedPens.Add(pen);
            }
        }

        internal static void RemovePenFromCache(EvmetixDfuPen pen)
        {
            lock (_connectedPens)
            {
                _connectedPens.Remove(pen);
            }
        }

        /// <summary>
        /// Upgrades pen(s) to the firmware provided
        /// </summary>
        /// ----------------------------------------------------------------------------
        public int[] DownloadFirmware(EvmetixDfuPen[] pens, FirmwareFile data)
        {
            // A null pens array, a null data argument and an empty pens array are all rejected
            // here. A null element is not checked and fails later, when its ResourceHandle is
            // read.
            if (pens == null || data == null ||
                pens.Length == 0)
            {
                throw new ArgumentException();
            }

            // The pointer size is 4 bytes in a 32-bit process and 8 in a 64-bit one. Three pens
            // therefore need a 12- or 24-byte handle block, and the results block needs 4 bytes
            // per pen, 12 in either case.
            int penPtrSize = Marshal.SizeOf(typeof(IntPtr));

            // The arguments must use native memory blocks because the default marshalling
            // does not work as the bounds can not be determined
            IntPtr nativePens = Marshal.AllocHGlobal(pens.Length * Marshal.SizeOf(typeof(IntPtr)));
            IntPtr nativeResults = Marshal.AllocHGlobal(pens.Length * Marshal.SizeOf(typeof(int)));
            for (int i = 0; i < pens.Length; i++)
            {
                // Each handle is written at offset i times the pointer size, so the native side
                // sees a C array of handles in the same order as pens.
                Marshal.WriteIntPtr(nativePens, i * penPtrSize, pens[i].ResourceHandle);
            }

            // Each pen's outcome lands in nativeResults at that pen's index. Progress is reported
            // through this instance's ProgressFunction and its Progress event.
            ApcApiInternalCAPI.apcDfuDownloadMultipleFirmware(
                        nativePens, pens.Length,
                        data.Buffer, (uint)data.Buffer.Length,
                        ProgressFunction, 
                        IntPtr.Zero,
                        nativeResults);

            // Copy to array
            int[] results = new int[pens.Length];
            for (int i = 0; i < pens.Length; i++)
            {
                // Marshal.Copy moves all pens.Length ints from nativeResults into results in one
                // call.
                Marshal.Copy(nativeResults, results, 0, pens.Length);
            }

            // Both unmanaged blocks are freed once the results have been copied into the managed
            // array that is returned.
            Marshal.FreeHGlobal(nativePens);
            Marshal.FreeHGlobal(nativeResults);

            return results;
        }


        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the EvmetixDfuPens
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Keeping the attach and detach delegates in static fields keeps them reachable for as
        /// long as the type is loaded. Without that, the garbage collector could reclaim delegates
        /// whose function pointers native code still calls.
        /// </summary>
        private static ApcApiInternalCAPI.DfuApcAttachFunc ptrAttach = new ApcApiInternalCAPI.DfuApcAttachFunc(AttachFunction);
        private static ApcApiInternalCAPI.DfuApcDetachFunc ptrDetach = new ApcApiInternalCAPI.DfuApcDetachFunc(DetachFunction);

        /// <summary>
        /// Releases all functionality of the EvmetixDfuPens
        /// </summary>
        /// ----------------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            if (_connectedPens != null)
            {
                lock (_connectedPens)
                {
                    // Walks backwards so that RemoveAt does not shift entries still to be visited.
                    // Each pen leaves the list before its Dispose runs. That Dispose calls
                    // RemovePenFromCache, which re-enters this lock on the same thread (Monitor
                    // locks are reentrant) and finds nothing to remove. A failure on one pen is
                    // swallowed, so the rest are still processed.
                    for (int i = _connectedPens.Count; i > 0; i--)
                    {
                        try
                        {
                            EvmetixDfuPen pen = _connectedPens[i - 1];
                            _connectedPens.RemoveAt(i - 1);
                            pen.Dispose();
                        }
                        catch { }
                    }
                    // Clear empties the list in case any entry remains after the loop.
                    _connectedPens.Clear();
                }
            }

            try
            {
                // apcDfuExit runs even when no pens were cached. Its failure is swallowed so that
                // disposal and finalization do not throw.
                APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcDfuExit());
            }
            catch
            {
                // Do nothing
            }
        }
    
        private static void AttachFunction(IntPtr discovery, IntPtr param)
        {
            // Each attach creates a new wrapper and appends it to the shared list before
            // PenConnected handlers receive that same object, so they can already find it in
            // GetDockedDiscoveries.
            DfuDiscovery docked = new DfuDiscovery(discovery);
            _connectedDiscoveries.Add(docked);
            if (_penConnected != null)
            {
                _penConnected(docked);
            }
        }

        private static void DetachFunction(IntPtr discovery, IntPtr param)
        {
            DfuDiscovery removedDiscovery = null;
            List<DfuDiscovery> removedDiscoveries = new List<DfuDiscovery>();
            // One pass both collects stale entries whose handle is zero and stops at the first
            // entry matching discovery, so stale entries after the match stay for a later detach.
            // Example: with entries [zero, A, zero], detaching A removes the first zero entry and
            // A, and keeps the last zero entry.
            foreach (DfuDiscovery curDiscovery in _connectedDiscoveries)
            {
                if (curDiscovery.ResourceHandle == IntPtr.Zero)
                {
                    // Use zero as sentinel to indicate an obsolete discovery, used when
                    // a pen has been powered off without being undocked.
                    removedDiscoveries.Add(curDiscovery);
                }
                else if (curDiscovery.ResourceHandle == discovery)
                {
                    removedDiscovery = curDiscovery;
                    break;
                }
            }
            foreach (DfuDiscovery item in removedDiscoveries)
            {
                _connectedDiscoveries.Remove(item);
            }
            // When no entry matches, a new DfuDiscovery wraps the handle so that PenDisconnected
            // handlers still receive a non-null object. The Remove below then finds nothing.
            if (removedDiscovery == null)
            {
                removedDiscovery = new DfuDiscovery(discovery);
            }

            if (_penDisconnected != null)
            {
                _penDisconnected(removedDiscovery);
            }

            // Removal happens after the handlers run, so during PenDisconnected the discovery is
            // still in the list returned by GetDockedDiscoveries.
            _connectedDiscoveries.Remove(removedDiscovery);
        }
        #endregion Private fields

        #region API Methods

        /// <summary>
        /// Registers the callback function to handle pen connected events 
        /// </summary>
        /// <remarks>
        /// Callback void ApcPenCallback(IntPtr resourceHandle, IntPtr param)
        /// resourceHandle: The discovered pen
        /// param: Callback uses NULL as param
        /// </remarks>
        /// ----------------------------------------------------------------------------
        public static event DfuDiscoveryHandler PenConnected
        {
            add
            {
                // Static events have no instance to lock on, so the accessors lock on the type
                // object.
                lock (typeof(EvmetixDfuPens))
                {
                    EvmetixDfuPens._penConnected += value;
                }
            }
            remove
            {
                lock (typeof(EvmetixDfuPens))
                {
                    EvmetixDfuPens._penConnected -= value;
                }
            }
        }
        
        /// <summary>
        /// Registers the callback function to handle pen disconnected events 
        /// </summary>
        /// <remarks>
        /// Callback void ApcPenCallback(IntPtr resourceHandle, IntPtr param)
        /// resourceHandle: The discovered pen
        /// param: Callback uses NULL as param
        /// </remarks>
        /// ----------------------------------------------------------------------------
        public static event DfuDiscoveryHandler PenDisconnected
        {
            add
            {
                lock (typeof(EvmetixDfuPens))
                {
                    EvmetixDfuPens._penDisconnected += value;
                }
            }
            remove
            {
                lock (typeof(EvmetixDfuPens))
                {
                    EvmetixDfuPens._penDisconnected -= value;
                }
            }
        }

        /// <summary>
        /// Registers the callback function to handle firmware upgrade progress
        /// </summary>
        /// ----------------------------------------------------------------------------
        public event DownloadHandler Progress
        {
            add
            {
                // Locking on the instance serializes adds and removes of progress handlers.
                lock (this)
                {
                    DownloadProgress += value;
                }
            }
            remove
            {
                lock (this)
                {
                    DownloadProgress -= value;
                }
            }
        }

        private void ProgressFunction(int downloadedBytes, int totalBytes, IntPtr param)
        {
            // Progress reports are dropped when no handler is attached.
            if (DownloadProgress != null)
            {
                DownloadProgress(downloadedBytes, totalBytes);
            }
        }

        #endregion API Methods
    }
}
