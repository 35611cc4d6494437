using System.Runtime.Serialization;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// Wrap JSON Pwd message
    /// </summary>
    [DataContract]
    class Pwd
    {
        #region DataMembers
        /// <summary>
        /// Current pwd.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string pwd { get; set; }

        /// <summary>
        /// Only needed when changing pwd.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string newPwd { get; set; }

        /// <summary>
        /// Password hint. optional
        /// </summary>
        [DataMember(IsRequired = false)]
        internal string hint { get; set; }
        #endregion
    }
}
