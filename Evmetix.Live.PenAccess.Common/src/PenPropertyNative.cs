/*
 * Native property numbers from PropertyPhone at 0 to PEN_PROPERTY_SYSTEMIDENTITY at 17, passed by
 * Util.ExtractUnion to the native getter. They differ from PropertyID's: PropertyID.Phone is 6,
 * which cast here becomes PropertyHardware.
 */
namespace Evmetix.Live.PenAccess.Common
{
    internal enum PenPropertyNative
    {
        PropertyPhone = 0,
        PropertyEmail,
        PropertyProductName,
        PropertyWakeUpTime,
        PropertyLeftHand,
        PropertyLicenseKey,
        PropertyHardware,
        PropertyApplicationSoftware,
        PropertyParameterSoftware,
        PropertyCustomizationSoftware,
        PropertyEncryptionEnabled,
        PEN_PROPERTY_BTNAME,
        PEN_PROPERTY_HARDWAREVERSION,
        PEN_PROPERTY_IS_MASTER,
        PEN_PROPERTY_IS_MULTIPLE,
        PEN_PROPERTY_NETNAME,
        PEN_PROPERTY_OWNER,
        PEN_PROPERTY_SYSTEMIDENTITY
    }
}
