using System.Text;

namespace Evmetix.GenericPenInterfaces
{
    /// <class>
    /// Structure that represents info of a certificate
    /// </class>
    public class CertificateInfo
	{
		/// <summary>
        /// Tells about the certificates format version.
        /// </summary>
		public short FormatVersion;
		 
        /// <summary>
        /// The certificates name.
        /// </summary>
		public string Name;
		
        /// <summary>
        /// The certificates serial number.
        /// </summary>
		public long SerialNumber;
		
        /// <summary>
        /// Constructs an instance of CertificateInfo with the given parameters.
        /// </summary>
        /// <param name="formatVersion">The certificates format version</param>
        /// <param name="name">The certificates name</param>
        /// <param name="serialNumber">The certificates serial number</param>
		public CertificateInfo(short formatVersion, string name, long serialNumber)
		{
			this.FormatVersion = formatVersion;
			this.Name = name;
			this.SerialNumber = serialNumber;
		}

        /// <summary>
        /// Converts the value of this instance for displaying purpose.
        /// </summary>
        /// <returns>A string representation of this instance</returns>
		public override string ToString()
		{
            return new StringBuilder("Name=").Append(Name ?? string.Empty)
                .Append(";FormatVersion=").Append(FormatVersion.ToString("d"))
                .Append(";SerialNumber=").Append(SerialNumber.ToString("d")).ToString();
		}
	}

    /// <summary>
    /// Interface that represents the encryption feature of pen.
    /// </summary>
    public interface IPenEncryption
    {
        /// <summary>
        /// Installs the encryption certificate
        /// </summary>
        /// <param name="info">CertificateInfo struct</param>
        /// <param name="RSA_Exponent_Buffer">RSA_Exponent in DER format</param>
        /// <param name="RSA_Modulus_Buffer">RSA_Modulus in DER format</param>
        /// <param name="Digital_Signature">Certificate in DER format</param>
        void InstallCertificate(CertificateInfo info, byte[] RSA_Exponent_Buffer, byte[] RSA_Modulus_Buffer, byte[] Digital_Signature);
        
        /// <summary>
        /// Get stored certificate info
        /// </summary>
        /// <returns>A struct containing certificate info</returns>
        CertificateInfo GetCertificateInfo();

        /// <summary>
        /// Clears the encryption certificate
        /// </summary>
        void ClearCertificate();
        
        /// <summary>
        /// Gets a value indicating whether the pen has the signing key present.
        /// </summary>
        /// <returns><code>True</code> if the key is in place; otherwise <code>false</code></returns>
        bool HasSigningKey();

        /// <summary>
        /// Installs the signing key given in RSA format
        /// </summary>
        /// <param name="formatVersion">The signing key format version</param>
        void InstallSigningKey(short formatVersion, byte[] RSA_Exponent_Buffer, byte[] RSA_Modulus_Buffer, byte[] RSA_D_Buffer, byte[] RSA_P_Buffer, byte[] RSA_Q_Buffer, byte[] RSA_DMP1_Buffer, byte[] RSA_DMQ1_Buffer, byte[] RSA_IQMP_Buffer);
        
        /// <summary>
        /// Clears the signing key
        /// </summary>
        void ClearSigningKey();
        
        /// <summary>
        /// Gets a value indicating whether the pen has the renewal key present.
        /// </summary>
        /// <returns><code>True</code> if the key is in place; otherwise <code>false</code></returns>
        bool HasCertificateAuthenticator();

        /// <summary>
        /// Installs the certificate authenticator key
        /// </summary>
        /// <param name="OldCertificateAuthenticator">Information from the old pen</param>
        /// <param name="NewCertificateAuthenticator">Information set in the new pen</param>
        void InstallCertificateAuthenticator(byte[] OldCertificateAuthenticator, byte[] NewCertificateAuthenticator);
    }
}
