/*
 * Reports the pen's total and used memory from native calls on the shared identity handle.
 */
namespace Evmetix.Live.PenAccess.Client
{
	using Evmetix.Live.PenAccess.Common;

    class IPenMemoryImpl : IPenMemory
    {
        private IPenIdentity _identity;

        public IPenMemoryImpl(IPenIdentity identity)
        {
            _identity = identity;
        }

        public long GetTotalMemory()
        {
            uint totalMemory = 0;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetTotalMemory(_identity.GetNativeHandle(), out totalMemory));
            // The native value is an unsigned 32-bit count widened to long, so it is never
            // negative; GetUsedMemory does the same.
            return totalMemory;
        }

        public long GetUsedMemory()
        {
            uint usedMemory = 0;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetUsedMemory(_identity.GetNativeHandle(), out usedMemory));
            return usedMemory;
        }
    }
}
