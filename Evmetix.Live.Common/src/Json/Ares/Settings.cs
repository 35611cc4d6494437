using System.Runtime.Serialization;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// Wrap JSON Settings message
    /// </summary>
    [DataContract]
    class Settings
    {
        /// <summary>
        /// Time since 2010-01-01.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        internal double? time { get; set; }

        /// <summary>
        /// True if BT on,
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        internal bool? btOn { get; set; }

        /// <summary>
        /// str Written on device display.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        internal string name { get; set; }

        /// <summary>
        /// True if left hand user, changes how the display is rotated.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        internal bool? leftHand { get; set; }
    }
}
