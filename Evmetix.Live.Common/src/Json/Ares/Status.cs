using System.Runtime.Serialization;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// Wrap JSON Status message
    /// </summary>
    [DataContract]
    internal class Status
    {
        /// <summary>
        /// Default constructor setting the default values
        /// </summary>
        public Status()
        {
            memFull = false;
            usedMem = 0;
            battery = 0;
            charging = true;
            btDisc = false;
            shipmentMode = false;
            encrOn = false;
            hasCA = false;
        }
        #region DataMembers
        /// <summary>
        /// True if memory is full and no more events can be saved
        /// </summary>
        [DataMember(IsRequired = false)]
        internal bool memFull { get; set; }

        /// <summary>
        /// Percentage of memory used
        /// </summary>
        [DataMember(IsRequired = false)]
        internal double usedMem { get; set; }

        /// <summary>
        /// Battery charge level
        /// </summary>
        [DataMember(IsRequired = false)]
        internal double battery { get; set; }

        /// <summary>
        /// True if battery is being charged
        /// </summary>
        [DataMember(IsRequired = false)]
        internal bool charging { get; set; }

        /// <summary>
        /// True if Ares was disconnected via Bluetooth
        /// </summary>
        [DataMember(IsRequired = false)]
        internal bool btDisc { get; set; }

        /// <summary>
        /// True if Ares is in shipment mode
        /// </summary>
        [DataMember(IsRequired = false)]
        internal bool shipmentMode { get; set; }

        /// <summary>
        /// True if encryption felag is set
        /// </summary>
        [DataMember(IsRequired = false)]
        internal bool encrOn { get; set; }

        /// <summary>
        /// True if Ares has certificate
        /// </summary>
        [DataMember(IsRequired = false)]
        internal bool hasCA { get; set; }

        #endregion
    }
}
