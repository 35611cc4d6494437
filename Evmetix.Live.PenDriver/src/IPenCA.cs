using System.Security.Cryptography;
using Evmetix.Live.Common.Json.Ares;
using Evmetix.Live.PenDriver.Emulator;
using Evmetix.Logging;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Interface for certificate authenticator
    /// </summary>
    public interface IPenCA
    {
        /// <summary>
        /// Installs certificateauthenticator
        /// </summary>
        /// <param name="oldCertificateAuthenticator">old certificate authenticator</param>
        /// <param name="newCertificateAuthenticator">new certificate authenticator</param> 
        void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator);
    }
}
