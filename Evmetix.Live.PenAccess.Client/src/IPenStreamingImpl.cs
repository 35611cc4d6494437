/*
 * Switches live streaming on or off for the pen behind the identity and reads back its current
 * state. Each call goes directly to the native library and throws PenException on failure.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenStreamingImpl : IPenStreaming
    {
        private IPenIdentity _identity;

        public IPenStreamingImpl(IPenIdentity identity)
        {
            _identity = identity;
        }

        public void SetStreamingEnabled(bool enabled)
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenStreamingSetEnabled(_identity.GetNativeHandle(), enabled));
        }

        public bool IsStreamingEnabled()
        {
            bool enabled;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenStreamingIsEnabled(_identity.GetNativeHandle(), out enabled));
            return enabled;
        }

    }
}
