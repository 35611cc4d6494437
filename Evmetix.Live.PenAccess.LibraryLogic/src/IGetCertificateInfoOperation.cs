using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing certificate information.
    /// </summary>
    internal interface IGetCertificateInfoOperation 
    {
        /// <summary>
        /// Reads pen certificate information.
        /// </summary>
        /// <returns>pen certificate information represented in the public API format</returns>
        CertificateInformation GetCertificateInfo();
    }
}
