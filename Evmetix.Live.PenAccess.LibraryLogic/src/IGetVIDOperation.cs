namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing VID number
    /// </summary>
    internal interface IGetVIDOperation
    {
        /// <summary>
        /// Returns VID
        /// </summary>        
        long GetVID();
    }
}
