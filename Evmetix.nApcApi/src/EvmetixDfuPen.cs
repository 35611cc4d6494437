/*
 * Wraps one docked pen's native handle for firmware work: switching it between DFU and application
 * mode, downloading a FirmwareFile, aborting, and reading its USB port and hub. Each call passes
 * the handle to the matching ApcApiInternalCAPI function and throws APCException on a failed
 * status. Native download progress arrives in ProgressFunction and is forwarded to subscribers of
 * the Progress event. Disposing takes the pen out of EvmetixDfuPens' static cache before
 * disconnecting it.
 */
using System;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// A pen for use with device firmware upgrades
    /// </summary>
    /// ----------------------------------------------------------------------------
    public class EvmetixDfuPen : EvmetixResource
    {
        /// <summary>
        /// Backing delegate for the Progress event; it stays null until a handler subscribes.
        /// </summary>
        private event DownloadHandler DownloadProgress = null;

        /// <summary>
        /// EvmetixDfuPen constructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        public EvmetixDfuPen(IntPtr penHandle)
        {
            _resourceHandle = penHandle;
        }

        /// <summary>
        /// Sets the pen to device firmware upgrade mode
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetDfuMode()
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetDfuMode(_resourceHandle));
        }

        /// <summary>
        /// Sets the pen to application mode
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void SetApplicationMode()
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcSetApplicationMode(_resourceHandle));
        }

        /// <summary>
        /// Upgrades the pen to the firmware provided
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void DownloadFirmware(FirmwareFile data)
        {
            // The byte count comes from data.Buffer.Length cast to uint. A null data throws
            // NullReferenceException before the native call is made.
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcDfuDownloadFirmware(_resourceHandle, data.Buffer, (uint)data.Buffer.Length, ProgressFunction, IntPtr.Zero));
        }

        /// <summary>
        /// Aborts the current operation
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void Abort()
        {
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcDfuAbort(_resourceHandle));
        }

        /// <summary>
        /// Gets the USB port and hub of the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        public void GetDeviceLocation(out uint usbPort, out uint usbHub)
        {
            // ref arguments must be definitely assigned, so both outputs start at zero before the
            // native call fills them.
            usbPort = 0;
            usbHub = 0;
            APCException.RaiseIfNotSucceeded(ApcApiInternalCAPI.apcGetDeviceLocation(_resourceHandle, ref usbPort, ref usbHub));
        }

        ~EvmetixDfuPen()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the pen
        /// </summary>
        /// ----------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (_resourceHandle != IntPtr.Zero)
            {
                try
                {
                    // Removal comes first so that the shared cache does not keep a pen that is
                    // being disconnected. When EvmetixDfuPens.Dispose is the caller, it has
                    // already removed this pen under the same lock, and Remove then returns false.
                    EvmetixDfuPens.RemovePenFromCache(this);
                    ApcApiInternalCAPI.apcDfuDisconnectPen(ref _resourceHandle);
                    // Zeroing the handle makes later Dispose calls, including a chained finalizer,
                    // skip this block.
                    _resourceHandle = IntPtr.Zero;
                }
                catch { }
            }

            // The base version clears the handle and does nothing further.
            base.Dispose(disposing);
        }

        private void ProgressFunction(int downloadedBytes, int totalBytes, IntPtr param)
        {
            // With no subscribers, native progress reports are dropped.
            if (DownloadProgress != null)
            {
                DownloadProgress(downloadedBytes, totalBytes);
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
                // Locking on the instance serializes adds and removes of handlers.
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
    }
}
