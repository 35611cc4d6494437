/*
 * Builds a pen object of the EnterprisePen type using the same part-per-interface scheme as the
 * Convergence class, with its own interface set and a longer static list of PropertyID values.
 * InitializeImplementations creates every part from one IPenIdentity, and several parts also
 * receive this object. Apart from Progress, PenProgressing and ToString, every public member hands
 * its arguments and result to a part unchanged. The sub-interface getters read from IPenImpl, and
 * the button configuration part answers PenButtons and the button methods.
 */
using Evmetix.Live.PenAccess.Common;
using System.IO;
using System;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Implements IPenButtonConfiguration but not IPenStreaming, IPenStreamWithFeature, IPenAudio,
    /// IPenStrokesSync or IPenSessions. The PenStreaming, PenAudio, PenStrokesSync and PenSessions
    /// getters below still return whatever IPenImpl exposes.
    /// </summary>
    internal class EnterprisePenImpl : IPenStrokes, IPen, IPenProperties, IPenUpgradeable, ILowLevelPen, IPenMaintenance, IErrorPen, IPenConnection, IProgressCallback, IPenHardwareLocation, IPenMemory, IPenButtonConfiguration, IScreenCalibrationData, IPenPairing, IPenHidMode, IPenSecurity, IPenNotifications, IPenPatternLicense,IPenArchiveInfo
    {
        /// <summary>
        /// Core part that answers the IPen queries and supplies every getter in the IPenImpl
        /// region.
        /// </summary>
        private IPenImpl _iPenImpl;

        private IPenPropertiesImpl _iPenPropertiesImpl;
        private IPenUpgradeableImpl _iPenUpgradeableImpl;
        private ILowLevelPenImpl _iLowLevelPenImpl;
        private IPenMaintenanceImpl _iPenMaintenanceImpl;
        private IErrorPenImpl _ierrorPenImpl;
        private IPenStrokesImpl _iPenStrokesImpl;
        private IPenHardwareLocationImpl _iPenHardwareLocationImpl;
        private IPenConnectionImpl _iPenConnectionImpl;
        private IPenMemoryImpl _iPenMemoryImpl;
        /// <summary>
        /// Button part, the only one this class holds that the Convergence class does not;
        /// GetButtonConfiguration, SetButtonConfiguration, HasButton and PenButtons all forward to
        /// it.
        /// </summary>
        private IPenButtonConfigurationImpl _iPenButtonConfigurationImpl;
        private IScreenCalibrationDataImpl _iScreenCalibrationDataImpl;
        private IPenPairingImpl _iPenPairingImpl;
        private IPenHidModeImpl _iPenHidModeImpl;
        private IPenSecurityImpl _iPenSecurityImpl;
        private IPenNotificationsImpl _iPenNotificationsImpl;
        private IPenPatternLicenseImpl _iPenPatternLicenseImpl;
        private IPenArchiveInfoImpl _iPenArchiveInfoImpl;

        /// <summary>
        /// Static and shared by every EnterprisePenImpl. It covers update permissions, minimum
        /// compatible versions, fonts, filters and host messages, and leaves out UsbTransportIdA
        /// and UsbTransportIdB. It is handed as a whole to the properties part, so changing what
        /// this pen type advertises means editing this array.
        /// </summary>
        private static PropertyID[] _supportedProperies = new PropertyID[] { PropertyID.BluetoothHidModeAssociatedBluetoothAddress, PropertyID.BluetoothHidModeConnectedDeviceName, PropertyID.BluetoothHidModeLockedAssociation, PropertyID.BluetoothIdentifier, PropertyID.BluetoothName, PropertyID.BluetoothPasskeyLength, PropertyID.BluetoothRssi, PropertyID.CurrentApplicationMemorySpace, PropertyID.CurrentApplicationProtocol, PropertyID.DeviceAvailableMemory, PropertyID.DeviceArchitecture, PropertyID.DeviceStoredPatternLicense, PropertyID.DeviceStoredPatternLicenseDuration, PropertyID.DeviceStoredPatternLicenseExpiration, PropertyID.DeviceStoredPatternLicenseDecodedSignature, PropertyID.DeviceStoredPatternLicensePenId, PropertyID.IsEllipticScreenCalibrationDataApplicable, PropertyID.IsEnterpriseCompatible, PropertyID.IsFontUpdateSupported, PropertyID.IsForceTypeSupported, PropertyID.IsFotAApplicable, PropertyID.IsFotBApplicable, PropertyID.IsFotSupported, PropertyID.IsInvisibleInk, PropertyID.IsPaperBookDeviceFeatureEnabled, PropertyID.IsPasswordEnabled, PropertyID.IsPressureCalibrated, PropertyID.IsPressureSupported, PropertyID.IsPressureSupportedOnHardware, PropertyID.IsSelfCalibrationStatusVisible, PropertyID.IsStreamFeaturesSupported, PropertyID.IsUsb2CompatibleA, PropertyID.IsUsb2CompatibleB, PropertyID.IsUsbTransportSupportedA, PropertyID.IsUsbTransportSupportedB, PropertyID.PenAutoOffDurationMS, PropertyID.PenBluetoothEnabled, PropertyID.PenLEDOnWriteEnabled, PropertyID.PenSleepWhenStoppedWritingEnabled, PropertyID.SpeechLanguageFileType, PropertyID.SelfCalibrationDifficulty, PropertyID.ScreenCalibrationDataEllipseBooked, PropertyID.ScreenCalibrationDataEllipseConfidence, PropertyID.ScreenCalibrationDataEllipseCenter, PropertyID.ScreenCalibrationDataEllipseScale, PropertyID.ScreenCalibrationDataEllipsePcaVector, PropertyID.AllowFotB, PropertyID.AllowTPEsUpdate, PropertyID.AllNotificationTypes, PropertyID.DeviceStoredBatteryLevel, PropertyID.IsAmbientLightSensorEnabled, PropertyID.IsBatteryLevelNotificationEnabled, PropertyID.IsRawPenDataEnabled, PropertyID.IsSampleRateSupported, PropertyID.PenFirmwareVersion, PropertyID.PenLedBrightness, PropertyID.PenMediaStoreSize, PropertyID.PenMediaStoreUsedMemory, PropertyID.PenPID, PropertyID.PenSampleRate, PropertyID.PenType, PropertyID.PenVID, PropertyID.SupportedLedBrightnesses, PropertyID.SupportedSampleRates, PropertyID.BluetoothPasswordResetAttempts, PropertyID.AllowApplicationUpdate, PropertyID.AllowDeviceReset, PropertyID.AllowFirmwareAndApplicationForce, PropertyID.AllowFirmwareUpdate, PropertyID.AllowForceFirmwareAndApplication, PropertyID.AllowKernelUpgrade, PropertyID.AreFontsUpdated, PropertyID.AreTpesForceUpdated, PropertyID.AreTpesNormalUpdated, PropertyID.StoredDeviceFirmwareVersion , PropertyID.MinimumCompatibleApplicationVersion , PropertyID.MinimumCompatibleFotVersion , PropertyID.MinimumCompatibleFpgaVersion , PropertyID.MinimumCompatibleFirmwareVersion , PropertyID.UploadChunkSize, PropertyID.PenGazeEnabled, PropertyID.PenRonEnabled, PropertyID.PenHandwritingEnabled, PropertyID.AllFilterIDs, PropertyID.EnabledFilters, PropertyID.AllActionMessages, PropertyID.AllEventMessages, PropertyID.DisabledActionMessages, PropertyID.DisabledEventMessages, PropertyID.DeviceHostEvents, PropertyID.DeviceHostActions, PropertyID.UploadChunkSize, PropertyID.IsRemoteDisplayMode, PropertyID.PenNtpSyncIdle, PropertyID.LedConfiguration }; 

        public EnterprisePenImpl(IPenIdentity identity)
        {
            // The identity is only passed on to the parts and is not stored on this object.
            InitializeImplementations(identity);
        }

        /// <summary>
        /// Several constructors below receive this while later fields are still null. For example,
        /// _iPenArchiveInfoImpl is assigned last, so a part calling back into this object from its
        /// constructor would find members backed by later assignments unusable.
        /// </summary>
        private void InitializeImplementations(IPenIdentity identity)
        {
            // Only IPenImpl learns the pen type; GetPenType forwards to it.
            _iPenImpl = new IPenImpl(this, identity, PenType.EnterprisePen);
            // The properties part gets the shared static array, which backs the four
            // IPenProperties methods.
            _iPenPropertiesImpl = new IPenPropertiesImpl(identity, _supportedProperies);
            _iPenUpgradeableImpl = new IPenUpgradeableImpl(this, identity);
            _iLowLevelPenImpl = new ILowLevelPenImpl(this,identity);
            _iPenMaintenanceImpl = new IPenMaintenanceImpl(this, identity);
            _ierrorPenImpl = new IErrorPenImpl(this, identity);
            _iPenStrokesImpl = new IPenStrokesImpl(this,identity);
            // Hardware location, button, calibration and pairing parts are built with no
            // arguments, so neither the identity nor this object reaches them from here.
            _iPenHardwareLocationImpl = new IPenHardwareLocationImpl();
            _iPenConnectionImpl = new IPenConnectionImpl(identity);
            _iPenMemoryImpl = new IPenMemoryImpl(identity);
            _iPenButtonConfigurationImpl = new IPenButtonConfigurationImpl();
            _iScreenCalibrationDataImpl = new IScreenCalibrationDataImpl();
            _iPenPairingImpl = new IPenPairingImpl();
            _iPenHidModeImpl = new IPenHidModeImpl(identity);
            _iPenSecurityImpl = new IPenSecurityImpl(identity);
            _iPenNotificationsImpl = new IPenNotificationsImpl(identity);
            _iPenPatternLicenseImpl = new IPenPatternLicenseImpl(identity);
            _iPenArchiveInfoImpl = new IPenArchiveInfoImpl(this, identity);
        }

        // IPenImpl
        #region IPenImpl
        public IPenMemory PenMemory
        {
            // Returns IPenImpl's memory view rather than _iPenMemoryImpl, so which object comes
            // back is decided there. The same holds for every getter in this region.
            get { return _iPenImpl.PenMemory; }
        }

        public IPenAutoPower PenAutoPower
        {
            get { return _iPenImpl.PenAutoPower; }
        }

        public IPenBluetooth PenBluetooth
        {
            get { return _iPenImpl.PenBluetooth; }
        }

        public IPenEncryption PenEncryption
        {
            get { return _iPenImpl.PenEncryption; }
        }

        public IPenMaintenance PenMaintenance
        {
            get { return _iPenImpl.PenMaintenance; }
        }

        public IPenStrokesPages PenStrokesPages
        {
            get { return _iPenImpl.PenStrokesPages; }
        }

        public IPenProperties PenProperties
        {
            get { return _iPenImpl.PenProperties; }
        }

        public IPenSecurity PenSecurity
        {
            get { return _iPenImpl.PenSecurity; }
        }

        public IPenHardwareLocation PenHardwareLocation
        {
            get { return _iPenImpl.PenHardwareLocation; }
        }

        public IPenUpgradeable PenUpgradeable
        {
            get { return _iPenImpl.PenUpgradeable; }
        }

        public IPenStrokes PenStrokes
        {
            get { return _iPenImpl.PenStrokes; }
        }

        public IErrorPen ErrorPen
        {
            get { return _iPenImpl.ErrorPen; }
        }

        public IPenConnection PenConnection
        {
            get { return _iPenImpl.PenConnection; }
        }

        /// <summary>
        /// Comes from IPenImpl, not from _iPenButtonConfigurationImpl, so this getter and the
        /// PenButtons property can be backed by different objects.
        /// </summary>
        public IPenButtonConfiguration PenButtonConfiguration
        {
            get { return _iPenImpl.PenButtonConfiguration; }
        }

        public IScreenCalibrationData ScreenCalibrationData
        {
            get { return _iPenImpl.ScreenCalibrationData; }
        }

        public IPenPairing PenPairing
        {
            get { return _iPenImpl.PenPairing; }
        }

        public IPenHidMode PenHidMode
        {
            get { return _iPenImpl.PenHidMode; }
        }

        /// <summary>
        /// Written in full; it names the same Client namespace interface that the unqualified name
        /// would resolve to here.
        /// </summary>
        public Evmetix.Live.PenAccess.Client.IPenStreaming PenStreaming
        {
            get { return _iPenImpl.PenStreaming; }
        }

        public IPenNotifications PenNotifications
        {
            get { return _iPenImpl.PenNotifications; }
        }

        public IPenAudio PenAudio
        {
            get { return _iPenImpl.PenAudio; }
        }

        public IPenStrokesSync PenStrokesSync
        {
            get { return _iPenImpl.PenStrokesSync; }
        }

        public IPenSessions PenSessions
        {
            get { return _iPenImpl.PenSessions; }
        }
        #endregion

        // IPen
        #region IPen

        public string GetId()
        {
            return _iPenImpl.GetId();
        }

        public override string ToString()
        {
            // Lets string formatting and logging show the pen's id, following whatever GetId
            // returns from IPenImpl.
            return GetId();
        }

        public PenType GetPenType()
        {
            // Answer comes from IPenImpl, which received PenType.EnterprisePen during
            // initialization.
            return _iPenImpl.GetPenType();
        }

        public int GetBatteryStatus()
        {
            // Battery, VID, PID, firmware and object version are asked of IPenImpl on every call,
            // with nothing cached here.
            return _iPenImpl.GetBatteryStatus();
        }

        public long GetVID()
        {
            return _iPenImpl.GetVID();
        }

        public long GetPID()
        {
            return _iPenImpl.GetPID();
        }

        public string GetFirmareVersion()
        {
            return _iPenImpl.GetFirmareVersion();
        }

        public ushort GetObjectVersion()
        {
            return _iPenImpl.GetObjectVersion();
        }

        public bool IsEmulated()
        {
            return _iPenImpl.IsEmulated();
        }

        #endregion

        // IPenStrokes
        #region IPenStrokes

        public void GetStrokes(EndGetStrokes callback, Object customObject)
        {
            // Overload that returns nothing: callback and customObject pass through, so this
            // method itself gives the caller no strokes.
            _iPenStrokesImpl.GetStrokes(callback, customObject);
        }

        public IPenData[] GetStrokes()
        {
            // Hands back the strokes part's array as it is, without copying or filtering.
            return _iPenStrokesImpl.GetStrokes();
        }

        public void RemoveStrokes()
        {
            _iPenStrokesImpl.RemoveStrokes();
        }
        #endregion

        // IPenHardwareLocation
        #region IPenHardwareLocation

        public uint GetPort()
        {
            // Port and hub come from a part built with no input from this class.
            return _iPenHardwareLocationImpl.GetPort();
        }

        public uint GetHub()
        {
            return _iPenHardwareLocationImpl.GetHub();
        }

        #endregion

        #region IPenProperties

        public object GetProperty(PropertyID propertyId)
        {
            // The result is untyped, so callers cast per PropertyID. The id is not checked against
            // _supportedProperies here.
            return _iPenPropertiesImpl.GetProperty(propertyId);
        }

        public void SetProperty(PropertyID propertyId, object value)
        {
            // Value goes on as an object without a type check, leaving mismatches to the
            // properties part.
            _iPenPropertiesImpl.SetProperty(propertyId, value);
        }

        public bool HasProperty(PropertyID propertyId)
        {
            return _iPenPropertiesImpl.HasProperty(propertyId);
        }

        public PropertyID[] GetSupportedProperties()
        {
            // Backed by the static array given at construction; whether callers get that shared
            // instance or a copy is decided by the properties part.
            return _iPenPropertiesImpl.GetSupportedProperties();
        }

        #endregion

        #region IPenUpgradable

        public IPenUpgrader CreateUpgrader(byte[] firmwarePackage)
        {
            // Firmware bytes are forwarded unchecked to the upgrade part, which was built with
            // this object and the identity.
            return _iPenUpgradeableImpl.CreateUpgrader(firmwarePackage);
        }

        #endregion

        #region ILowLevelPen

        public Stream Get(string id)
        {
            // Synchronous read; the next overload delivers the result through EndGet instead,
            // carrying customObject along.
            return _iLowLevelPenImpl.Get(id);
        }

        public void Get(string id, EndGet callback, object customObject)
        {
            _iLowLevelPenImpl.Get(id, callback, customObject);
        }

        public void Set(string id, Stream data)
        {
            // The Stream is passed on untouched, not rewound or disposed, so the caller keeps
            // ownership of it.
            _iLowLevelPenImpl.Set(id, data);
        }

        public void Set(string id, Stream data, EndSet callback, object customObject)
        {
            _iLowLevelPenImpl.Set(id, data, callback, customObject);
        }

        public void Remove(string id)
        {
            _iLowLevelPenImpl.Remove(id);
        }

        #endregion


        #region IPenMaintenance

        public void FactoryReset()
        {
            // Reset, log retrieval and memory clearing share one maintenance part that received
            // this object at construction.
            _iPenMaintenanceImpl.FactoryReset();
        }
        public byte[][] GetPenLogs()
        {
            return _iPenMaintenanceImpl.GetPenLogs();
        }

        public void ClearMemory()
        {
            _iPenMaintenanceImpl.ClearMemory();
        }

        #endregion

        #region IErrorPen

        public PEN_ERROR GetError()
        {
            // General and pen-specific error codes come from the same error part; Recover below
            // returns its PEN_ERROR as is.
            return _ierrorPenImpl.GetError();
        }

        public ulong GetPenSpecificError()
        {
            return _ierrorPenImpl.GetPenSpecificError();
        }

        public PEN_ERROR Recover()
        {
            return _ierrorPenImpl.Recover();
        }

        #endregion

        #region IPenConnection

        public ConnectionType GetConnection()
        {
            // Read from the connection part on each call.
            return _iPenConnectionImpl.GetConnection();
        }
        #endregion

        #region IPenMemory

        public long GetTotalMemory()
        {
            // Total and used memory are forwarded separately; no free-space value is derived here.
            return _iPenMemoryImpl.GetTotalMemory();
        }

        public long GetUsedMemory()
        {
            return _iPenMemoryImpl.GetUsedMemory();
        }

        #endregion

        #region IPenButtonConfiguration

        public ButtonConfiguration GetButtonConfiguration(PenButton penButton)
        {
            // The button enum goes to the button part unchanged; HasButton lets callers check a
            // button before asking for its configuration.
            return _iPenButtonConfigurationImpl.GetButtonConfiguration(penButton);
        }

        public void SetButtonConfiguration(PenButton button, ButtonConfiguration configuration)
        {
            // The configuration is stored only through the button part; this class keeps no copy.
            _iPenButtonConfigurationImpl.SetButtonConfiguration(button, configuration);
        }

        public bool HasButton(PenButton penButton)
        {
            return _iPenButtonConfigurationImpl.HasButton(penButton);
        }

        public PenButton[] PenButtons
        {
            // Property on this object, read from the button part. By contrast, the
            // PenButtonConfiguration getter returns whatever IPenImpl exposes.
            get { return _iPenButtonConfigurationImpl.PenButtons; }
        }

        #endregion

        #region IScreenCalibrationData

        public void SetScreenCalibrationData(ScreenCalibrationData screenCalibrationData)
        {
            // Calibration data goes to a part built with no arguments.
            _iScreenCalibrationDataImpl.SetScreenCalibrationData(screenCalibrationData);
        }

        #endregion

        // IPenPairing
        #region IPenPairing

        public void SetDiscoverable(DiscoveryInfo discoveryInfo)
        {
            // Pairing calls reach a part that was built with no arguments.
            _iPenPairingImpl.SetDiscoverable(discoveryInfo);
        }

        public void DeleteDiscoveryInfo(string associatedBtAddress)
        {
            _iPenPairingImpl.DeleteDiscoveryInfo(associatedBtAddress);
        }

        #endregion

        // IPenHidMode
        #region IPenHidMode

        public PenHidMode GetMode(string associatedBtAddress)
        {
            // The associated Bluetooth address passes through unchanged to the HID mode part for
            // both GetMode and SetMode.
            return _iPenHidModeImpl.GetMode(associatedBtAddress);
        }

        public void SetMode(PenHidMode mode, string associatedBtAddress)
        {
            _iPenHidModeImpl.SetMode(mode, associatedBtAddress);
        }

        #endregion

        #region IPenSecurity

        public bool IsLocked()
        {
            // Lock and password state are queried live from the security part.
            return _iPenSecurityImpl.IsLocked();
        }

        public bool IsPasswordSet()
        {
            return _iPenSecurityImpl.IsPasswordSet();
        }

        public void Unlock(string password)
        {
            // The password, null or empty included, is forwarded as given, so validation is left
            // to the security part.
            _iPenSecurityImpl.Unlock(password);
        }

        public string GetPasswordHint()
        {
            return _iPenSecurityImpl.GetPasswordHint();
        }

        public void SetPassword(string oldPassword, string newPassword, string newPasswordHint)
        {
            // Argument order old, new, hint must match the security part's SetPassword, since all
            // three are strings and a swap would still compile.
            _iPenSecurityImpl.SetPassword(oldPassword, newPassword, newPasswordHint);
        }

        public void RemovePassword(string password)
        {
            _iPenSecurityImpl.RemovePassword(password);
        }

        #endregion

        #region IPenSecurity

        /// <summary>
        /// Handlers are attached to and detached from the security part directly; nothing is held
        /// here, and removal needs the same delegate instance that was added.
        /// </summary>
        public event PenUnlockedDelegate Unlocked
        {
            add
            {
                _iPenSecurityImpl.Unlocked += value;
            }
            remove
            {
                _iPenSecurityImpl.Unlocked -= value;
            }
        }

        #endregion

        // IPenNotifications
        #region IPenNotifications
        public void SetNotificationsEnabled(bool enabled)
        {
            // Enable state and filter are separate calls with no record kept on this object.
            _iPenNotificationsImpl.SetNotificationsEnabled(enabled);
        }

        public void SetNotificationsFilter(PenNotificationType type)
        {
            _iPenNotificationsImpl.SetNotificationsFilter(type);
        }
        #endregion

        #region IPenPatternLicense
        public string GetPatternLicense()
        {
            // Each licence field is fetched by its own call to the pattern licence part, so this
            // class does not combine them into one consistent read.
            return _iPenPatternLicenseImpl.GetPatternLicense();
        }

        public ulong GetPenId()
        {
            return _iPenPatternLicenseImpl.GetPenId();
        }

        public ulong GetExpiration()
        {
            return _iPenPatternLicenseImpl.GetExpiration();
        }

        public ulong GetDuration()
        {
            return _iPenPatternLicenseImpl.GetDuration();
        }

        public string GetSignature()
        {
            return _iPenPatternLicenseImpl.GetSignature();
        }
        #endregion

        #region IProgressCallback
        /// <summary>
        /// Field-like event kept on this object, unlike Unlocked, whose handlers live on the
        /// security part.
        /// </summary>
        public event ApiProgressDelegate Progress;

        /// <summary>
        /// Percent values are not range-checked, and delivery is left to EventSynchronizer, which
        /// receives the raise as a lambda.
        /// </summary>
        public void PenProgressing(int progressPercents)
        {
            EventSynchronizer.SendProgressEvent(() =>
            {
                // Checked when the lambda runs, so only handlers present at that moment are
                // called; with none attached nothing happens.
                if (Progress != null)
                {
                    // The sender is this wrapper, the same object callers hold as their pen.
                    Progress(this, progressPercents);
                }
            });
        }
        #endregion

        #region IPenArchiveInfo

        public string GetItems()
        {
            // Both GetItems overloads return the archive info part's string unparsed; the second
            // adds a ulong startTime.
            return _iPenArchiveInfoImpl.GetItems();
        }

        public string GetItems(ulong startTime)
        {
            return _iPenArchiveInfoImpl.GetItems(startTime);
        }

        public int PutItem(string docID, uint copy)
        {
            // The int from the archive info part is returned without interpretation.
            return _iPenArchiveInfoImpl.PutItem(docID,copy);
        }


        #endregion
    }
}
