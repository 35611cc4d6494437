namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing battery status.
    /// </summary>
    internal interface IGetBatteryStatusOperation
    {
        /// <summary>
        /// Battery level in number between 0 and 10.        
        /// </summary>
        int GetBatteryStatus();
    }
}
