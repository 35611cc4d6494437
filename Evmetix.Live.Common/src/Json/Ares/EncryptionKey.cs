using System;
using System.Dynamic;
using System.Runtime.Serialization;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// Serializable encryption key object exchanged with the pen.
    /// </summary>
    [DataContract]
    class EncryptionKey
    {
        /// <summary>
        /// 
        /// key name
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string name;

        /// <summary>
        /// 
        /// group number
        /// </summary>
        [DataMember(IsRequired = false)]
        internal ulong serial;

        /// <summary>
        /// 
        /// key exponent
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string exp;

        /// <summary>
        /// 
        /// key modulus
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string mod;

        /// <summary>
        /// 
        /// PEM encoded signature of encryption key
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string signature;

        public EncryptionKey()
        {
            this.SetDefaults();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.SetDefaults();
        }

        private void SetDefaults()
        {
            this.name = "";
            this.serial = 0;
            this.exp = "";
            this.mod = "";
            this.signature = "";
        }
    }
}
