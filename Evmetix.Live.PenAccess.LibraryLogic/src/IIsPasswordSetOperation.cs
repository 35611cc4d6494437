namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of reporting its password set status.
    /// </summary>
    internal interface IIsPasswordSetOperation
    {
        /// <summary>
        /// Returns true when the pen is password protected.        
        /// </summary>        
        bool IsPasswordSet();
    }
}
