namespace Evmetix.Live.PenAccess.Client
{
	using Evmetix.Live.PenAccess.Common;

    class IPenPairingImpl : IPenPairing
    {
        public void SetDiscoverable(DiscoveryInfo discoveryInfo)
        {
            // Not supported on windows platforms
        }

        public void DeleteDiscoveryInfo(string associatedBtAddress)
        {
            // Not supported on windows platforms
        }
    }
}
