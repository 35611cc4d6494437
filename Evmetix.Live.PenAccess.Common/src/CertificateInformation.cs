/*
 * Carries a certificate's format version, name and serial number as a WCF data contract; the
 * constructor sets all three fields.
 */
using System.Runtime.Serialization;

namespace Evmetix.Live.PenAccess.Common
{
	[DataContract]
	public class CertificateInformation
	{
		[DataMember]
		public short FormatVersion;
		[DataMember]
		public string Name;
		[DataMember]
		public long SerialNumber;

		public CertificateInformation(short formatVersion, string name, long serialNumber)
		{
			FormatVersion = formatVersion;
			Name = name;
			SerialNumber = serialNumber;
		}
	}
}
