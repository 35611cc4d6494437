/*
 * Reads the pen's pattern license and its fields (license string, pen ID, expiration, duration and
 * signature) through separate native calls on the shared identity handle. Nothing is cached, so
 * each getter queries the pen every time. Each native status is checked by
 * PenException.RaiseIfNotSucceeded before the value is returned.
 */
namespace Evmetix.Live.PenAccess.Client
{
    using Evmetix.Live.PenAccess.Common;

    class IPenPatternLicenseImpl : IPenPatternLicense
    {
        private IPenIdentity _identity;

        public IPenPatternLicenseImpl(IPenIdentity identity)
        {
            _identity = identity;
        }

        public string GetPatternLicense()
        {
            string license=string.Empty;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPatlicGetPatlic(_identity.GetNativeHandle(), out license));
            return license;
        }

        public ulong GetPenId()
        {
            ulong penId;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPatlicGetPenid(_identity.GetNativeHandle(), out penId));
            return penId;
        }

        public ulong GetExpiration()
        {
            ulong expiration;
            // Expiration and duration are returned as raw unsigned 64-bit values; no unit
            // conversion happens here.
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPatlicGetExpiration(_identity.GetNativeHandle(), out expiration));
            return expiration;
        }

        public ulong GetDuration()
        {
            ulong duration;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPatlicGetDuration(_identity.GetNativeHandle(), out duration));
            return duration;
        }

        public string GetSignature()
        {
            string signature;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPatlicGetSignature(_identity.GetNativeHandle(), out signature));
            return signature;
        }
    }
}
