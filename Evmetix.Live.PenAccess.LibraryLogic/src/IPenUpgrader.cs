/*
 * Declares a firmware upgrader that checks a firmware package against FwPackageInfo, upgrades a
 * pen with that data, raises progress events and can be aborted.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    using Evmetix.Live.PenAccess.Common;

    internal interface IPenUpgrader
    {
        event ProgressDelegate Progressing;
        
        bool ValidateFirmaware(byte[] firmwareData, ref FwPackageInfo packageInfo);

        BasicPen Upgrade(BasicPen penToUpgrade, byte[] firmwareData);

        void Abort();
    }
}
