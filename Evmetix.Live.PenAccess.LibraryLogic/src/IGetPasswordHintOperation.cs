namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing password hint.
    /// </summary>
    internal interface IGetPasswordHintOperation
    {
        /// <summary>
        /// Gets password hint text.
        /// </summary>        
        string GetPasswordHint();
    }
}
