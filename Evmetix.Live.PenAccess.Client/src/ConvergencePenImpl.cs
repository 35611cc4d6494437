/*
 * Builds a pen object of the ConvergencePen type that answers many interfaces by handing each call
 * to a separate part object, one per interface family. InitializeImplementations creates every
 * part from the one IPenIdentity given to the constructor and also passes this object to several
 * of them. IPenImpl receives the pen type, and the properties part receives the static list of
 * PropertyID values. Apart from Progress, PenProgressing and ToString, every public member hands
 * its arguments and result to a part unchanged. The object keeps no state beyond the part
 * references and the Progress handlers.
 */
using Evmetix.Live.PenAccess.Common;
using System.IO;
using System;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Internal, so code outside the assembly reaches it only through the interfaces it implements,
    /// each of which maps onto one of the part fields below.
    /// </summary>
    internal class ConvergencePenImpl : IPen, IPenStrokes, IPenMemory, IPenProperties, IPenUpgradeable, ILowLevelPen, IPenMaintenance, IErrorPen, IProgressCallback, IPenHardwareLocation, IPenConnection, IPenSecurity, IPenHidMode, IPenPairing, IScreenCalibrationData, IPenStreaming, IPenStreamWithFeature, IPenNotifications, IPenAudio, IPenStrokesSync, IPenSessions, IPenPatternLicense, IPenArchiveInfo
    {
        /// <summary>
        /// Core part: it answers the IPen queries and also supplies every getter in the IPenImpl
        /// region. PenMemory, PenSecurity and the rest therefore come from here, not from the
        /// fields that back this class's own methods.
        /// </summary>
        private IPenImpl _iPenImpl;
        private IPenMemoryImpl _iPenMemoryImpl;
        private IPenPropertiesImpl _iPenPropertiesImpl;
        private IPenUpgradeableImpl _iPenUpgradeableImpl;
        private ILowLevelPenImpl _iLowLevelPenImpl;
        private IPenMaintenanceImpl _iPenMaintenanceImpl;
        private IErrorPenImpl _ierrorPenImpl;
        private IPenStrokesImpl _iPenStrokesImpl;
        /// <summary>
        /// Declared with the concrete part types, so only the constructor decides which
        /// implementation each interface family gets.
        /// </summary>
        private IPenHardwareLocationImpl _iPenHardwareLocationImpl;
        private IPenConnectionImpl _iPenConnectionImpl;
        private IPenSecurityImpl _iPenSecurityImpl;
        private IPenHidModeImpl _iPenHidModeImpl;
        private IPenPairingImpl _iPenPairingImpl;
        private IScreenCalibrationDataImpl _iScreenCalibrationDataImpl;
        /// <summary>
        /// These two are typed as the public interfaces rather than a concrete part class. The
        /// constructor still stores IPenStreamingImpl and IPenStreamWithFeatureImpl instances in
        /// them, and the forwarding methods only need the interface members.
        /// </summary>
        private IPenStreaming _iPenStreamingImpl;
        private IPenStreamWithFeature _iPenStreamWithFeatureImpl;
        private IPenNotificationsImpl _iPenNotificationsImpl;
        private IPenAudioImpl _iPenAudioImpl;
        private IPenStrokesSyncImpl _iPenStrokesSyncImpl;
        private IPenSessionsImpl _iPenSessionsImpl;
        private IPenPatternLicenseImpl _iPenPatternLicenseImpl;
        private IPenArchiveInfoImpl _ipenArchiveInfoImpl;

        /// <summary>
        /// Static, so every ConvergencePenImpl shares this one array instance. It is the only place
        /// this class names which PropertyID values go to the properties part, so adding or
        /// dropping a property for this pen type means editing this list.
        /// </summary>
        private static PropertyID[] _supportedProperies = new PropertyID[] { PropertyID.BluetoothHidModeAssociatedBluetoothAddress, PropertyID.BluetoothHidModeConnectedDeviceName, PropertyID.BluetoothHidModeLockedAssociation, PropertyID.BluetoothIdentifier, PropertyID.BluetoothName, PropertyID.BluetoothPasskeyLength, PropertyID.BluetoothRssi, PropertyID.DeviceStoredPatternLicense, PropertyID.DeviceStoredPatternLicenseDuration, PropertyID.DeviceStoredPatternLicenseExpiration, PropertyID.DeviceStoredPatternLicenseDecodedSignature, PropertyID.DeviceStoredPatternLicensePenId, PropertyID.IsEllipticScreenCalibrationDataApplicable, PropertyID.IsEnterpriseCompatible, PropertyID.IsInvisibleInk, PropertyID.IsPaperBookDeviceFeatureEnabled, PropertyID.IsPasswordEnabled, PropertyID.IsPressureCalibrated, PropertyID.IsPressureSupported, PropertyID.IsPressureSupportedOnHardware, PropertyID.IsSelfCalibrationStatusVisible, PropertyID.IsStreamFeaturesSupported, PropertyID.IsUsb2CompatibleA, PropertyID.IsUsb2CompatibleB, PropertyID.IsUsbTransportSupportedA, PropertyID.IsUsbTransportSupportedB, PropertyID.UsbTransportIdA, PropertyID.UsbTransportIdB, PropertyID.PenAutoOffDurationMS, PropertyID.PenBluetoothEnabled, PropertyID.PenLEDOnWriteEnabled, PropertyID.PenSleepWhenStoppedWritingEnabled, PropertyID.SelfCalibrationDifficulty, PropertyID.ScreenCalibrationDataEllipseBooked, PropertyID.ScreenCalibrationDataEllipseConfidence, PropertyID.ScreenCalibrationDataEllipseCenter, PropertyID.ScreenCalibrationDataEllipseScale, PropertyID.ScreenCalibrationDataEllipsePcaVector, PropertyID.AllNotificationTypes, PropertyID.DeviceStoredBatteryLevel, PropertyID.IsAmbientLightSensorEnabled, PropertyID.IsBatteryLevelNotificationEnabled, PropertyID.IsSampleRateSupported, PropertyID.PenFirmwareVersion, PropertyID.PenLedBrightness, PropertyID.PenMediaStoreSize, PropertyID.PenMediaStoreUsedMemory, PropertyID.PenPID, PropertyID.PenSampleRate, PropertyID.PenType, PropertyID.PenVID, PropertyID.SupportedLedBrightnesses, PropertyID.SupportedSampleRates, PropertyID.PenNtpSyncIdle, PropertyID.LedConfiguration };

        /// <summary>
        /// The identity is not kept on this object; it is only handed on to the parts during
        /// initialization.
        /// </summary>
        public ConvergencePenImpl(IPenIdentity identity)
        {
            InitializeImplementations(identity);
        }

        /// <summary>
        /// The order of assignments matters because several constructors receive this while it is
        /// only partly built. For example, when IPenImpl is created first, every other field is
        /// still null. A part that called back into this object from its own constructor would find
        /// the members backed by later fields unusable.
        /// </summary>
        private void InitializeImplementations(IPenIdentity identity)
        {
            // Only IPenImpl is told the pen type, and GetPenType reads its answer from this part.
            _iPenImpl = new IPenImpl(this, identity, PenType.ConvergencePen);
            _iPenMemoryImpl = new IPenMemoryImpl(identity);
            // The shared static array goes to the properties part, which is what GetProperty,
            // SetProperty, HasProperty and GetSupportedProperties forward to.
            _iPenPropertiesImpl = new IPenPropertiesImpl(identity, _supportedProperies);
            // The upgrade, low-level, maintenance, error and strokes parts all get this object as
            // well as the identity; the memory part just above gets only the identity.
            _iPenUpgradeableImpl = new IPenUpgradeableImpl(this, identity);
            _iLowLevelPenImpl = new ILowLevelPenImpl(this,identity);
            _iPenMaintenanceImpl = new IPenMaintenanceImpl(this,identity);
            _ierrorPenImpl = new IErrorPenImpl(this, identity);
            _iPenStrokesImpl = new IPenStrokesImpl(this,identity);
            // Built with no arguments, so nothing this class holds, neither the identity nor this
            // object, shapes what GetPort and GetHub return.
            _iPenHardwareLocationImpl = new IPenHardwareLocationImpl();
            _iPenSecurityImpl = new IPenSecurityImpl(identity);
            _iPenConnectionImpl = new IPenConnectionImpl(identity);
            _iPenHidModeImpl = new IPenHidModeImpl(identity);
            // Pairing and screen calibration parts are likewise built with no arguments, so
            // SetDiscoverable, DeleteDiscoveryInfo and SetScreenCalibrationData forward to parts
            // that never see the identity from here.
            _iPenPairingImpl = new IPenPairingImpl();
            _iScreenCalibrationDataImpl = new IScreenCalibrationDataImpl();
            _iPenStreamingImpl = new IPenStreamingImpl(identity);
            _iPenNotificationsImpl = new IPenNotificationsImpl(identity);
            _iPenAudioImpl = new IPenAudioImpl(identity);
            // Strokes sync, sessions and, below, archive info receive this object too, while
            // streaming, notifications, audio, stream-with-feature and pattern license get only
            // the identity.
            _iPenStrokesSyncImpl = new IPenStrokesSyncImpl(this, identity);
            _iPenSessionsImpl = new IPenSessionsImpl(this, identity);
            _iPenStreamWithFeatureImpl = new IPenStreamWithFeatureImpl(identity);
            _iPenPatternLicenseImpl = new IPenPatternLicenseImpl(identity);
            _ipenArchiveInfoImpl = new IPenArchiveInfoImpl(this, identity);
        }

        #region IProgressCallback
        /// <summary>
        /// Field-like event whose handlers live on this object, unlike Unlocked, whose handlers are
        /// stored on the security part.
        /// </summary>
        public event ApiProgressDelegate Progress;

        /// <summary>
        /// The percentage is not range-checked, so any int, including negatives or values over 100,
        /// reaches subscribers exactly as given. Raising is wrapped in a lambda for
        /// EventSynchronizer, so the thread and timing of delivery are decided there.
        /// </summary>
        public void PenProgressing(int progressPercents)
        {
            EventSynchronizer.SendProgressEvent(() =>
            {
                // The null test sits inside the lambda, so it sees the handlers attached when the
                // synchronizer runs it. With no handlers the lambda simply does nothing.
                if (Progress != null)
                {
                    // The sender is this wrapper, not whichever part reported progress, so a
                    // handler sees the same object the caller holds as its pen.
                    Progress(this, progressPercents);
                }
            });
        }
        #endregion

        // IPenImpl 
        #region IPenImpl
        public IPenMemory PenMemory
        {
            // Returns what IPenImpl exposes, not _iPenMemoryImpl directly, so which object comes
            // back is decided there. Every getter in this region works the same way.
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

        public IPenUpgradeable PenUpgradeable
        {
            get { return _iPenImpl.PenUpgradeable; }
        }

        public IPenStrokes PenStrokes
        {
            get { return _iPenImpl.PenStrokes; }
        }

        public IPenHardwareLocation PenHardwareLocation
        {
            get { return _iPenImpl.PenHardwareLocation; }
        }

        public IErrorPen ErrorPen
        {
            get { return _iPenImpl.ErrorPen; }
        }

        public IPenConnection PenConnection
        {
            get { return _iPenImpl.PenConnection; }
        }

        public IPenButtonConfiguration PenButtonConfiguration
        {
            // This getter exists even though this class does not itself implement
            // IPenButtonConfiguration or hold a button part; its value comes entirely from
            // IPenImpl.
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
        /// Written in full, but inside this namespace the unqualified IPenStreaming in the class
        /// header resolves to this same interface.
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
            // Lets string formatting and logging show the pen's id. It goes through GetId, so it
            // follows whatever IPenImpl returns, including null.
            return GetId();
        }

        public PenType GetPenType()
        {
            // Comes from IPenImpl, which received PenType.ConvergencePen during initialization.
            return _iPenImpl.GetPenType();
        }

        public int GetBatteryStatus()
        {
            // Battery status, VID, PID, firmware and object version are all read from IPenImpl
            // with no caching, so each call asks the part again.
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
            // Forwarded like the other IPen queries; this class does not branch on whether the pen
            // is emulated.
            return _iPenImpl.IsEmulated();
        }

        #endregion

        // IPenStrokes
        #region IPenStrokes

        public void GetStrokes(EndGetStrokes callback, Object customObject)
        {
            // Overload that returns nothing: callback and customObject go to the strokes part
            // unchanged, so this method itself gives the caller no strokes.
            _iPenStrokesImpl.GetStrokes(callback, customObject);
        }

        public IPenData[] GetStrokes()
        {
            // Synchronous overload that hands back whatever array the strokes part returns,
            // without filtering or copying here.
            return _iPenStrokesImpl.GetStrokes();
        }

        public void RemoveStrokes()
        {
            // Forwarded with no confirmation or result, so callers learn of failure only from the
            // strokes part.
            _iPenStrokesImpl.RemoveStrokes();
        }
        #endregion

        // IPenMemory
       #region IPenMemory

        public long GetTotalMemory()
        {
            // Total and used memory come from the memory part; this class does not compute free
            // space from them.
            return _iPenMemoryImpl.GetTotalMemory();
        }

        public long GetUsedMemory()
        {
            return _iPenMemoryImpl.GetUsedMemory();
        }

        #endregion

        // IPenProperties
        #region IPenProperties

        public object GetProperty(PropertyID propertyId)
        {
            // Returns object, so the caller must cast to the type the given PropertyID carries.
            // This class does not check the id against _supportedProperies itself.
            return _iPenPropertiesImpl.GetProperty(propertyId);
        }

        public void SetProperty(PropertyID propertyId, object value)
        {
            // The value is passed as an untyped object with no check here, so a wrong type or null
            // is left for the properties part to handle.
            _iPenPropertiesImpl.SetProperty(propertyId, value);
        }

        public bool HasProperty(PropertyID propertyId)
        {
            return _iPenPropertiesImpl.HasProperty(propertyId);
        }

        public PropertyID[] GetSupportedProperties()
        {
            // The list comes from the properties part, which was given the static array above, so
            // whether callers receive that shared array or a copy is settled there.
            return _iPenPropertiesImpl.GetSupportedProperties();
        }

        #endregion

        // IPenUpgradable
        #region IPenUpgradable

        public IPenUpgrader CreateUpgrader(byte[] firmwarePackage)
        {
            // The firmware package bytes are passed on without inspection; the upgrader part was
            // given this object and the identity during initialization.
            return _iPenUpgradeableImpl.CreateUpgrader(firmwarePackage);
        }

        #endregion

        // ILowLevlePen
        #region ILowLevelPen

        public Stream Get(string id)
        {
            // Synchronous read returning a Stream; the overload below instead routes the result
            // through an EndGet callback with the caller's customObject.
            return _iLowLevelPenImpl.Get(id);
        }

        public void Get(string id, EndGet callback, object customObject)
        {
            _iLowLevelPenImpl.Get(id, callback, customObject);
        }

        public void Set(string id, Stream data)
        {
            // The caller's Stream is handed on as it is: this class neither rewinds nor disposes
            // it, so position and lifetime stay the caller's concern.
            _iLowLevelPenImpl.Set(id, data);
        }

        public void Set(string id, Stream data, EndSet callback, object customObject)
        {
            // Callback form of Set; callback and customObject pass through untouched, like the
            // asynchronous Get above.
            _iLowLevelPenImpl.Set(id, data, callback, customObject);
        }

        public void Remove(string id)
        {
            _iLowLevelPenImpl.Remove(id);
        }

        #endregion

        // IPenMaintenance
        #region IPenMaintenance

        public void FactoryReset()
        {
            // Factory reset, log retrieval and memory clearing all go to the maintenance part,
            // which was constructed with this object as well as the identity.
            _iPenMaintenanceImpl.FactoryReset();
        }
        public byte[][] GetPenLogs()
        {
            // Jagged array as returned by the maintenance part, with no flattening here.
            return _iPenMaintenanceImpl.GetPenLogs();
        }

        public void ClearMemory()
        {
            _iPenMaintenanceImpl.ClearMemory();
        }

        #endregion

        // IErrorPen
        #region IErrorPen

        public PEN_ERROR GetError()
        {
            // The general PEN_ERROR code and the ulong pen-specific code come from the same error
            // part, so both describe its state.
            return _ierrorPenImpl.GetError();
        }

        public ulong GetPenSpecificError()
        {
            return _ierrorPenImpl.GetPenSpecificError();
        }

        public PEN_ERROR Recover()
        {
            // Recover hands back the error part's PEN_ERROR result unchanged, the same type
            // GetError reports.
            return _ierrorPenImpl.Recover();
        }

        #endregion
        
        // IPenHardwareLocation
        #region IPenHardwareLocation

        public uint GetPort()
        {
            return _iPenHardwareLocationImpl.GetPort();
        }

        public uint GetHub()
        {
            return _iPenHardwareLocationImpl.GetHub();
        }

        #endregion

        // IPenConnection
        #region IPenConnection

        public ConnectionType GetConnection()
        {
            // Connection type is read from the connection part, which was built with the identity.
            return _iPenConnectionImpl.GetConnection();
        }

        #endregion

        // IPenSecurity
        #region IPenSecurity

        public bool IsLocked()
        {
            // Lock and password state are asked of the security part on every call; nothing is
            // cached here.
            return _iPenSecurityImpl.IsLocked();
        }

        public bool IsPasswordSet()
        {
            return _iPenSecurityImpl.IsPasswordSet();
        }

        public void Unlock(string password)
        {
            // The password string, null or empty included, goes to the security part unchanged, so
            // any checking happens there.
            _iPenSecurityImpl.Unlock(password);
        }

        public string GetPasswordHint()
        {
            return _iPenSecurityImpl.GetPasswordHint();
        }

        public void SetPassword(string oldPassword, string newPassword, string newPasswordHint)
        {
            // Old password, new password and hint are passed in that order, so the argument order
            // must match the security part's SetPassword.
            _iPenSecurityImpl.SetPassword(oldPassword, newPassword, newPasswordHint);
        }

        public void RemovePassword(string password)
        {
            _iPenSecurityImpl.RemovePassword(password);
        }

        #endregion

        #region IPenSecurity

        /// <summary>
        /// Custom accessors store handlers on the security part instead of in a field here.
        /// Removing a handler therefore only works with the same delegate instance that was added,
        /// and it affects the part's list directly.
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

        // IPenHidMode
        #region IPenHidMode

        public PenHidMode GetMode(string associatedBtAddress)
        {
            // The Bluetooth address goes through unchanged to the HID mode part, which also
            // handles SetMode below.
            return _iPenHidModeImpl.GetMode(associatedBtAddress);
        }

        public void SetMode(PenHidMode mode, string associatedBtAddress)
        {
            _iPenHidModeImpl.SetMode(mode, associatedBtAddress);
        }

        #endregion

        // IPenPairing
        #region IPenPairing

        public void SetDiscoverable(DiscoveryInfo discoveryInfo)
        {
            // Discovery info and the address for deletion go to the pairing part, which was built
            // with no arguments.
            _iPenPairingImpl.SetDiscoverable(discoveryInfo);
        }

        public void DeleteDiscoveryInfo(string associatedBtAddress)
        {
            _iPenPairingImpl.DeleteDiscoveryInfo(associatedBtAddress);
        }

        #endregion

        // IScreenCalibrationData
        #region IScreenCalibrationData

        public void SetScreenCalibrationData(ScreenCalibrationData screenCalibrationData)
        {
            // Calibration data is forwarded to a part built with no arguments; the
            // calibration-related PropertyID entries in the static list are served by the
            // properties part instead.
            _iScreenCalibrationDataImpl.SetScreenCalibrationData(screenCalibrationData);
        }

        #endregion

        // IPenStreaming
        #region IPenStreaming
        public void SetStreamingEnabled(bool enabled)
        {
            // Enabling and querying streaming both go to the same part, so IsStreamingEnabled
            // reflects only what that part reports.
            _iPenStreamingImpl.SetStreamingEnabled(enabled);
        }

        public bool IsStreamingEnabled()
        {
            return _iPenStreamingImpl.IsStreamingEnabled();
        }
        #endregion

        // IPenStreamWithFeature
        #region IPenStreamWithFeature
        public void SetStreamFeaturesSettings(Common.PenStreamWithFeatureInfo settings)
        {
            // Two overloads chosen at compile time by the settings type; both reach the same
            // stream-with-feature part.
            _iPenStreamWithFeatureImpl.SetStreamFeaturesSettings(settings);
        }

        public void SetStreamFeaturesSettings(Common.PenStreamWithFeatureInfo2 settings)
        {
            _iPenStreamWithFeatureImpl.SetStreamFeaturesSettings(settings);
        }
        #endregion

        #region IPenPatternLicense
        public string GetPatternLicense()
        {
            // Licence text, pen id, expiration, duration and signature are each fetched separately
            // from the pattern licence part, so consecutive calls are not read as one snapshot
            // here.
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
        
        // IPenNotifications
        #region IPenNotifications
        public void SetNotificationsEnabled(bool enabled)
        {
            // Enabling and filtering are separate calls; this class keeps no record of either
            // setting.
            _iPenNotificationsImpl.SetNotificationsEnabled(enabled);
        }

        public void SetNotificationsFilter(PenNotificationType type)
        {
            _iPenNotificationsImpl.SetNotificationsFilter(type);
        }
        #endregion


        // IPenAudio
        #region IPenAudio

        public void StartAudioRecording(string filename)
        {
            // The file name is handed to the audio part unchanged; this class keeps no recording
            // or playback flag, so the two Is...Started queries ask the part each time.
            _iPenAudioImpl.StartAudioRecording(filename);
        }

        public void StopAudioRecording()
        {
            _iPenAudioImpl.StopAudioRecording();
        }

        public bool IsAudioRecordingStarted()
        {
            return _iPenAudioImpl.IsAudioRecordingStarted();
        }

        public void StartAudioPlayback(string filename, uint offset)
        {
            // The playback offset is a uint passed through unchanged, so it can never be negative.
            _iPenAudioImpl.StartAudioPlayback(filename, offset);
        }

        public void StopAudioPlayback()
        {
            _iPenAudioImpl.StopAudioPlayback();
        }

        public bool IsAudioPlaybackStarted()
        {
            return _iPenAudioImpl.IsAudioPlaybackStarted();
        }

        #endregion

        #region IPenStrokesSync

        public void GetStrokesSyncRange(out long rangeStart, out long rangeEnd)
        {
            // Both out values are filled by the strokes sync part; they can then be passed back
            // into SyncStrokes.
            _iPenStrokesSyncImpl.GetStrokesSyncRange(out rangeStart, out rangeEnd);
        }

        public IPenData SyncStrokes(long rangeStart, long rangeEnd)
        {
            // Returns a single IPenData for the requested range, with no check here that
            // rangeStart is not greater than rangeEnd.
            return _iPenStrokesSyncImpl.SyncStrokes(rangeStart, rangeEnd);
        }

        #endregion

        #region IPenSessions

        public string[] GetSessionNames()
        {
            // Session names, bytes and removal all go to the sessions part, which also received
            // this object during initialization.
            return _iPenSessionsImpl.GetSessionNames();
        }

        public byte[] GetSessionBytes(string sessionName)
        {
            return _iPenSessionsImpl.GetSessionBytes(sessionName);
        }

        public void RemoveSession(string sessionName)
        {
            _iPenSessionsImpl.RemoveSession(sessionName);
        }

        #endregion


        #region IPenArchiveInfo

        public string GetItems()
        {
            // The overload without arguments and the one taking a ulong startTime both return a
            // string from the archive info part, unparsed here.
            return _ipenArchiveInfoImpl.GetItems();
        }

        public string GetItems(ulong startTime)
        {
            return _ipenArchiveInfoImpl.GetItems(startTime);
        }

        public int PutItem(string docID, uint copy)
        {
            // The int result of the archive info part comes back unchanged; this class does not
            // interpret it.
            return _ipenArchiveInfoImpl.PutItem(docID, copy);
        }


        #endregion
    }
}
