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
        PropertyEncryptionEnabled
    }
}
