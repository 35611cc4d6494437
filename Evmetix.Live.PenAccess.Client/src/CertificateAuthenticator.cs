/*
 * Holds a 32-byte authenticator in both byte and hexadecimal string form, converting whichever one
 * the caller supplies into the other. An empty input gives an empty counterpart, and any other
 * length throws ArgumentException.
 */
using System;

namespace Evmetix.Live.PenAccess.Client
{
    public class CertificateAuthenticator
    {
        public CertificateAuthenticator(byte[] array)
        {
            _stringValue = BytesToString(array);
            _bytesValue = array;
        }

        public CertificateAuthenticator(string hexString)
        {
            _bytesValue = StringAuthenticatorToBytes(hexString);
            _stringValue = hexString;
        }

        public string StringValue { get { return _stringValue; } }
        public byte[] BytesValue { get { return _bytesValue; } }


        /// <summary>
        /// Accepts exactly 64 hex digits of either case, two per byte, so "0A" at offset 0 becomes
        /// 10 in byte 0. Anything else throws ArgumentException, and a null string throws on
        /// Length.
        /// </summary>
        private byte[] StringAuthenticatorToBytes(string authenticator)
        {
            if (authenticator.Length == 0)
            {
                return new byte[0];
            }
            else
            {
                int length = authenticator.Length;
                if (length == 64 && System.Text.RegularExpressions.Regex.IsMatch(authenticator, "^[0-9a-fA-F]+$"))
                {
                    byte[] val = new byte[length / 2];
                    for (int i = 0; i < length; i += 2)
                    {
                        string octets = authenticator.Substring(i, 2);
                        val[i / 2] = byte.Parse(octets, System.Globalization.NumberStyles.HexNumber);
                    }
                    return val;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }


        private string BytesToString(byte[] bytes)
        {
            if (bytes.Length == 0)
            {
                return "";
            }
            else if (bytes.Length != 32)
            {
                throw new ArgumentException();
            }
            else
            {
                // Writes each byte as two uppercase digits, so 10 becomes "0A". A string built
                // from bytes is therefore always uppercase, while StringValue from the string
                // constructor keeps the caller's casing.
                System.Text.StringBuilder hex = new System.Text.StringBuilder();
                foreach (byte b in bytes)
                {
                    hex.AppendFormat("{0:X2}", b);
                }

                return hex.ToString();
            }
        }

        private string _stringValue = "";
        private byte[] _bytesValue;
    }
}
