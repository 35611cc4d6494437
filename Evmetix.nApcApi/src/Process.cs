/*
 * Declares delegate types for DFU discovery notifications and firmware download progress.
 */
using Evmetix.GenericPenInterfaces;

namespace Evmetix.nApcApi
{
    #region APCDelegate Declarations
    public delegate void DfuDiscoveryHandler(DfuDiscovery discovery);
    public delegate void DownloadHandler(int downloadedBytes, int totalBytes);
    #endregion
}
