/*
 * Wraps a native DFU discovery handle so callers can read its mode, vendor and product IDs, pen
 * serial and USB port and hub, and connect to the pen. Each query passes the stored handle to the
 * native API and turns a failing status into an exception. A connected pen is handed to
 * EvmetixDfuPens.AddPenToCache before it is returned. The handle is freed at most once, on
 * Dispose or finalization.
 */
using System;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.nApcApi
{
    public class DfuDiscovery : EvmetixResource
    {
        public DfuDiscovery(IntPtr discoveryHandle)
        {
            _resourceHandle = discoveryHandle;
        }

        public bool GetMode()
        {
            bool mode = false;

            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcDfuGetMode(_resourceHandle, ref mode));

            return mode;
        }

        public DeviceInfo getDeviceInfo()
        {
            UInt16 vid = 0;
            UInt16 pid = 0;

            APCException.RaiseIfNotSucceeded(
            ApcApiInternalCAPI.apcGetDfuDeviceVidAndPid(_resourceHandle, ref vid, ref pid));

            return new DeviceInfo(vid, pid);
        }

        public string GetDevicePenSerial()
        {
            // Native code allocates the serial; it is copied with PtrToStringAnsi before
            // apcFreeString releases it.
            IntPtr penSerialPtr = IntPtr.Zero;

            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcGetDfuDevicePenSerial(_resourceHandle, ref penSerialPtr));

            string penSerial = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(penSerialPtr);

            ApcApiInternalCAPI.apcFreeString(ref penSerialPtr);

            return penSerial;
        }

        public EvmetixDfuPen ConnectPen()
        {
            IntPtr penPtr = IntPtr.Zero;

            // On a failing status the exception is thrown before a wrapper is built, so nothing
            // reaches the cache.
            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcDfuConnectPen(ref penPtr, _resourceHandle)
                );

            EvmetixDfuPen EvmetixDfuPen = new EvmetixDfuPen(penPtr);

            EvmetixDfuPens.AddPenToCache(EvmetixDfuPen);

            return EvmetixDfuPen;
        }

        public void GetDeviceLocation(out uint usbPort, out uint usbHub)
        {
            // C# requires out parameters to be assigned before they can be passed by ref to the
            // native call.
            usbPort = 0;
            usbHub = 0;

            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcGetDiscoveryLocation(_resourceHandle, ref usbPort, ref usbHub)
                );
        }

        ~DfuDiscovery()
        {
            Dispose(false);
        }
        protected override void Dispose(bool disposing)
        {
            if (_resourceHandle != IntPtr.Zero)
            {
                ApcApiInternalCAPI.apcFreeDfuDiscoveryHandle(ref _resourceHandle);
                // Zeroing after the free makes a later Dispose or the finalizer skip the call, so
                // the handle is released only once.
                _resourceHandle = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }
    }
}
