/*
 * Copies the eight fields of an RSAParameters key into a serializable data contract so the key can
 * cross a WCF boundary. The byte arrays are shared with the source key, not copied.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Evmetix.Live.PenAccess.Common
{
    [DataContract]
    public class RSAParametersHolder
    {
        [DataMember]
        public byte[] D;
        [DataMember]
        public byte[] DP;
        [DataMember]
        public byte[] DQ;
        [DataMember]
        public byte[] Exponent;
        [DataMember]
        public byte[] InverseQ;
        [DataMember]
        public byte[] Modulus;
        [DataMember]
        public byte[] P;
        [DataMember]
        public byte[] Q;

        public RSAParametersHolder(RSAParameters key)
        {
            D = key.D;
            DP = key.DP;
            DQ = key.DQ;
            Exponent = key.Exponent;
            InverseQ = key.InverseQ;
            Modulus = key.Modulus;
            P = key.P;
            Q = key.Q;
        }
    }
}
