/*
 * Passes stream-with-feature settings for one pen straight to the native library. There is one
 * overload for each settings struct, PenStreamWithFeatureInfo and PenStreamWithFeatureInfo2. A
 * failed native call throws PenException, and nothing is cached here.
 */
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenStreamWithFeatureImpl : IPenStreamWithFeature
    {
        private IPenIdentity _identity;

        public IPenStreamWithFeatureImpl(IPenIdentity identity)
        {
            _identity = identity;
        }

        public void SetStreamFeaturesSettings(Evmetix.Live.PenAccess.Common.PenStreamWithFeatureInfo settings)
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenStreamWithFeatureSetSettings(_identity.GetNativeHandle(), settings));
        }

        public void SetStreamFeaturesSettings(Evmetix.Live.PenAccess.Common.PenStreamWithFeatureInfo2 settings)
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenStreamWithFeatureSetSettings2(_identity.GetNativeHandle(), settings));
        }
    }
}
