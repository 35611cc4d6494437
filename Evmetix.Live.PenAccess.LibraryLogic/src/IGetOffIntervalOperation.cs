namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing auto power off interval.
    /// </summary>
    internal interface IGetOffIntervalOperation
    {
        /// <summary>
        /// Gets the minimum interval after which the pen will turn itself off.
        /// </summary>        
        int GetOffInterval();
    }
}
