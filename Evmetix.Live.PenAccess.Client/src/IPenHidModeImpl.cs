/*
 * Reads and sets the pen's HID mode for one associated host Bluetooth address, through native
 * calls on the shared identity handle.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    class IPenHidModeImpl : IPenHidMode
    {
        private IPenIdentity _identity;

        public IPenHidModeImpl(IPenIdentity identity)
        {
            _identity = identity;
        }

        public PenHidMode GetMode(string associatedBtAddress)
        {
            PenHidMode mode;
            // HostBTAddress.ToUlong converts the address string, and the result is then cast to
            // long, the type the native call takes; SetMode converts it the same way.
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetHIDMode(_identity.GetNativeHandle(), (long)HostBTAddress.ToUlong(associatedBtAddress), out mode));
            return mode;
        }

        public void SetMode(PenHidMode mode, string associatedBtAddress)
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibrarySetHIDMode(_identity.GetNativeHandle(), (long)HostBTAddress.ToUlong(associatedBtAddress), mode));
        }
    }
}
