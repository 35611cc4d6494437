using System.Runtime.Serialization;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// Wrap JSON Info message
    /// </summary>
    [DataContract]
    public class Info
    {
        /// <summary>
        /// Default constructor to set the default values.
        /// </summary>
        public Info ()
        {
            SetDefaults (); 
        }
        #region DataMembers
        /// <summary>
        /// Vendor id, device specific.
        /// </summary>
        [DataMember(IsRequired = true)]
        internal int vid { get; set; }

        /// <summary>
        /// Product id, device specific.
        /// </summary>
        [DataMember(IsRequired = true)]
        internal int pid { get; set; }

        /// <summary>
        /// Firmware version, device specific.
        /// </summary>
        [DataMember(IsRequired = true)]
        internal string fwVersion { get; set; }

        /// <summary>
        /// Object revision *
        /// </summary>
        [DataMember(IsRequired = false)]
        internal ulong objRev { get; set; }

        /// <summary>
        /// Device identity, device specific.
        /// </summary>
        [DataMember(IsRequired = true)]
        internal ulong id { get; set; }

        /// <summary>
        /// Memory size in bytes, device specific.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal double totalMem { get; set; }
        
        /// <summary>
        /// Bluetooth address, device specific.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal ulong btAddr { get; set; }

        /// <summary>
        /// Error code 0:No error, 1:Event loss, 2:Cert. expired, 3:Cert. missing.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal ulong error { get; set; }

        /// <summary>
        /// True if penlock active.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal bool penLocked { get; set; }

        /// <summary>
        /// True if password is set.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal bool pwdSet { get; set; }

        /// <summary>
        /// Hardware revision.
        /// </summary>
        [DataMember(IsRequired = false)]
        internal double hwRev { get; set; }
        #endregion

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            vid = 0;
            pid = 0;
            fwVersion = "";
            id = 0;
            totalMem = 0.0;
            btAddr = 0;
            error = 0;
            objRev = 0;
            hwRev = 0.0;
        }   
    }
}
