/*
 * Wraps one pen identity as a TD50_Tiger pen object that callers reach through many capability
 * interfaces. The constructor builds one helper object per capability from the same identity.
 * Every public member then forwards to its matching helper, so this class holds no pen state
 * beyond those helper references and the Progress event. Helpers built with this receive the
 * object that implements IProgressCallback, and progress passed to PenProgressing reaches Progress
 * subscribers through EventSynchronizer.
 */
using System;
using System.Collections.Generic;
using Evmetix.Live.PenAccess.Common;
using System.IO;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// To change behaviour here, change a helper or the arguments it gets in
    /// InitializeImplementations; the members themselves only pass calls and arguments through
    /// unchanged.
    /// </summary>
    internal class TigerPenImpl 
        : IPen, 
            IPenProperties,
            IPenUpgradeable,
            ILowLevelPen,
            IPenMaintenance,
            IErrorPen,
            IPenConnection,
            Evmetix.Live.PenAccess.Common.IProgressCallback,
            IPenHardwareLocation,
            IPenNotifications,
            IPenPatternLicense,
            IPenArchiveInfo
    {
        /// <summary>
        /// Being static, this one empty array is shared by every instance and is handed to
        /// IPenPropertiesImpl, so any answers about supported properties come from that helper
        /// working from this empty list.
        /// </summary>
        private static PropertyID[] _supportedProperies =
        {
        };

        #region Fields

        /// <summary>
        /// Serves the general IPen members: identity, version, battery and every capability
        /// property such as PenStrokes or PenMemory, so those properties return whatever object
        /// this helper supplies.
        /// </summary>
        IPenImpl                        _iPenImpl;
        IPenPropertiesImpl              _iPenPropertiesImpl;
        /// <summary>
        /// Each remaining field backs one interface of the class list and is assigned only in
        /// InitializeImplementations, never reassigned afterwards, so it stays set for the object's
        /// lifetime.
        /// </summary>
        IPenUpgradeableImpl             _iPenUpgradeableImpl;
        ILowLevelPenImpl                _iLowLevelPenImpl;
        IPenMaintenanceImpl             _iPenMaintenanceImpl;
        IErrorPenImpl                   _ierrorPenImpl;
        /// <summary>
        /// Built with no arguments, so unlike the other helpers it is given neither the identity
        /// nor this object.
        /// </summary>
        IPenHardwareLocationImpl        _iPenHardwareLocationImpl;
        IPenConnectionImpl              _iPenConnectionImpl;
        IPenNotificationsImpl           _iPenNotificationsImpl;
        IPenPatternLicenseImpl          _iPenPatternLicenseImpl;
        IPenArchiveInfoImpl             _iPenArchiveInfoImpl;

        #endregion

        /// <summary>
        /// Raised only from PenProgressing with this object as sender and the reported percentage;
        /// the raise happens when EventSynchronizer.SendProgressEvent runs the delegate, not
        /// necessarily on the reporting thread.
        /// </summary>
        public event ApiProgressDelegate Progress;        

        #region Constructor

        /// <summary>
        /// All helper fields are filled before the constructor returns, which is what lets every
        /// forwarding member assume its helper is non-null.
        /// </summary>
        public TigerPenImpl(IPenIdentity identity)
        {
            InitializeImplementations(identity);
        }

        #endregion

        #region IPen Members

        /// <summary>
        /// All IPen capability properties below forward to _iPenImpl; this class does not choose
        /// the returned objects itself.
        /// </summary>
        public IPenMemory PenMemory { get { return _iPenImpl.PenMemory; } }

        public IPenAutoPower PenAutoPower { get { return _iPenImpl.PenAutoPower; } }

        public IPenBluetooth PenBluetooth { get { return _iPenImpl.PenBluetooth; } }

        public IPenEncryption PenEncryption { get { return _iPenImpl.PenEncryption; } }

        public IPenMaintenance PenMaintenance { get { return _iPenImpl.PenMaintenance; } }

        public IPenStrokesPages PenStrokesPages { get { return _iPenImpl.PenStrokesPages; } }

        public IPenProperties PenProperties { get { return _iPenImpl.PenProperties; } }

        public IPenSecurity PenSecurity { get { return _iPenImpl.PenSecurity; } }

        public IPenHardwareLocation PenHardwareLocation
        {
            get 
            {
                return _iPenImpl.PenHardwareLocation;
            }
        }

        public IPenUpgradeable PenUpgradeable
        {
            get 
            {
                return _iPenImpl.PenUpgradeable;
            }
        }

        public IPenStrokes PenStrokes
        {
            get 
            {
                return _iPenImpl.PenStrokes;
            }
        }

        public IErrorPen ErrorPen
        {
            get 
            {
                return _iPenImpl.ErrorPen;
            }
        }

        public IPenConnection PenConnection
        {
            get 
            {
                return _iPenImpl.PenConnection;
            }
        }

        public IPenButtonConfiguration PenButtonConfiguration
        {
            get 
            {
                return _iPenImpl.PenButtonConfiguration;
            }
        }

        public IScreenCalibrationData ScreenCalibrationData
        {
            get
            {
                return _iPenImpl.ScreenCalibrationData;
            }
        }

        public IPenPairing PenPairing
        {
            get
            {
                return _iPenImpl.PenPairing;
            }
        }

        public IPenHidMode PenHidMode
        {
            get
            {
                return _iPenImpl.PenHidMode;
            }
        }

        public IPenStreaming PenStreaming
        {
            get
            {
                return _iPenImpl.PenStreaming;
            }
        }

        public IPenNotifications PenNotifications
        {
            get
            {
                return _iPenImpl.PenNotifications;
            }
        }

        public IPenAudio PenAudio
        {
            get
            {
                return _iPenImpl.PenAudio;
            }
        }

        public IPenStrokesSync PenStrokesSync
        {
            get
            {
                return _iPenImpl.PenStrokesSync;
            }
        }

        public IPenSessions PenSessions
        {
            get
            {
                return _iPenImpl.PenSessions;
            }
        }

        /// <summary>
        /// ToString returns this same value, so printing or logging the object shows the identifier
        /// _iPenImpl reports.
        /// </summary>
        public string GetId()
        {
            return _iPenImpl.GetId();
        }

        public override string ToString()
        {
            return GetId();
        }

        public Evmetix.Live.PenAccess.Common.PenType GetPenType()
        {
            // The helper was constructed with PenType.TD50_Tiger in InitializeImplementations;
            // this call only forwards to it.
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

        public bool IsEmulated()
        {
            return _iPenImpl.IsEmulated();
        }

        //  IPenHardwareLocation
        public uint GetPort()
        {
            // Answered by the argument-less location helper, not by _iPenImpl.
            return _iPenHardwareLocationImpl.GetPort();
        }

        public uint GetHub()
        {
            return _iPenHardwareLocationImpl.GetHub();
        }

        //  IPenProperties
        public object GetProperty(Evmetix.Live.PenAccess.Common.PropertyID propertyId)
        {
            return _iPenPropertiesImpl.GetProperty(propertyId);
        }

        /// <summary>
        /// The value travels as object with no type check here; any check against propertyId is
        /// left to IPenPropertiesImpl.
        /// </summary>
        public void SetProperty(Evmetix.Live.PenAccess.Common.PropertyID propertyId, object value)
        {
            _iPenPropertiesImpl.SetProperty(propertyId, value);
        }

        public bool HasProperty(Evmetix.Live.PenAccess.Common.PropertyID propertyId)
        {
            return _iPenPropertiesImpl.HasProperty(propertyId);
        }

        public Evmetix.Live.PenAccess.Common.PropertyID[] GetSupportedProperties()
        {
            return _iPenPropertiesImpl.GetSupportedProperties();
        }

        //  IPenUpgradeable
        public IPenUpgrader CreateUpgrader(byte[] firmwarePackage)
        {
            // The firmware bytes are passed on unchanged and the upgrader the helper builds is
            // returned as is.
            return _iPenUpgradeableImpl.CreateUpgrader(firmwarePackage);
        }

        // ILowLevelPen
        public Stream Get(string id)
        {
            return _iLowLevelPenImpl.Get(id);
        }

        /// <summary>
        /// Asynchronous variant: neither the callback nor customObject is inspected here; both go
        /// to the helper unchanged.
        /// </summary>
        public void Get(string id, EndGet callback, Object customObject)
        {
            _iLowLevelPenImpl.Get(id, callback, customObject);
        }

        public void Set(string id, Stream data)
        {
            // The stream is neither read nor disposed in this class; it is handed straight to the
            // low-level helper.
            _iLowLevelPenImpl.Set(id, data);
        }

        public void Set(string id, Stream data, EndSet callback, Object customObject)
        {
            _iLowLevelPenImpl.Set(id, data, callback, customObject);
        }

        public void Remove(string id)
        {
            _iLowLevelPenImpl.Remove(id);
        }

        // IPenMaintenance
        public void FactoryReset()
        {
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

        // IErrorPen
        public PEN_ERROR GetError()
        {
            // Error state lives only in IErrorPenImpl; this class keeps none, so GetError,
            // GetPenSpecificError and Recover all read or change the helper alone.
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

        // IPenConnection
        public ConnectionType GetConnection()
        {
            return _iPenConnectionImpl.GetConnection();
        }

        #region IPenNotifications

        public void SetNotificationsEnabled(bool enabled)
        {
            // Enabling and filtering both go to the same notifications helper, which was built
            // from the identity only.
            _iPenNotificationsImpl.SetNotificationsEnabled(enabled);
        }

        public void SetNotificationsFilter(PenNotificationType type)
        {
            _iPenNotificationsImpl.SetNotificationsFilter(type);
        }

        #endregion

        // IPenPatternLicense
        public string GetPatternLicense()
        {
            // Every pattern-license query is answered by one helper built from the identity alone;
            // values are returned as it reports them.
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

        // IPenArchiveInfo
        public string GetItems()
        {
            return _iPenArchiveInfoImpl.GetItems();
        }

        public string GetItems(ulong startTime)
        {
            return _iPenArchiveInfoImpl.GetItems(startTime);
        }

        public int PutItem(string docID, uint copy)
        {
            // The int result comes from the helper unchanged; this method adds no interpretation
            // of it.
            return _iPenArchiveInfoImpl.PutItem(docID, copy);
        }
        #endregion

        public void PenProgressing(int progressPercents)
        {
            // Implements IProgressCallback. The null check sits inside the lambda, so it tests the
            // subscribers present when EventSynchronizer runs the delegate; with none attached
            // then, nothing is raised. Example: a report of 40 leads to Progress(this, 40).
            EventSynchronizer.SendProgressEvent(() =>
            {
                if (Progress != null)
                    Progress(this, progressPercents);
            });
        }

        private void InitializeImplementations(IPenIdentity identity)
        {
            // Helpers given this run their constructors while later fields are still null, so a
            // helper constructor that called back into this object would find those fields unset.
            // PenType.TD50_Tiger is the pen type handed to _iPenImpl, and the empty static list
            // goes to the properties helper.
            _iPenImpl                    = new IPenImpl                   (this, identity, PenType.TD50_Tiger);
            _iPenPropertiesImpl          = new IPenPropertiesImpl         (identity, _supportedProperies);
            _iPenUpgradeableImpl         = new IPenUpgradeableImpl        (this, identity);
            _iLowLevelPenImpl            = new ILowLevelPenImpl           (this, identity);
            _iPenMaintenanceImpl         = new IPenMaintenanceImpl        (this, identity);
            _ierrorPenImpl               = new IErrorPenImpl              (this, identity);
            _iPenHardwareLocationImpl    = new IPenHardwareLocationImpl   ();
            _iPenConnectionImpl          = new IPenConnectionImpl         (identity);
            _iPenNotificationsImpl       = new IPenNotificationsImpl      (identity);
            _iPenPatternLicenseImpl      = new IPenPatternLicenseImpl     (identity);
            _iPenArchiveInfoImpl         = new IPenArchiveInfoImpl        (this, identity);
        }
    }
}
