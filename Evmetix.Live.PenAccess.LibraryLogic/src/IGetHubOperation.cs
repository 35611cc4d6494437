namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing HUB number.
    /// </summary>
    internal interface IGetHubOperation
    {
        /// <summary>
        /// Gets hub number.
        /// </summary>        
        uint GetHub();
    }
}
