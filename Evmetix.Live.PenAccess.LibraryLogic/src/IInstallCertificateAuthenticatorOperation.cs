namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of certificate authenticator installation.
    /// </summary>
    internal interface IInstallCertificateAuthenticatorOperation 
    {
        /// <summary>
        /// Installs certificate authenticator.
        /// </summary>
        /// <param name="oldCertificateAuthenticator">old certificate authenticator</param>
        /// <param name="newCertificateAuthenticator">new certificate authenticator</param>
        void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator);
    }
}
