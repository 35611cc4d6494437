using System.Runtime.Serialization;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// A simple notification representation structure. Apc sends JSON formatted notifications, we parse them to
    /// this object, it is used with a <see cref="DataContractSerializer"/>
    /// </summary>
    [DataContract]
    class Notification
    {
        /// <summary>
        /// Sent when a button is pressed/released, represents the name of the button
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        internal string Btn { get; set; }

        /// <summary>
        /// Sent when a button is pressed/released, represents the state of the button
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        internal string State { get; set; }

        /// <summary>
        /// The pidget id that was touched/left, must be mapped to hexa string with x[10] format
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        internal int? pId { get; set; }

        /// <summary>
        /// Represents whether the pidget was touched or left
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        internal bool? pSend { get; set; }

        /// <summary>
        /// Represents the percent of max memory used, when reaching a threshold configured by the user
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        internal int? pMemThresh { get; set; }

        /// <summary>
        /// Represents the percent of memory used, when the threshold is reached
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        internal int? pFillLevel { get; set; }
    }
}
