/*
 * Plain data holders with public fields: calibration offsets for a screen tied to a Bluetooth
 * address and id, discovery details made of a host address and a display id, and certificate
 * identity fields.
 */
namespace Evmetix.Live.PenAccess.Client
{
    public class ScreenCalibrationData
    {
        public ulong BluetoothAddress;
        public ulong Id;
        public uint UniqueSurfaceDataVersion;
        public double CenterOffsetX;
        public double CenterOffsetY;
        public double HorizontalOffsetX;
        public double HorizontalOffsetY;
        public double VerticalOffsetX;
        public double VerticalOffsetY;
        /// <summary>
        /// Copies each argument into the field of the same name, without checks.
        /// </summary>
        public ScreenCalibrationData(ulong bluetoothAddress, ulong id, uint uniqueSurfaceDataVersion, double centerOffsetX, double centerOffsetY, double horizontalOffsetX, double horizontalOffsetY, double verticalOffsetX, double verticalOffsetY)
        {
            BluetoothAddress = bluetoothAddress;
            Id = id;
            UniqueSurfaceDataVersion = uniqueSurfaceDataVersion;
            CenterOffsetX = centerOffsetX;
            CenterOffsetY = centerOffsetY;
            HorizontalOffsetX = horizontalOffsetX;
            HorizontalOffsetY = horizontalOffsetY;
            VerticalOffsetX = verticalOffsetX;
            VerticalOffsetY = verticalOffsetY;
        }
    }

    public class DiscoveryInfo
    {
        /// <summary>
        /// Starts with HostBTAddress null and DisplayId 0 until a caller fills them in.
        /// </summary>
        public DiscoveryInfo()
        {
            HostBTAddress = null;
            DisplayId = 0;
        }

        public string HostBTAddress;
        public ulong DisplayId;
    }


    public class CertificateInformation
    {
        /// <summary>
        /// EvmetixEncryptionCertificate builds this with FormatVersion 1, the subject's CN value as
        /// Name, and the first eight serial number bytes as SerialNumber.
        /// </summary>
        public CertificateInformation(short formatVersion, string name, long serialNumber)
        {
            FormatVersion = formatVersion;
            Name = name;
            SerialNumber = serialNumber;
        }

        public short FormatVersion;
        public string Name;
        public long SerialNumber;
    }
}
