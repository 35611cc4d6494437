namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable to clear its certificate.
    /// </summary>
    internal interface IClearCertificateOperation
    {
        /// <summary>
        /// Clears pen certificate.
        /// </summary>        
        void ClearCertificate();
    }
}
