namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of clearing its signing key.
    /// </summary>
    internal interface IClearSigningKeyOperation
    {
        /// <summary>
        /// Clears pen signing key.
        /// </summary>        
        void ClearSigningKey();
    }
}
