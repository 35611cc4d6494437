/*
 * Serializable container for pen data: a data type, plus raw bytes or a file path holding them,
 * and a list of page address strings.
 */
using System;
using System.Runtime.Serialization;

namespace Evmetix.Live.PenAccess.Common
{
    [DataContract]
    public class InternalPenData
    {
        [DataMember]
        public InternalPenDataType Type;
        [DataMember]
        public byte[] Data;
        [DataMember]
        public string FilePath;
        [DataMember]
        public string[] PageAddresses;

        public InternalPenData()
        {
        }
    }
}
