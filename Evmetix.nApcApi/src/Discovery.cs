/*
 * Wraps a native discovery handle and exposes the device's vendor and product IDs and pen serial.
 * It can also open a EvmetixPen connection. The object owns the handle and frees it through
 * apcFreeDiscoveryHandle once, on Dispose or finalization.
 */
using System;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.nApcApi
{
    public class Discovery : EvmetixResource, IPenDiscoverable
    {
        public Discovery(IntPtr discoveryHandle)
        {
            _resourceHandle = discoveryHandle;
        }

        public DeviceInfo getDeviceInfo()
        {
            UInt16 vid = 0;
            UInt16 pid = 0;

            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcGetDeviceVidAndPid(_resourceHandle, ref vid, ref pid));

            return new DeviceInfo(vid, pid);
        }

        public string GetSerial()
        {
            IntPtr penSerialPtr = IntPtr.Zero;

            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcGetDevicePenSerial(_resourceHandle, ref penSerialPtr));

            // Copy before free: the string pointer belongs to native code until apcFreeString
            // releases it.
            string penSerial = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(penSerialPtr);

            ApcApiInternalCAPI.apcFreeString(ref penSerialPtr);

            return penSerial;
        }

        public IPen ConnectPen()
        {
            IntPtr penPtr = IntPtr.Zero;

            APCException.RaiseIfNotSucceeded(
                ApcApiInternalCAPI.apcConnectPen(_resourceHandle, ref penPtr)
                );

            // Unlike the DFU path, the new pen is returned without being cached.
            return new EvmetixPen(penPtr);
        }

        ~Discovery()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (_resourceHandle != IntPtr.Zero)
            {
                ApcApiInternalCAPI.apcFreeDiscoveryHandle(ref _resourceHandle);
                // Zeroing stops a second free from the finalizer after an explicit Dispose.
                _resourceHandle = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }

    }
}
