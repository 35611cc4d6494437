/*
 * Represents one pen. Capability properties hand out the wrapped pen object's own interfaces,
 * while identity and status queries go to the native library through the shared identity handle.
 * Each capability property casts the wrapped pen to the requested interface and passes the result
 * to GetInterfaceIfSupported, so a capability the pen lacks raises a PenException instead of
 * returning null. The serial number, vendor ID and product ID are cached after the first
 * successful read. Battery level, firmware version, object version and emulation state are read
 * from the pen on every call.
 */
namespace Evmetix.Live.PenAccess.Client
{
	using System;
	using Evmetix.Live.PenAccess.Common;

	class IPenImpl : IPen
    {
		/// <summary>
		/// The capability properties are taken from this object, not from this instance.
		/// </summary>
		private IPen _pen;
		private IPenIdentity _identity;
		private long? _vid;
		private long? _pid;
        private PenType _penType;
        /// <summary>
        /// Starts as an empty string rather than null, so GetId can test Length on its first call.
        /// </summary>
        private string _id = "";

        public IPenImpl(IPen pen, IPenIdentity identity, PenType type)
        {
            _pen = pen;
            _penType = type;
            _identity = identity;
        }

		public IPenMemory PenMemory
        {
            // Each property below follows the same pattern: a failed cast yields null, and
            // GetInterfaceIfSupported turns that null into the not-supported exception.
            get { return GetInterfaceIfSupported<IPenMemory>(_pen as IPenMemory); }
        }

        public IPenAutoPower PenAutoPower
        {
            get { return GetInterfaceIfSupported<IPenAutoPower>(_pen as IPenAutoPower); }
        }

        public IPenBluetooth PenBluetooth
        {
            get { return GetInterfaceIfSupported<IPenBluetooth>(_pen as IPenBluetooth); }
        }

        public IPenEncryption PenEncryption
        {
            get { return GetInterfaceIfSupported<IPenEncryption>(_pen as IPenEncryption); }
        }

        public IPenMaintenance PenMaintenance
        {
            get { return GetInterfaceIfSupported<IPenMaintenance>(_pen as IPenMaintenance); }
        }

		public IPenStrokes PenStrokes
        {
            get { return GetInterfaceIfSupported<IPenStrokes>(_pen as IPenStrokes); }
        }

        public IPenAnnotStrokes PenAnnotStrokes
        {
            get { return GetInterfaceIfSupported<IPenAnnotStrokes>(_pen as IPenAnnotStrokes); }
        }

        public IPenStrokesPages PenStrokesPages
        {
            get { return GetInterfaceIfSupported<IPenStrokesPages>(_pen as IPenStrokesPages); }
        }

        public IPenFingerPrint PenFingerPrint
        {
            get { return GetInterfaceIfSupported<IPenFingerPrint>(_pen as IPenFingerPrint); }
        }

        public IPenProperties PenProperties 
        {
            get { return GetInterfaceIfSupported<IPenProperties>(_pen as IPenProperties); }
        }

        public IPenSecurity PenSecurity 
        {
            get { return GetInterfaceIfSupported<IPenSecurity>(_pen as IPenSecurity); }
        }

        public IPenUpgradeable PenUpgradeable 
        {
            get { return GetInterfaceIfSupported<IPenUpgradeable>(_pen as IPenUpgradeable); }
        }

        public IPenHardwareLocation PenHardwareLocation
        {
            get { return GetInterfaceIfSupported<IPenHardwareLocation>(_pen as IPenHardwareLocation); }
        }

        public IErrorPen ErrorPen
        {
            get
            {
                return GetInterfaceIfSupported<IErrorPen>(_pen as IErrorPen);
            }
        }

        public IPenConnection PenConnection
        {
            get
            {
                return GetInterfaceIfSupported<IPenConnection>(_pen as IPenConnection);
            }
        }

        public IPenButtonConfiguration PenButtonConfiguration
        {
            get
            {
                return GetInterfaceIfSupported<IPenButtonConfiguration>(_pen as IPenButtonConfiguration);
            }
        }

        public IScreenCalibrationData ScreenCalibrationData
        {
            get
            {
                return GetInterfaceIfSupported<IScreenCalibrationData>(_pen as IScreenCalibrationData);
            }
        }

        public IPenPairing PenPairing
        {
            get
            {
                return GetInterfaceIfSupported<IPenPairing>(_pen as IPenPairing);
            }
        }

        public IPenHidMode PenHidMode
        {
            get
            {
                return GetInterfaceIfSupported<IPenHidMode>(_pen as IPenHidMode);
            }
        }

        public IPenStreaming PenStreaming
        {
            get { return GetInterfaceIfSupported<IPenStreaming>(_pen as IPenStreaming); }
        }

		public IPenStreamWithFeature PenStreamWithFeature
		{
			get { return GetInterfaceIfSupported<IPenStreamWithFeature>(_pen as IPenStreamWithFeature);	}
		}

		public IPenNotifications PenNotifications
		{
			get
			{
				return GetInterfaceIfSupported<IPenNotifications>(_pen as IPenNotifications);
			}
		}

        public IPenAudio PenAudio
        {
            get { return GetInterfaceIfSupported<IPenAudio>(_pen as IPenAudio); }
        }

        public IPenStrokesSync PenStrokesSync
        {
            get { return GetInterfaceIfSupported<IPenStrokesSync>(_pen as IPenStrokesSync); }
        }

        public IPenSessions PenSessions
        {
            get { return GetInterfaceIfSupported<IPenSessions>(_pen as IPenSessions); }
        }

        public string GetId()
        {
            // The cached serial is reused only when it is non-empty and Util.IsDefaultId rejects
            // it. An empty or default value sends the call back to the pen, so a default serial is
            // fetched again on every call until the pen returns a different value.
            if (_id.Length > 0 && !Util.IsDefaultId(_id))
            {
                return _id;
            }

            IntPtr serialPtr;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetSerial(_identity.GetNativeHandle(), out serialPtr));
            // Util.ExtractString turns the native pointer into a string, which is stored for later
            // calls.
            _id = Util.ExtractString(serialPtr);

            return _id;
        }

        public PenType GetPenType()
        {
            return _penType;
        }

        public int GetBatteryStatus()
        {
            int batteryLevel;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetBatteryStatus(_identity.GetNativeHandle(), out batteryLevel));
            return batteryLevel;
        }

        public long GetVID()
		{
			// A null field means the value has not been read yet. If the native call throws, the
			// field stays null and the next call tries again. The int from the native call is
			// widened to long.
			if (_vid != null)
				return (long)_vid;

            int vid = 0;
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetVid(_identity.GetNativeHandle(), out vid));
			_vid = vid;

			return vid;
		}

		public long GetPID()
		{
			// Cached the same way as the vendor ID.
			if (_pid != null)
				return (long)_pid;

            int pid = 0;
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetPid(_identity.GetNativeHandle(), out pid));
			_pid = pid;

			return pid;
		}

        public string GetFirmareVersion()
        {
            IntPtr hostSwVersion;
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetFirmwareVersion(_identity.GetNativeHandle(), out hostSwVersion));
            // Read from the pen on every call, not cached.
            return Util.ExtractString(hostSwVersion);
        }

		public ushort GetObjectVersion()
		{
			ushort result;
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetObjectVersion(_identity.GetNativeHandle(), out result));
			return result;
		}

		/// <summary>
		/// Starting with an empty delegate lets the event be invoked without a null check.
		/// </summary>
		public event ApiProgressDelegate Progress = delegate {};

		public bool IsEmulated()
		{
			bool isEmulated = false;
			PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryIsPenEmulated(_identity.GetNativeHandle(), out isEmulated));
			return isEmulated;

		}
		
		/// <summary>
		/// In every caller T is an interface and the argument is the result of an as cast. A null
		/// therefore means the capability is unsupported, and it becomes
		/// PAF_PENOPERATIONNOTSUPPORTED.
		/// </summary>
		private T GetInterfaceIfSupported<T>(T pen)
		{
			if(pen != null)
				return pen;
			throw new PenException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
		}
   	}
}
