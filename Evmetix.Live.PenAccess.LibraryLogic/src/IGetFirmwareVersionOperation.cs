namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing firmware version;
    /// </summary>
    internal interface IGetFirmwareVersionOperation
    {
        /// <summary>
        /// Gets firmware version.
        /// </summary>                
        string GetFirmwareVersion();
    }
}
