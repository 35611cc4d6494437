using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of certificate installation.
    /// </summary>
    internal interface IInstallCertificateOperation {

        /// <summary>
        /// Installs certificate.
        /// </summary>
        /// <param name="info">pen certificate information</param>
        /// <param name="rsaExponentBuffer">RSA exponent</param>
        /// <param name="rsaModulusBuffer">RSA modulus</param>
        /// <param name="digitalSignature">digital signature</param>
        void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature);
    }
}
