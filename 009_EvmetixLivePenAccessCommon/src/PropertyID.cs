namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Pen Property ID
    /// </summary>
    public enum PropertyID
    {
        /// <summary>
        /// Pen Name
        /// </summary>
        Name = 0,

        /// <summary>
        /// Property 'time'
        /// </summary>
        Time,

        /// <summary>
        /// Shipment mode
        /// </summary>
        ShipmentMode,

        /// <summary>
        /// Property 'btOn'
        /// </summary>
        BtOn,

        /// <summary>
        /// Property 'btDisc'
        /// </summary>
        BtDisc,

        /// <summary>
        /// Property 'btDisconnect'
        /// </summary>
        BtDisconnect,

        /// <summary>
        /// Pen CustomerService Phone
        /// </summary>
        Phone,

        /// <summary>
        /// Pen CustomerService Email
        /// </summary>
        Email,

        /// <summary>
        /// Pen Product Name
        /// </summary>
        ProductName,

        /// <summary>
        /// Wake up time
        /// </summary>
        WakeUpTime,

        /// <summary>
        /// Property 'btName'(BT Mac Address)
        /// </summary>
        BluetoothAddress,

        /// <summary>
        /// Property 'leftHand'
        /// </summary>
        LeftHand,

        /// <summary>
        /// Property 'licenseKey'
        /// </summary>
        LicenseKey,

        /// <summary>
        /// Property 'hardware'
        /// </summary>
        Hardware,

        /// <summary>
        /// Property 'appVersion'
        /// </summary>
        ApplicationSoftware,

        /// <summary>
        /// Property 'parameterVersion'
        /// </summary>
        ParameterSoftware,

        /// <summary>
        /// Property 'customerVersion'
        /// </summary>
        CustomizationSoftware,

        /// <summary>
        /// Property 'encryptionEnabled'
        /// </summary>
        EncryptionEnabled,

        /// <summary>
        /// Pen charging status
        /// </summary>
        IsBatteryCharging,

        /// <summary>
        /// Property 'mute enabled'
        /// </summary>
        MuteEnabled,

        /// <summary>
        /// Property 'penDownCon enabled'
        /// </summary>
        PenDownConEnabled
    }
}
