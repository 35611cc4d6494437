using System.Runtime.Serialization;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// Wrap JSON Command message
    /// </summary>
    [DataContract]
    class Command
    {
        #region DataMembers
        /// <summary>
        /// True if factory reset will be executed.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        internal bool? factReset { get; set; }

        /// <summary>
        /// True if Bluetooth will be disconnected. Will always result in auto power off.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        internal bool? btDisc { get; set; }

        /// <summary>
        /// If true, Ares will be put in shipment mode that sets defaults, 
        /// revokes ca and turns of BT.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        internal bool? shipmentMode { get; set; }
        #endregion
    }
}
