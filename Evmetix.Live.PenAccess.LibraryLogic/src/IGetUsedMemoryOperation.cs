namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing used memory.
    /// </summary>
    internal interface IGetUsedMemoryOperation
    {
        /// <summary>
        /// Gets used pen memory.
        /// </summary>        
        long GetUsedMemory();
    }
}
