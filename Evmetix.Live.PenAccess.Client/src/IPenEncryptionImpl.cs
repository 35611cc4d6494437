/*
 * Manages the pen's encryption certificate and certificate authenticator through native calls on
 * the handle from the shared IPenIdentity, and checks each native status with
 * PenException.RaiseIfNotSucceeded. The overloads that take wrapper objects unpack them into raw
 * byte arrays and hand off to the byte-array overloads, so only those reach the native library.
 * The signing-key members make no native call.
 */
namespace Evmetix.Live.PenAccess.Client
{
	using System.Security.Cryptography;
	using Evmetix.Live.PenAccess.Common;

	class IPenEncryptionImpl : IPenEncryption
    {
        private IPenIdentity _identity;

        public IPenEncryptionImpl(IPenIdentity identity)
        {
           _identity = identity;
        }

        /// <summary>
        /// Each buffer is passed with its own length. A null buffer throws NullReferenceException
        /// when its Length is read, before the native call runs. The serial number is cast to ulong
        /// for the native call.
        /// </summary>
        public void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature)
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenEncryptionInstallKey(_identity.GetNativeHandle(), 
                                                                                            info.Name, 
                                                                                            (ulong)info.SerialNumber, 
                                                                                            rsaExponentBuffer, 
                                                                                            rsaExponentBuffer.Length,
                                                                                            rsaModulusBuffer,
                                                                                            rsaModulusBuffer.Length,
                                                                                            digitalSignature,
                                                                                            digitalSignature.Length));
        }

        public void InstallCertificate(EvmetixEncryptionCertificate evmetixCertificate)
        {
            // Unpacks the certificate into its info, RSA exponent, modulus and signature, in the
            // order the overload above takes them.
            InstallCertificate(evmetixCertificate.Info, evmetixCertificate.PublicKey.Exponent, evmetixCertificate.PublicKey.Modulus, evmetixCertificate.Signature);
        }

        public CertificateInformation GetCertificateInfo()
        {
            PenEncryptionInfo info = new PenEncryptionInfo();
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenEncryptionGetKeyInfo(_identity.GetNativeHandle(), ref info));
            // Only the name and serial come from the pen. The first constructor argument is fixed
            // at 0, and the native serial is cast back to long.
            return new CertificateInformation(0, info.name, (long)info.serial);
        }

        public void ClearCertificate()
        {
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenEncryptionRemoveKey(_identity.GetNativeHandle()));
        }

        public bool HasSigningKey()
        {
           // Returns false without querying the pen.
           return false;  
        }

        public void InstallSigningKey(RSAParameters key)
        {
        }

        public void ClearSigningKey()
        {
        }

        public bool HasCertificateAuthenticator()
        {
            bool isInstalled = false;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenEncryptionIsCAInstalled(_identity.GetNativeHandle(), out isInstalled));
            return isInstalled;
        }

        public void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator)
        {
            // The old and new authenticators are sent together in one call, each with its length.
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryPenEncryptionInstallCA(_identity.GetNativeHandle(), oldCertificateAuthenticator, oldCertificateAuthenticator.Length, newCertificateAuthenticator, newCertificateAuthenticator.Length));
        }

        public void InstallCertificateAuthenticator(CertificateAuthenticator oldCertificateAuthenticator, CertificateAuthenticator newCertificateAuthenticator)
        {
            InstallCertificateAuthenticator(oldCertificateAuthenticator.BytesValue, newCertificateAuthenticator.BytesValue);
        }
    }
}
