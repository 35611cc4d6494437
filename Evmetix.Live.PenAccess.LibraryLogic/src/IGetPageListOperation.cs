namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Interface that represents page list.
    /// </summary>
    internal interface IGetPageListOperation 
    {
        /// <summary>
        /// Gets page list.
        /// </summary>        
        string[] GetPageList();
    }
}
