/*
 * Loads an X.509 certificate from raw bytes and pulls out its public RSA parameters, its name, its
 * serial number, and two values carried as extra attributes in the subject string. The constructor
 * parses the certificate first because every extraction step reads _Certificate, and any step that
 * throws makes construction fail.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    public class EvmetixEncryptionCertificate
    {
        internal X509Certificate2 _Certificate = null;
        private CertificateInformation _info;
        private RSAParameters _keyParams;
        private byte[] _authenticator;
        private int _keySize;

        public EvmetixEncryptionCertificate(byte[] certificateData)
        {
            _Certificate = new X509Certificate2(certificateData);
            _info = new CertificateInformation(1, ExtractCertificateName(), ExtractSerialNumber());
            // Passing false exports only the public parameters. The cast assumes the certificate's
            // key is an RSACryptoServiceProvider and throws InvalidCastException otherwise.
            _keyParams = ((RSACryptoServiceProvider)_Certificate.PublicKey.Key).ExportParameters(false);
            _authenticator = ExtractCertificateAuthenticator();
            _keySize = ExtractCertificateKeySize();
        }

        /// <summary>
        /// Leaves every field at its default: _Certificate, the info and the authenticator are
        /// null, and the key size is 0.
        /// </summary>
        internal EvmetixEncryptionCertificate()
        { }

        /// <summary>
        /// Access to the public key for encryption of messages to the pen.
        /// </summary>
        public RSAParameters PublicKey
        {
            get { return _keyParams; }
        }

        public CertificateInformation Info
        {
            get { return _info; }
        }

        public int KeySize
        {
            get { return _keySize; }
        }

        public byte[] Signature
        {
            get { return _authenticator; }
        }

        public X509Certificate2  NativeCerificate
        {
            get { return _Certificate; }
        }

        /// <summary>
        /// Reads the decimal number between the "OID.2.9.2.3.7=" marker and the next comma in the
        /// subject, so "OID.2.9.2.3.7=1024," gives 1024. It stays -1 if the marker is missing or
        /// has no comma after it, and a non-numeric value throws after logging.
        /// </summary>
        private int ExtractCertificateKeySize()
        {
            int keySize = -1;
            try
            {
                string subject = _Certificate.Subject;
                int index = subject.IndexOf("OID.2.9.2.3.7=");
                if (index != -1)
                {
                    index += "OID.2.9.2.3.7=".Length;
                    int endIndex = subject.IndexOf(',', index);
                    if (endIndex != -1)
                    {
                        keySize = int.Parse(subject.Substring(index, endIndex - index));
                    }
                }
            }
            catch (Exception e)
            {
                PAFLogger.Error("Failed to get certificate key size", e);
                throw;
            }
            return keySize;
        }

        /// <summary>
        /// Takes the text between "OID.1.3.3.7=" and the next comma and decodes it two hex digits
        /// per byte, so "0AFF" gives {10, 255}. It returns null when the marker or the following
        /// comma is missing or the length is odd, and a non-hex pair throws after logging.
        /// </summary>
        private byte[] ExtractCertificateAuthenticator()
        {
            byte[] authenticator = null;

            try
            {
                string subject = _Certificate.Subject;
                int index = subject.IndexOf("OID.1.3.3.7=");
                if (index != -1)
                {
                    index += "OID.1.3.3.7=".Length;
                    int endIndex = subject.IndexOf(',', index);
                    if (endIndex != -1)
                    {
                        string authenticatorStr = subject.Substring(index, endIndex - index);
                        int authenticatorLen = authenticatorStr.Length;

                        if (authenticatorLen % 2 == 0)
                        {
                            byte[] val = new byte[authenticatorLen / 2];
                            for (int i = 0; i < authenticatorLen; i += 2)
                            {
                                string octets = authenticatorStr.Substring(i, 2);
                                val[i / 2] = byte.Parse(octets, System.Globalization.NumberStyles.HexNumber);
                            }
                            authenticator = val;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PAFLogger.Error("Failed to get authenticator", e);
                throw;
            }

            return authenticator;
        }

        private string ExtractCertificateName()
        {
            string name = null;
            try
            {
                string subject = _Certificate.Subject;
                int index = subject.IndexOf("CN=");
                if (index != -1)
                {
                    index += "CN=".Length;
                    int endIndex = subject.IndexOf(',', index);
                    // Unlike the two extractors above, the CN value may end the subject, in which
                    // case it runs to the end of the string.
                    name = subject.Substring(index, (endIndex != -1 ? endIndex : subject.Length) - index);
                }
            }
            catch (Exception e)
            {
                PAFLogger.Error("Failed to get certificate name", e);
                throw;
            }

            return name;
        }

        /// <summary>
        /// Fits the serial number bytes into exactly eight: shorter arrays are padded with zeros at
        /// the end, and longer ones keep only their first eight. BitConverter then reads them in
        /// the machine's byte order, so {1, 2, 3} on a little-endian machine gives 0x030201, which
        /// is 197121.
        /// </summary>
        private long ExtractSerialNumber()
        {
            byte[] serialNumber = _Certificate.GetSerialNumber();
            byte[] array8Bytes = (byte[])serialNumber.Clone();
            if (serialNumber.Length != 8)
            {
                Array.Resize(ref array8Bytes, 8);
                for (int i = 7; i >= serialNumber.Length; i--)
                {
                    array8Bytes[i] = 0;
                }
            }

            return BitConverter.ToInt64(array8Bytes, 0);
        }
    }
}
