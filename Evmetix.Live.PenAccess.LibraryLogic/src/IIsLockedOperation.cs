namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Interface that represents whether pen is locked or not.
    /// </summary>
    internal interface IIsLockedOperation  
    {
        /// <summary>
        /// Gets pen lock state.
        /// </summary>
        bool IsLocked();
    }
}
