namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Firmware upgrade interface, bin file
    /// </summary>
    public interface IPenFwBin
    {
        /// <summary>
        /// Firmware update from a .bin file.
        /// </summary>
        /// <returns>FirmwareUpgrader</returns>
        FirmwareUpgrader FirmwareUpgrader();   
    }
}
