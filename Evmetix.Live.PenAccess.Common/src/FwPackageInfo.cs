/*
 * Holds the integers Pid and Vid and a Version string as a WCF data contract; the empty
 * constructor leaves all three unset.
 */
using System;
using System.Runtime.Serialization;

namespace Evmetix.Live.PenAccess.Common
{
    [DataContract]
    public class FwPackageInfo
    {
        [DataMember]
        public int Pid;
        [DataMember]
        public int Vid;
        [DataMember]
        public string Version;

        public FwPackageInfo ()
	    {
	    }
    }
}
