namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of outputing whether it has a certificate authenticator
    /// </summary>
    internal interface IHasCertificateAuthenticatorOperation
    {
        /// <summary>
        /// Gets whether pen has a certificate authenticator
        /// </summary>
        bool HasCertificateAuthenticator();
    }
}
