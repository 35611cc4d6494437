using System.Runtime.Serialization;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// Wrap JSON UnlockPwd message
    /// </summary>
    [DataContract]
    class UnlockPwd
    {
        #region DataMembers

        /// <summary>
        /// Current pwd.
        /// </summary>
        [DataMember(IsRequired = true)]
        internal string pwd { get; set; }

        #endregion        
    }
}
