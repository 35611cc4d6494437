/*
 * Keys for GetProperty and SetProperty. Name starts at 0 and the rest count up by one, so
 * EncryptionEnabled is 16. Inserting a member shifts every value after it.
 */
namespace Evmetix.Live.PenAccess.Common
{
    public enum InternalPropertyID
    {
        Name = 0,
        Time,
        ShipmentMode,
        BtOn,
        BtDisc,
        Phone,
        Email,
        ProductName,
        WakeUpTime,
        BluetoothAddress,
        LeftHand,
        LicenseKey,
        Hardware,
        ApplicationSoftware,
        ParameterSoftware,
        CustomizationSoftware,
        EncryptionEnabled
    }
}
