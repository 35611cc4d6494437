using System.Runtime.Serialization;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// Wrap JSON CA (Certificate) message
    /// </summary>
    [DataContract]
    class Ca
    {
        #region DataMembers
        /// <summary>
        /// Old certificate as retrieved from PKI. Only used if certificate already 
        /// exists on pen and needs to be replaced.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string oldCA;

        /// <summary>
        /// New certificate as retrieved from PKI. Only used for upload.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string newCA;
        #endregion
    }
}
