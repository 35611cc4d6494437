/*
 * Switches the pen into PG mode with one native call on the shared identity handle, checking the
 * status with PenException.RaiseIfNotSucceeded.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    class IPenPGModeImpl : IPenPGMode
    {
        private IPenIdentity _identity;

        public IPenPGModeImpl(IPenIdentity identity)
        {
            _identity = identity;
        }

        public void EnablePGMode()
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenEnablePGMode(_identity.GetNativeHandle()));
        }
    }
}
