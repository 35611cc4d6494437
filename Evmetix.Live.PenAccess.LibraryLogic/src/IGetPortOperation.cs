namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable outputing its port number.
    /// </summary>
    internal interface IGetPortOperation
    {
        /// <summary>
        /// Gets port number.
        /// </summary>        
        uint GetPort();
    }
}
