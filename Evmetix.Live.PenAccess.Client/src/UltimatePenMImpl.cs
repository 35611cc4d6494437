/*
 * Presents one pen of the EVMETIX_DOT_GROUPMASTER type as a single object that implements
 * twenty-one client interfaces, and it forwards each call to a helper object for that area.
 * Besides strokes, memory, properties, maintenance and encryption, it covers PG mode, streaming
 * with feature settings, audio recording and playback, range-based stroke sync, named sessions and
 * a pattern license. InitializeImplementations creates all helpers in the constructor against one
 * IPenIdentity, and several also receive this object. The sub-interface properties come from the
 * general _iPenImpl helper, while the direct methods go to the helper for their area.
 */
using System.IO;
using System.Security.Cryptography;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
	internal class UltimatePenMImpl : IPen, IPenStrokes, IPenMemory, IPenProperties,
									   IPenUpgradeable, ILowLevelPen, IPenMaintenance, IErrorPen, IProgressCallback,	
									   IPenHardwareLocation, IPenConnection, IPenEncryption, IPenPGMode, IPenStreaming, IPenStreamWithFeature, IPenNotifications, IPenAudio, IPenStrokesSync, IPenSessions, IPenPatternLicense, IPenArchiveInfo
	{
		/// <summary>
		/// The three properties this pen kind reports. The single static array is passed to the
		/// properties helper of every instance.
		/// </summary>
		private static PropertyID[] _supportedProperies = new PropertyID[]
		{						
			PropertyID.EVMETIX_PROP_PRESSURE,
			PropertyID.EVMETIX_PROP_STAY_OPEN,
			PropertyID.EVMETIX_PROP_TIP_STATE
		};

		/// <summary>
		/// General helper, created with PenType.EVMETIX_DOT_GROUPMASTER. It answers the identity
		/// queries and every sub-interface property below.
		/// </summary>
		private IPenImpl _iPenImpl;
		private IPenMemoryImpl _iPenMemoryImpl;
		private IPenPropertiesImpl _iPenPropertiesImpl;
		private IPenUpgradeableImpl _iPenUpgradeableImpl;
		private ILowLevelPenImpl _iLowLevelPenImpl;
		private IPenMaintenanceImpl _iPenMaintenanceImpl;
		private IErrorPenImpl _ierrorPenImpl;
		private IPenStrokesImpl _iPenStrokesImpl;
		private IPenHardwareLocationImpl _iPenHardwareLocationImpl;
		private IPenConnectionImpl _iPenConnectionImpl;		
		private IPenEncryptionImpl _iPenEncryptionImpl;
		private IPenPGModeImpl _iPenPGModeImpl;
		private IPenStreamingImpl _iPenStreamingImpl;
		/// <summary>
		/// Declared by its interface type rather than its helper class. It holds an
		/// IPenStreamWithFeatureImpl and is used only by the two SetStreamFeaturesSettings
		/// overloads.
		/// </summary>
		private IPenStreamWithFeature _iPenStreamWithFeatureImpl;
		private IPenNotificationsImpl _iPenNotificationsImpl;
		private IPenAudioImpl _iPenAudioImpl;
		private IPenStrokesSyncImpl _iPenStrokesSyncImpl;
		private IPenSessionsImpl _iPenSessionsImpl;
		private IPenPatternLicenseImpl _iPenPatternLicenseImpl;
		private IPenArchiveInfoImpl _iPenArchiveInfoImpl;

		/// <summary>
		/// All helpers are assigned before the constructor returns, so every member can be called
		/// once construction finishes.
		/// </summary>
		public UltimatePenMImpl(IPenIdentity identity)
		{			
			InitializeImplementations(identity);
		}

		/// <summary>
		/// Raised only from PenProgressing, with this pen as sender.
		/// </summary>
		public event ApiProgressDelegate Progress;

		/// <summary>
		/// Each sub-interface property returns whatever _iPenImpl exposes for it, which need not be
		/// this object, even where this class implements that interface itself.
		/// </summary>
		public IPenMemory PenMemory
		{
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

		/// <summary>
		/// Progress callback for objects that hold this pen. Raising the event is wrapped in a
		/// delegate and handed to EventSynchronizer.SendProgressEvent, which controls where and
		/// when it runs.
		/// </summary>
		public void PenProgressing(int progressPercents)
		{
            EventSynchronizer.SendProgressEvent(() =>
			{
				// The null check runs inside the delegate, so it tests the subscribers present
				// when the delegate runs, not those present when PenProgressing was called.
				if (Progress != null)
				{
					Progress.Invoke(this, progressPercents);
				}
			});
		}

		public string GetId()
		{
			return _iPenImpl.GetId();
		}

		/// <summary>
		/// Uses the pen id as the text form, so printing or logging a pen shows its id.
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

		public bool IsEmulated()
		{
			return _iPenImpl.IsEmulated();
		}

		/// <summary>
		/// Callback form of stroke retrieval: callback and customObject go unchanged to the strokes
		/// helper. The parameterless overload below returns an array instead.
		/// </summary>
		public void GetStrokes(EndGetStrokes callback, object customObject)
		{
			_iPenStrokesImpl.GetStrokes(callback, customObject);
		}

		public IPenData[] GetStrokes()
		{
			return _iPenStrokesImpl.GetStrokes();
		}

		public void RemoveStrokes()
		{
			_iPenStrokesImpl.RemoveStrokes();
		}

		public long GetTotalMemory()
		{
			return _iPenMemoryImpl.GetTotalMemory();
		}

		public long GetUsedMemory()
		{
			return _iPenMemoryImpl.GetUsedMemory();
		}

		public object GetProperty(PropertyID propertyId)
		{
			return _iPenPropertiesImpl.GetProperty(propertyId);
		}

		public void SetProperty(PropertyID propertyId, object value)
		{
			_iPenPropertiesImpl.SetProperty(propertyId, value);
		}

		public bool HasProperty(PropertyID propertyId)
		{
			return _iPenPropertiesImpl.HasProperty(propertyId);
		}

		public PropertyID[] GetSupportedProperties()
		{
			return _iPenPropertiesImpl.GetSupportedProperties();
		}

		public IPenUpgrader CreateUpgrader(byte[] firmwarePackage)
		{
			return _iPenUpgradeableImpl.CreateUpgrader(firmwarePackage);
		}
        
		/// <summary>
		/// Low-level access by string id. Every Get, Set and Remove overload goes to the same
		/// helper, with callbacks and customObject passed through unchanged.
		/// </summary>
		public Stream Get(string id)
		{
			return _iLowLevelPenImpl.Get(id);
		}

		public void Get(string id, EndGet callback, object customObject)
		{
			_iLowLevelPenImpl.Get(id, callback, customObject);
		}

		public void Set(string id, Stream data)
		{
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

		public PEN_ERROR GetError()
		{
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

		public uint GetPort()
		{
			return _iPenHardwareLocationImpl.GetPort();
		}

		public uint GetHub()
		{
			return _iPenHardwareLocationImpl.GetHub();
		}

		public ConnectionType GetConnection()
		{
			return _iPenConnectionImpl.GetConnection();
		}

		/// <summary>
		/// Certificate, signing-key and authenticator calls all go to one encryption helper, which
		/// holds their combined state.
		/// </summary>
		public void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature)
		{
			_iPenEncryptionImpl.InstallCertificate(info, rsaExponentBuffer, rsaModulusBuffer, digitalSignature);
		}
        
		public void InstallCertificate(EvmetixEncryptionCertificate evmetixCertificate)
		{
			_iPenEncryptionImpl.InstallCertificate(evmetixCertificate);
		}

		public CertificateInformation GetCertificateInfo()
		{
			return _iPenEncryptionImpl.GetCertificateInfo();
		}

		public void ClearCertificate()
		{
			_iPenEncryptionImpl.ClearCertificate();
		}

		public bool HasSigningKey()
		{
			return _iPenEncryptionImpl.HasSigningKey();
		}

		public void InstallSigningKey(RSAParameters key)
		{
			_iPenEncryptionImpl.InstallSigningKey(key);
		}

		public void ClearSigningKey()
		{
			_iPenEncryptionImpl.ClearSigningKey();
		}

		public bool HasCertificateAuthenticator()
		{
			return _iPenEncryptionImpl.HasCertificateAuthenticator();
		}

		public void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator)
		{
			_iPenEncryptionImpl.InstallCertificateAuthenticator(oldCertificateAuthenticator, newCertificateAuthenticator);
		}

		/// <summary>
		/// Unwraps each authenticator to its BytesValue and reuses the byte-array path. A null
		/// argument throws NullReferenceException here, before the encryption helper is reached.
		/// </summary>
		public void InstallCertificateAuthenticator(CertificateAuthenticator oldCertificateAuthenticator, CertificateAuthenticator newCertificateAuthenticator)
		{
		    _iPenEncryptionImpl.InstallCertificateAuthenticator(oldCertificateAuthenticator.BytesValue, newCertificateAuthenticator.BytesValue);
		}

		public void EnablePGMode()
		{
			_iPenPGModeImpl.EnablePGMode();
		}
        
		/// <summary>
		/// The streaming on/off switch and its query share one helper, so IsStreamingEnabled
		/// reports what that helper holds.
		/// </summary>
		public void SetStreamingEnabled(bool enabled)
		{
			_iPenStreamingImpl.SetStreamingEnabled(enabled);
		}
		public bool IsStreamingEnabled()
		{
			return _iPenStreamingImpl.IsStreamingEnabled();
		}

		/// <summary>
		/// The compiler picks the overload from the settings type, PenStreamWithFeatureInfo or
		/// PenStreamWithFeatureInfo2. Both go to the same helper.
		/// </summary>
		public void SetStreamFeaturesSettings(PenStreamWithFeatureInfo settings)
		{
			_iPenStreamWithFeatureImpl.SetStreamFeaturesSettings(settings);
		}

		public void SetStreamFeaturesSettings(PenStreamWithFeatureInfo2 settings)
		{
			_iPenStreamWithFeatureImpl.SetStreamFeaturesSettings(settings);
		}

		public void SetNotificationsEnabled(bool enabled)
		{
			_iPenNotificationsImpl.SetNotificationsEnabled(enabled);
		}

		public void SetNotificationsFilter(PenNotificationType type)
		{
			_iPenNotificationsImpl.SetNotificationsFilter(type);
		}

		/// <summary>
		/// Recording and playback are started, stopped and queried through one audio helper.
		/// filename and offset are passed on unchanged.
		/// </summary>
		public void StartAudioRecording(string filename)
		{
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
		
		/// <summary>
		/// The out parameters receive whatever values the sync helper assigns. SyncStrokes below
		/// takes a range in the same long form and returns a single IPenData, not an array.
		/// </summary>
		public void GetStrokesSyncRange(out long rangeStart, out long rangeEnd)
		{
			 _iPenStrokesSyncImpl.GetStrokesSyncRange(out rangeStart, out rangeEnd);
		}

		public IPenData SyncStrokes(long rangeStart, long rangeEnd)
		{
			return _iPenStrokesSyncImpl.SyncStrokes(rangeStart, rangeEnd);
		}

		/// <summary>
		/// Sessions are listed, read as raw bytes and removed by name, all through one helper.
		/// </summary>
		public string[] GetSessionNames()
		{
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

		/// <summary>
		/// Each pattern-license getter is a separate call to the license helper; nothing is cached
		/// on this object.
		/// </summary>
		public string GetPatternLicense()
		{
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

		/// <summary>
		/// Both archive queries, with or without startTime, return the helper's string unchanged.
		/// </summary>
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
			return _iPenArchiveInfoImpl.PutItem(docID, copy);
		}

		/// <summary>
		/// Builds every helper against the same identity. Helpers that receive this get it while
		/// later fields are still unassigned. For example, when the IPenImpl constructor runs,
		/// _iPenArchiveInfoImpl on this object is still null.
		/// </summary>
		private void InitializeImplementations(IPenIdentity identity)
		{
			_iPenImpl = new IPenImpl(this, identity, PenType.EVMETIX_DOT_GROUPMASTER);
			_iPenMemoryImpl = new IPenMemoryImpl(identity);
			_iPenPropertiesImpl = new IPenPropertiesImpl(identity, _supportedProperies);
			_iPenUpgradeableImpl = new IPenUpgradeableImpl(this, identity);
			_iLowLevelPenImpl = new ILowLevelPenImpl(this, identity);
			_iPenMaintenanceImpl = new IPenMaintenanceImpl(this, identity);
			_ierrorPenImpl = new IErrorPenImpl(this, identity);
			_iPenStrokesImpl = new IPenStrokesImpl(this, identity);
			// The hardware-location helper is the only one created without the identity.
			_iPenHardwareLocationImpl = new IPenHardwareLocationImpl();
			_iPenConnectionImpl = new IPenConnectionImpl(identity);
			_iPenEncryptionImpl = new IPenEncryptionImpl(identity);
			_iPenPGModeImpl = new IPenPGModeImpl(identity);
			_iPenStreamingImpl = new IPenStreamingImpl(identity);
			_iPenStreamWithFeatureImpl = new IPenStreamWithFeatureImpl(identity);
			_iPenNotificationsImpl = new IPenNotificationsImpl(identity);
			_iPenAudioImpl = new IPenAudioImpl(identity);
			_iPenStrokesSyncImpl = new IPenStrokesSyncImpl(this, identity);
			_iPenSessionsImpl = new IPenSessionsImpl(this, identity);
			_iPenPatternLicenseImpl = new IPenPatternLicenseImpl(identity);
			_iPenArchiveInfoImpl = new IPenArchiveInfoImpl(this, identity);
		}
	}
}
