/*
 * Presents a Galileo-type pen to the client library as one object that satisfies many pen
 * interfaces, and forwards each interface member to a separate helper object that does the work.
 * The constructor builds all of these helpers in one pass from the pen identity. Helpers that need
 * to refer back to the pen are given this object. The IPen accessor properties are answered by the
 * general IPenImpl helper, while direct interface methods go to their own helper fields. Progress
 * reports come in through PenProgressing and are raised as the Progress event via
 * EventSynchronizer.
 */
using Evmetix.Live.PenAccess.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// The interface list decides what callers can cast this object to. IPenStrokes, IPenEncryption
    /// and IPenSecurity are not in it, so a cast to them fails even though accessors such as
    /// PenStrokes exist; what those accessors return is decided by IPenImpl.
    /// </summary>
    internal class GalileoPenImpl :
          IPen
        , IPenProperties
        , IPenUpgradeable
        , ILowLevelPen
        , IPenMaintenance
        , IErrorPen
        , IPenConnection
        , IProgressCallback
        , IPenHardwareLocation
        , IPenMemory
        , IPenButtonConfiguration
        , IScreenCalibrationData
        , IPenPairing
        , IPenNotifications
        , IPenPatternLicense
        , IPenArchiveInfo
    {
        /// <summary>
        /// General helper built with PenType.Galileo. It serves the identity getters (id, type,
        /// battery, VID, PID, firmware and object version, emulation flag) and every IPen accessor
        /// property below.
        /// </summary>
        private IPenImpl _iPenImpl;
        private IPenPropertiesImpl _iPenPropertiesImpl;
        private IPenUpgradeableImpl _iPenUpgradeableImpl;
        private ILowLevelPenImpl _iLowLevelPenImpl;        
        private IPenMaintenanceImpl _iPenMaintenanceImpl;
        private IErrorPenImpl _ierrorPenImpl;
        private IPenHardwareLocationImpl _iPenHardwareLocationImpl;
        private IPenConnectionImpl _iPenConnectionImpl;
        private IPenMemoryImpl _iPenMemoryImpl;
        private IPenButtonConfigurationImpl _iPenButtonConfigurationImpl;
        private IScreenCalibrationDataImpl _iScreenCalibrationDataImpl;
        /// <summary>
        /// Named without the Impl suffix, unlike its neighbours. It holds the IPenPairingImpl used
        /// by SetDiscoverable and DeleteDiscoveryInfo.
        /// </summary>
        private IPenPairingImpl _iPenPairing;
        private IPenNotificationsImpl _iPenNotificationsImpl;
        private IPenPatternLicenseImpl _iPenPatternLicenseImpl;
        private IPenArchiveInfoImpl _iPenArchiveInfoImpl;

        /// <summary>
        /// Static, so one array is shared by every Galileo instance and handed to
        /// IPenPropertiesImpl at construction. Its three entries are the properties this pen type
        /// advertises, and adding an ID here changes that for all Galileo pens.
        /// </summary>
        private static PropertyID[] _supportedProperies = new PropertyID[]
        {
            PropertyID.PEN_PROPERTY_PENDOWNSENSITIVITY,
            PropertyID.PEN_PROPERTY_LEDON,
            PropertyID.PEN_PROPERTY_REALTIME_CLOCK,
        };

        /// <summary>
        /// Every helper field is assigned before the constructor returns, so the forwarding members
        /// below can rely on non-null helpers once construction has finished.
        /// </summary>
        public GalileoPenImpl(IPenIdentity identity)
        {
            InitializeImplementations(identity);
        }
		
		// IPen
        public IPenMemory PenMemory
        {
            // This property and the others through PenSessions forward to IPenImpl, which was
            // built with a reference to this object. They do not read the other helper fields of
            // this class, so what each one returns is decided by IPenImpl.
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

        public IPenStreaming PenStreaming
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

        public string GetId()
        {
            return _iPenImpl.GetId();
        }
        
        /// <summary>
        /// Returns the id supplied by IPenImpl, so logs and string formatting show the pen's
        /// identifier rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return GetId();
        }

        public PenType GetPenType()
        {
            return _iPenImpl.GetPenType();
        }

        public int GetBatteryStatus()
        {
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

        /// <see cref="IPen.IsEmulated"/>
        public bool IsEmulated()
        {
            return _iPenImpl.IsEmulated();
        }

        /// <see cref="IPenHardwareLocation.GetPort"/>
        public uint GetPort()
        {
            // Port and hub come from IPenHardwareLocationImpl, which is constructed without the
            // pen identity and without this object.
            return _iPenHardwareLocationImpl.GetPort();
        }

        /// <see cref="IPenHardwareLocation.GetHub"/>
        public uint GetHub()
        {
            return _iPenHardwareLocationImpl.GetHub();
        }
        
        // IProgressCallback
        public event ApiProgressDelegate Progress;
        /// <summary>
        /// Entry point of IProgressCallback. The percentage reaches subscribers unchanged: a report
        /// of 40 arrives as 40, with this pen as the sender.
        /// </summary>
        public void PenProgressing(int progressPercents)
        {
            // Raising is handed to EventSynchronizer instead of being done inline, so subscribers
            // run wherever and whenever the synchronizer executes the delegate.
            EventSynchronizer.SendProgressEvent(() =>
            {
                // The null test is inside the delegate, so the subscriber list is read when the
                // delegate runs. With no subscribers at that moment, the report is dropped.
                if (Progress != null)
                {
                    Progress(this, progressPercents);
                }
            });
        }

        /// <see cref="IPenProperties.GetProperty"/>
        public object GetProperty(PropertyID propertyId)
        {
            // Property values are returned as object, so callers must cast to the type that
            // IPenPropertiesImpl supplies for each PropertyID.
            return _iPenPropertiesImpl.GetProperty(propertyId);
        }

        /// <see cref="IPenProperties.SetProperty"/>
        public void SetProperty(PropertyID propertyId, object value)
        {
            // The value is forwarded untyped, and any check of its type or range against the
            // property ID is left to IPenPropertiesImpl.
            _iPenPropertiesImpl.SetProperty(propertyId, value);
        }

        /// <see cref="IPenProperties.HasProperty"/>
        public bool HasProperty(PropertyID propertyId)
        {
            return _iPenPropertiesImpl.HasProperty(propertyId);
        }

        /// <see cref="IPenProperties.GetSupportedProperties"/>
        public PropertyID[] GetSupportedProperties()
        {
            // Answered by IPenPropertiesImpl, which was given the three-entry static list above
            // when it was built.
            return _iPenPropertiesImpl.GetSupportedProperties();
        }
		
        /// <see cref="IPenUpgradeable.CreateUpgrader"/>
        public IPenUpgrader CreateUpgrader(byte[] firmwarePackage)
        {
            // The firmware package bytes are passed on as given. Any validation and the upgrade
            // itself are left to IPenUpgradeableImpl and the upgrader it returns.
            return _iPenUpgradeableImpl.CreateUpgrader(firmwarePackage);
        }

        /// <see cref="ILowLevelPen.Get(string)"/>
        public Stream Get(string id)
        {
            return _iLowLevelPenImpl.Get(id);
        }

        /// <see cref="ILowLevelPen.Get(string, EndGet, object)"/>
        public void Get(string id, EndGet callback, object customObject)
        {
            // Callback form of Get. The customObject is forwarded untouched alongside the
            // callback, and this method itself returns nothing.
            _iLowLevelPenImpl.Get(id, callback, customObject);
        }

        /// <see cref="ILowLevelPen.Set(string, Stream)"/>
        public void Set(string id, Stream data)
        {
            _iLowLevelPenImpl.Set(id, data);
        }

        /// <see cref="ILowLevelPen.Set(string, Stream, EndSet, object)"/>
        public void Set(string id, Stream data, EndSet callback, object customObject)
        {
            // Callback form of Set. The stream, callback and customObject go to the helper
            // together, so the caller must not treat the stream as free to reuse until the helper
            // is done with it.
            _iLowLevelPenImpl.Set(id, data, callback, customObject);
        }

        /// <see cref="ILowLevelPen.Remove"/>
        public void Remove(string id)
        {
            _iLowLevelPenImpl.Remove(id);
        }

        /// <see cref="IPenMaintenance.FactoryReset"/>
        public void FactoryReset()
        {
            _iPenMaintenanceImpl.FactoryReset();
        }

        /// <see cref="IPenMaintenance.GetPenLogs"/>
        public byte[][] GetPenLogs()
        {
            return _iPenMaintenanceImpl.GetPenLogs();
        }

        /// <see cref="IPenMaintenance.ClearMemory"/>
        public void ClearMemory()
        {
            _iPenMaintenanceImpl.ClearMemory();
        }

        /// <see cref="IErrorPen.GetError"/>
        public PEN_ERROR GetError()
        {
            return _ierrorPenImpl.GetError();
        }

        /// <see cref="IErrorPen.GetPenSpecificError"/>
        public ulong GetPenSpecificError()
        {
            return _ierrorPenImpl.GetPenSpecificError();
        }

        /// <see cref="IErrorPen.Recover"/>
        public PEN_ERROR Recover()
        {
            return _ierrorPenImpl.Recover();
        }

        /// <see cref="IPenConnection.GetConnection"/>
        public ConnectionType GetConnection()
        {
            return _iPenConnectionImpl.GetConnection();
        }
		
        /// <see cref="IPenMemory.GetTotalMemory"/>
        public long GetTotalMemory()
        {
            // Total and used memory are separate calls to the memory helper, which was built with
            // the identity only.
            return _iPenMemoryImpl.GetTotalMemory();
        }

        /// <see cref="IPenMemory.GetUsedMemory"/>
        public long GetUsedMemory()
        {
            return _iPenMemoryImpl.GetUsedMemory();
        }

        /// <see cref="IPenButtonConfiguration.GetButtonConfiguration"/>
        public ButtonConfiguration GetButtonConfiguration(PenButton penButton)
        {
            return _iPenButtonConfigurationImpl.GetButtonConfiguration(penButton);
        }

        /// <see cref="IPenButtonConfiguration.SetButtonConfiguration"/>
        public void SetButtonConfiguration(PenButton button, ButtonConfiguration configuration)
        {
            // The button and its configuration are forwarded together, so validity of the pairing
            // (for example a button HasButton rejects) is checked, if at all, by the helper.
            _iPenButtonConfigurationImpl.SetButtonConfiguration(button, configuration);
        }

        /// <see cref="IPenButtonConfiguration.HasButton"/>
        public bool HasButton(PenButton penButton)
        {
            return _iPenButtonConfigurationImpl.HasButton(penButton);
        }

        /// <see cref="IPenButtonConfiguration.PenButtons"/>
        public PenButton[] PenButtons
        {
            get { return _iPenButtonConfigurationImpl.PenButtons; }
        }

        /// <see cref="IScreenCalibrationData.SetScreenCalibrationData"/>
        public void SetScreenCalibrationData(ScreenCalibrationData screenCalibrationData)
        {
            // The calibration helper is built without arguments, so the data it receives here is
            // the only pen-specific input it gets from this class.
            _iScreenCalibrationDataImpl.SetScreenCalibrationData(screenCalibrationData);
        }

        /// <see cref="IPenPairing.SetDiscoverable"/>
        public void SetDiscoverable(DiscoveryInfo discoveryInfo)
        {
            _iPenPairing.SetDiscoverable(discoveryInfo);
        }

        /// <see cref="IPenPairing.DeleteDiscoveryInfo"/>
        public void DeleteDiscoveryInfo(string associatedBtAddress)
        {
            _iPenPairing.DeleteDiscoveryInfo(associatedBtAddress);
        }

        /// <see cref="IPenNotifications.SetNotificationsEnabled"/>
        public void SetNotificationsEnabled(bool enabled)
        {
            _iPenNotificationsImpl.SetNotificationsEnabled(enabled);
        }

        /// <see cref="IPenNotifications.SetNotificationsFilter"/>
        public void SetNotificationsFilter(PenNotificationType type)
        {
            _iPenNotificationsImpl.SetNotificationsFilter(type);
        }

        /// <see cref="IPenPatternLicense.GetPatternLicense"/>
        public string GetPatternLicense()
        {
            // The license fields are read through separate helper calls, one member each.
            return _iPenPatternLicenseImpl.GetPatternLicense();
        }

        /// <see cref="IPenPatternLicense.GetPenId"/>
        public ulong GetPenId()
        {
            return _iPenPatternLicenseImpl.GetPenId();
        }

        /// <see cref="IPenPatternLicense.GetExpiration"/>
        public ulong GetExpiration()
        {
            return _iPenPatternLicenseImpl.GetExpiration();
        }

        /// <see cref="IPenPatternLicense.GetDuration"/>
        public ulong GetDuration()
        {
            return _iPenPatternLicenseImpl.GetDuration();
        }

        /// <see cref="IPenPatternLicense.GetSignature"/>
        public string GetSignature()
        {
            return _iPenPatternLicenseImpl.GetSignature();
        }

        /// <see cref="IPenArchiveInfo.GetItems()"/>
        public string GetItems()
        {
            return _iPenArchiveInfoImpl.GetItems();
        }

        /// <see cref="IPenArchiveInfo.GetItems(ulong)"/>
        public string GetItems(ulong startTime)
        {
            // Overload that passes a start time through. The unit and meaning of startTime are
            // left to IPenArchiveInfoImpl.
            return _iPenArchiveInfoImpl.GetItems(startTime);
        }

        /// <see cref="IPenArchiveInfo.PutItem"/>
        public int PutItem(string docID, uint copy)
        {
            // The document id and copy number go to the helper unchanged, and its integer result
            // is returned as is.
            return _iPenArchiveInfoImpl.PutItem(docID, copy);
        }

        /// <summary>
        /// Builds each helper in a fixed order. Helpers given this receive a partly built object:
        /// fields assigned after them are still null while their constructors run.
        /// </summary>
        private void InitializeImplementations(IPenIdentity identity)
        {
            // Created first and tagged PenType.Galileo, which GetPenType reports through it. If a
            // later helper's constructor reads IPen members from this object, it works only
            // because this field is already set.
            _iPenImpl = new IPenImpl(this, identity, PenType.Galileo);
            // Receives the shared static list, which is what makes Galileo pens advertise their
            // particular properties.
            _iPenPropertiesImpl = new IPenPropertiesImpl(identity, _supportedProperies);
            _iPenUpgradeableImpl = new IPenUpgradeableImpl(this, identity);
            _iLowLevelPenImpl = new ILowLevelPenImpl(this, identity);
            _iPenMaintenanceImpl = new IPenMaintenanceImpl(this, identity);
            _ierrorPenImpl = new IErrorPenImpl(this, identity);
            // The hardware location, button configuration, calibration and pairing helpers take no
            // arguments at all: neither the identity nor this object.
            _iPenHardwareLocationImpl = new IPenHardwareLocationImpl();
            _iPenConnectionImpl = new IPenConnectionImpl(identity);
            _iPenMemoryImpl = new IPenMemoryImpl(identity);
            _iPenButtonConfigurationImpl = new IPenButtonConfigurationImpl();
            _iScreenCalibrationDataImpl = new IScreenCalibrationDataImpl();
            _iPenPairing = new IPenPairingImpl();
            _iPenNotificationsImpl = new IPenNotificationsImpl(identity);
            _iPenPatternLicenseImpl = new IPenPatternLicenseImpl(identity);
            // Assigned last. Any helper constructor that reached into this object for archive
            // information would find this field still null.
            _iPenArchiveInfoImpl = new IPenArchiveInfoImpl(this, identity);
        }
    }

}
