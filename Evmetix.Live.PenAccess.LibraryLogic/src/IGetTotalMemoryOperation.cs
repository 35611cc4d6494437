namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing total memory.
    /// </summary>
    internal interface IGetTotalMemoryOperation
    {
        /// <summary>
        /// Gets total pen memory.
        /// </summary>        
        long GetTotalMemory();
    }
}
