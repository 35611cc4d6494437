/*
 * Identifies pen properties by number. Only Name has an explicit value, so every member's number
 * is its position: Name is 0, PenDownConEnabled 20 and BOARD_ADDRESS, the last, 210. Inserting or
 * moving a member renumbers everything after it, changing what any stored or exchanged number
 * means; appending keeps existing values. Several pairs differ only in spelling or case, such as
 * Name and NAME, and are separate values, so text conversions must match names exactly. The
 * numbers also differ from PenPropertyNative's: Phone is 6 here but 0 there, so a cast does not
 * carry a property across.
 */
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
        PenDownConEnabled,
        /// <summary>
        /// From here to UsbTransportIdB, members run in ordinal alphabetical order, uppercase
        /// letters before lowercase, starting at value 21.
        /// </summary>
        ACCELEROMETER_12BIT,
        ACCELEROMETER_FREQ,
        ACCELEROMETER_NOISE_FILTER,
        ACCELEROMETER_ORIENT_COMP,
        ACCELEROMETER_RANGE,
        ACCELEROMETER_SAMPLERATE,
        ACCURATE_BATTERY_LEVEL,
        AUTOUPLOAD,
        AllActionMessages,
        AllEventMessages,
        AllFilterIDs,
        AllNotificationTypes,
        AllowApplicationUpdate,
        AllowDeviceReset,
        AllowFirmwareAndApplicationForce,
        AllowFirmwareUpdate,
        AllowForceFirmwareAndApplication,
        AllowFotB,
        AllowKernelUpgrade,
        AllowTPEsUpdate,
        AreFontsUpdated,
        AreTpesForceUpdated,
        AreTpesNormalUpdated,
        AutoPowerOffTimeOut,
        BATTERY,
        BOTTOM_LEFT_CALIB_ANGLE,
        BOTTOM_RIGHT_CALIB_ANGLE,
        BTHARDWARE_ADDRESS_STR,
        BTNAME,
        BT_ADDRESS,
        /// <summary>
        /// BT_DISCONNECT is 51, a different value from BtDisconnect at 5.
        /// </summary>
        BT_DISCONNECT,
        BT_RADIO_STATE,
        BluetoothHidModeAssociatedBluetoothAddress,
        BluetoothHidModeConnectedDeviceName,
        BluetoothHidModeLockedAssociation,
        BluetoothIdentifier,
        BluetoothName,
        BluetoothPIN,
        BluetoothPasskeyLength,
        BluetoothPasswordResetAttempts,
        BluetoothRssi,
        /// <summary>
        /// This member is PropertyID.ButtonConfiguration, value 62; outside this enum, an
        /// unqualified ButtonConfiguration in the namespace means the enum type.
        /// </summary>
        ButtonConfiguration,
        ButtonOffsets,
        CALLIBRATION_SCALE_FACTOR,
        CLIENT_ID,
        CLIENT_PK,
        CLOCK_MODE,
        CONNECTED,
        CONTROLLED_BATTERY_CHARGING,
        COORDINATE_OFFSET,
        COORDINATE_SCALING,
        CURRENT_FW_VERSION,
        CurrentApplicationMemorySpace,
        CurrentApplicationProtocol,
        DATETIME,
        DFU_MODE,
        DIE_NUMBER,
        DISCOVERY_MODE,
        DeviceArchitecture,
        DeviceAvailableMemory,
        DeviceHostActions,
        DeviceHostEvents,
        DeviceStoredBatteryLevel,
        DeviceStoredPatternLicense,
        DeviceStoredPatternLicenseDecodedSignature,
        DeviceStoredPatternLicenseDuration,
        DeviceStoredPatternLicenseExpiration,
        DeviceStoredPatternLicensePenId,
        DisabledActionMessages,
        DisabledEventMessages,
        ENABLE_AUDIO,
        ENABLE_LATENCY_SAVING,
        ENABLE_PEN_UP,
        EVMETIX_PROP_PRESSURE,
        EVMETIX_PROP_STAY_OPEN,
        EVMETIX_PROP_TIP_STATE,
        EnabledFilters,
        FIRMWARE_UPGRADE_SUPPORT,
        FORWARD_HOVERING,
        FaceUp,
        HARDWAREVERSION,
        HIDMode,
        HIDModeReports,
        HIDModeSupportedReports,
        HOSTWARE_VERSION,
        IRPort,
        IS_CHARGING,
        IS_MULTIPLE,
        IS_SHIPPED,
        IsAmbientLightSensorEnabled,
        IsBatteryLevelNotificationEnabled,
        IsEllipticScreenCalibrationDataApplicable,
        IsEnterpriseCompatible,
        IsFontUpdateSupported,
        IsForceTypeSupported,
        IsFotAApplicable,
        IsFotBApplicable,
        IsFotSupported,
        IsInvisibleInk,
        IsPaperBookDeviceFeatureEnabled,
        IsPasswordEnabled,
        IsPressureCalibrated,
        IsPressureSupported,
        IsPressureSupportedOnHardware,
        IsRawPenDataEnabled,
        IsRemoteDisplayMode,
        IsSampleRateSupported,
        IsSelfCalibrationStatusVisible,
        IsStreamFeaturesSupported,
        IsUsb2CompatibleA,
        IsUsb2CompatibleB,
        IsUsbTransportSupportedA,
        IsUsbTransportSupportedB,
        LAST_CONNECTED,
        LedConfiguration,
        LogLevel,
        MASTER,
        MEMORY_END_ADDRESS,
        MUTE_SOUNDS,
        MYPEN_BACKUP_ON,
        MYPEN_ID_HASH,
        MYPEN_INCOMING,
        MYPEN_OUTGOING,
        MemoryFull,
        MemoryWarningThreshold,
        MinHoverTime,
        MinPenDown,
        MinimumCompatibleApplicationVersion,
        MinimumCompatibleFirmwareVersion,
        MinimumCompatibleFotVersion,
        MinimumCompatibleFpgaVersion,
        /// <summary>
        /// NAME is 152, a separate key from Name at 0.
        /// </summary>
        NAME,
        NETNAME,
        NOTIFICATION_DATA,
        NOTIFICATION_TYPE,
        OWNER,
        PEN_COLOR,
        PEN_ID,
        PEN_INTERFACE,
        PEN_PROPERTY_LEDON,
        PEN_PROPERTY_PENDOWNSENSITIVITY,
        PEN_PROPERTY_REALTIME_CLOCK,
        /// <summary>
        /// PEN_TYPE is 163, while PenType further down is 181; the latter shares its name with the
        /// PenType enum type.
        /// </summary>
        PEN_TYPE,
        POWERED_ON,
        PROGRESS_STATE,
        PenAutoOffDurationMS,
        PenBluetoothEnabled,
        PenBluetoothEnabledProfiles,
        PenFirmwareVersion,
        PenGazeEnabled,
        PenHandwritingEnabled,
        PenLEDOnWriteEnabled,
        PenLedBrightness,
        PenMediaStoreSize,
        PenMediaStoreUsedMemory,
        PenNtpSyncIdle,
        PenPID,
        PenRonEnabled,
        PenSampleRate,
        PenSleepWhenStoppedWritingEnabled,
        PenType,
        PenVID,
        RealTimeClock,
        SELF_DECRYPTION,
        SESSION,
        SOFTDEVICE_CID,
        SYSTEMIDENTITY,
        ScreenCalibrationDataEllipseBooked,
        ScreenCalibrationDataEllipseCenter,
        ScreenCalibrationDataEllipseConfidence,
        ScreenCalibrationDataEllipsePcaVector,
        ScreenCalibrationDataEllipseScale,
        SelfCalibrationDifficulty,
        SpeechLanguageFileType,
        StoredDeviceFirmwareVersion,
        StrokesInRam,
        StrokesUsingCryptoEngine,
        SupportedLedBrightnesses,
        SupportedSampleRates,
        /// <summary>
        /// TIME is 200, separate from Time at 1.
        /// </summary>
        TIME,
        TOP_LEFT_CALIB_ANGLE,
        TOP_RIGHT_CALIB_ANGLE,
        TRANSMITPOWER,
        TRANSPORT_TYPE,
        UPGRADE_AVAILABLE,
        UploadChunkSize,
        UsbTransportIdA,
        /// <summary>
        /// UsbTransportIdB, value 208, closes the alphabetical run.
        /// </summary>
        UsbTransportIdB,
        /// <summary>
        /// SHIPPING (209) and BOARD_ADDRESS (210) sit outside the alphabetical order; placing them
        /// last keeps every earlier value unchanged.
        /// </summary>
        SHIPPING,
        BOARD_ADDRESS
    }
}
