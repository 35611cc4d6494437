/*
 * Wire form of a pen property: a PropertyType tag telling how the Data bytes must be decoded.
 */
using System.Runtime.Serialization;

namespace Evmetix.Live.PenAccess.Common
{
    [DataContract]
    public class PenProperty
    {
        [DataMember]
        public PropertyType PropertyType;
        [DataMember]
        public byte[] Data;

        public PenProperty()
        {
        }
    }
}
