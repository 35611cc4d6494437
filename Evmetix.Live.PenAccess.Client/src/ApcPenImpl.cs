using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using System.Security.Cryptography;
namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Evmetix pen implementation using APC protocol
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    class ApcPenImpl : IPen, IPenMemory, IPenProperties, IPenSecurity, IPenAutoPower, IPenBluetooth, IPenEncryption, IPenStrokes, IPenStrokesPages, IProgressCallback, IPenUpgradeable, IPenHardwareLocation, IPenConnection
    {
        #region Private members
        //implementations of Pen interface parts
        private IPenImpl _iPenImpl;
        private IPenMemoryImpl _iPenMemoryImpl;
        private IPenPropertiesImpl _iPenPropertiesImpl;
        private IPenSecurityImpl _iPenSecurityImpl;
        private IPenAutoPowerImpl _iPenAutoPowerImpl;
        private IPenBluetoothImpl _iPenBluetoothImpl;
        private IPenEncryptionImpl _iPenEncryptionImpl;
        private IPenStrokesImpl _iPenStrokesImpl;
        private IPenStrokesPagesImpl _iPenStrokesPagesImpl;
        private IPenUpgradeableImpl _ipenUpgradable;
        private IPenHardwareLocationImpl _iPenHardwareLocationImpl;
        private IPenConnectionImpl _iPenConnectionImpl;
        #endregion

        #region Creation & Initialization
        static ApcPenImpl()
        {
            _supportedProperies = new PropertyID[] {default(PropertyID),
                                                    PropertyID.PROPERTY_APC_PLUGIN_VERSION, 
                                                    PropertyID.PROPERTY_APC_ENCRYPTION_AUTHENTICATORS_CERT, 
                                                    PropertyID.PROPERTY_APC_PRIVACY_LEVEL_SERVER,
                                                    PropertyID.PROPERTY_APC_PRIVACY_LEVEL_PEN,
                                                    PropertyID.PROPERTY_APC_PENKEY_ALGORITHM,
                                                    PropertyID.PROPERTY_APC_PENKEY_PUBLIC,
                                                    PropertyID.PROPERTY_APC_PENKEY_CHECKSUM,
                                                    PropertyID.PROPERTY_APC_HOST_SW_VERSION,
                                                    PropertyID.PROPERTY_APC_PLATFORM_SPECIFIC,
                                                    PropertyID.PROPERTY_APC_TIMESYNC_SERVER_ADDRESS,
                                                    PropertyID.PROPERTY_APC_TIMESYNC_SERVER_PORT};

        }

        /// <summary>
        /// Supported properties by this implementation
        /// </summary>
        private static PropertyID[] _supportedProperies;

        /// <summary>
        /// Evmetix pen using APC protocol
        /// </summary>
        /// <param name="serviceUrl">URL to which connect</param>
        /// <remarks>
        /// usually we connect to net.pipe://localhost/PenAccessFramework/...
        /// but can also be <netTcpBinding> to support remote connections
        /// </remarks>
        public ApcPenImpl(string serviceUrl)
        {
            InitializeImplementations();

            // just initialize ChannelFactory for each instance to its implementation
            IPenMemoryImpl iPenMemoryImpl = _iPenMemoryImpl;
            IPenPropertiesImpl iPenPropImpl = _iPenPropertiesImpl;
            IPenImpl iPenImpl = _iPenImpl;
            IPenSecurityImpl iPenSecImpl = _iPenSecurityImpl;
            IPenAutoPowerImpl iPenAPImpl = _iPenAutoPowerImpl;
            IPenBluetoothImpl iPenBTImpl = _iPenBluetoothImpl;
            IPenEncryptionImpl iPenEncImpl = _iPenEncryptionImpl;
            IPenStrokesPagesImpl iPenSPImpl = _iPenStrokesPagesImpl;
            IPenUpgradeableImpl iPenPUImpl = _ipenUpgradable;
            IPenStrokesImpl iPenSImpl = _iPenStrokesImpl;
            IPenHardwareLocationImpl iPenHwLocImpl = this._iPenHardwareLocationImpl;
            IPenConnectionImpl iPenConnImpl = this._iPenConnectionImpl;
            ChannelFactory<IGenericPenContractAsync> factory = _iPenConnectionImpl.ChannelFactory = ChannelFactory.Instance.CreatePenFactory(serviceUrl, this);
            iPenMemoryImpl.ChannelFactory = iPenPropImpl.ChannelFactory = iPenImpl.ChannelFactory = iPenSecImpl.ChannelFactory = iPenAPImpl.ChannelFactory = iPenBTImpl.ChannelFactory = iPenEncImpl.ChannelFactory = iPenSPImpl.ChannelFactory = iPenPUImpl.ChannelFactory = iPenSImpl.ChannelFactory = iPenHwLocImpl.ChannelFactory = factory;
        }

        /// <summary>
        /// Constructor that is used by FactoryImpl
        /// </summary>
        /// <param name="penContract"></param>
        internal ApcPenImpl(IGenericPenContract penContract)
        {
            InitializeImplementations();
            _iPenMemoryImpl.Contract = _iPenPropertiesImpl.Contract = _iPenImpl.Contract = _iPenSecurityImpl.Contract = _iPenAutoPowerImpl.Contract = _iPenBluetoothImpl.Contract = _iPenEncryptionImpl.Contract = _iPenStrokesPagesImpl.Contract = _ipenUpgradable.Contract = _iPenStrokesImpl.Contract = this._iPenHardwareLocationImpl.Contract = _iPenConnectionImpl.Contract = penContract as IGenericPenContractAsync;
        }
        #endregion

        //GLOBAL pen events

        //PENEVENT DELEGATES
        /// <summary>
        /// Progress event
        /// </summary>
        /// <remarks>progress of upgrade</remarks>
        public event ApiProgressDelegate Progress;

        #region IPEN IMPLEMENTATION
        /// <summary>
        /// Pen supports memory subinterface
        /// </summary>
        public IPenMemory PenMemory
        {
            get { return _iPenImpl.PenMemory; }
        }

        /// <summary>
        /// Pen supports auto power subinterface
        /// </summary>
        public IPenAutoPower PenAutoPower
        {
            get { return _iPenImpl.PenAutoPower; }
        }

        /// <summary>
        /// Pen supports bluetooth subinterface
        /// </summary>
        public IPenBluetooth PenBluetooth
        {
            get { return _iPenImpl.PenBluetooth; }
        }

        /// <summary>
        /// Pen supports ecryption subinterface
        /// </summary>
        public IPenEncryption PenEncryption
        {
            get { return _iPenImpl.PenEncryption; }
        }

        /// <summary>
        /// Pen supports maintenance subinterface
        /// </summary>
        public IPenMaintenance PenMaintenance
        {
            get { return _iPenImpl.PenMaintenance; }
        }

        /// <summary>
        /// Pen supports strokes subinterface
        /// </summary>
        public IPenStrokes PenStrokes
        {
            get { return _iPenImpl.PenStrokes; }
        }

        /// <summary>
        /// Pen supports strokes pages subinterface
        /// </summary>
        public IPenStrokesPages PenStrokesPages
        {
            get { return _iPenImpl.PenStrokesPages; }
        }

        /// <summary>
        /// Pen supports strokes properties subinterface
        /// </summary>
        public IPenProperties PenProperties
        {
            get { return _iPenImpl.PenProperties; }
        }

        /// <summary>
        /// Pen SUPPORTS security subinterface
        /// </summary>
        public IPenSecurity PenSecurity
        {
            get { return _iPenImpl.PenSecurity; }
        }
        #endregion

        #region IPenUpgradeable IMPLEMENTATION
        public IPenUpgradeable PenUpgradeable
        {
            get { return _iPenImpl.PenUpgradeable; }
        }

        /// <summary>
        /// Event call from remote pen
        /// </summary>
        /// <param name="progressPercents">0 - 100</param>
        public void PenProgressing(int progressPercents)
        {
            EventSynchronizer.SendProgressEvent(() => { ApiProgressDelegate dele = Progress; if (dele != null) dele(this, progressPercents); });
        }
        #endregion

        #region IPenHardwareLocation IMPLEMENTATION
        public IPenHardwareLocation PenHardwareLocation
        {
            get { return _iPenImpl.PenHardwareLocation; }
        }
        #endregion

        #region IErrorPen IMPLEMENTATION
        public IErrorPen ErrorPen
        {
            get { return _iPenImpl.ErrorPen; }
        }
        #endregion

        #region IPenConnection IMPLEMENTATION
        public IPenConnection PenConnection
        {
            get { return _iPenImpl.PenConnection; }
        }
        #endregion

        #region PenImplementations
        /// <summary>
        /// Retrieves pen id from firmware
        /// </summary>
        /// <returns>pen id in string format (digits only)</returns>
        public String GetId()
        {
            return _iPenImpl.GetId();
        }

        /// <summary>
        /// Returns ID of a pen
        /// </summary>
        /// <returns>pen id in string format (digits only)</returns>
        public override string ToString()
        {
            return GetId();
        }

        /// <summary>
        /// Returns type of a pen
        /// </summary>
        /// <returns>pen type</returns>
        public PenType GetPenType()
        {
            return _iPenImpl.GetPenType();
        }

        /// <summary>
        /// Gets battery status in percents
        /// </summary>
        /// <returns>battery level in percents (0-100)</returns>
        public int GetBatteryStatus()
        {
            return _iPenImpl.GetBatteryStatus();
        }

        /// <summary>
        /// Returns USB vendor ID of a pen
        /// </summary>
        /// <returns>vendor ID</returns>
        public long GetVID()
        {
            return _iPenImpl.GetVID();
        }

        /// <summary>
        /// Returns USB product ID of pen
        /// </summary>
        /// <returns>product ID</returns>
        public long GetPID()
        {
            return _iPenImpl.GetPID();
        }

        /// <summary>
        /// Gets firmwue version of a pen
        /// </summary>
        /// <returns></returns>
        public string GetFirmareVersion()
        {
            return _iPenImpl.GetFirmareVersion();
        }

        /// <summary>
        /// Returns total memory size
        /// </summary>
        /// <returns>total size in bytes</returns>
        public Int64 GetTotalMemory()
        {
            return _iPenMemoryImpl.GetTotalMemory();
        }

        /// <summary>
        /// Returns used memory size
        /// </summary>
        /// <returns>used memory size in bytes</returns>
        public Int64 GetUsedMemory()
        {
            return _iPenMemoryImpl.GetUsedMemory();
        }

        /// <summary>
        /// Gets a property
        /// </summary>
        /// <param name="propertyId">property id</param>
        /// <returns>current value</returns>
        /// <remarks>allowed types : byte, ushort, uint, ulong, string, bool</remarks>
        public object GetProperty(PropertyID propertyId)
        {
            return _iPenPropertiesImpl.GetProperty(propertyId);
        }

        /// <summary>
        /// Sets a property
        /// </summary>
        /// <param name="propertyId">property id</param>
        /// <param name="value">value to set</param>
        /// <remarks>allowed types : byte, ushort, uint, ulong, string, bool</remarks>
        public void SetProperty(PropertyID propertyId, object value)
        {
            _iPenPropertiesImpl.SetProperty(propertyId, value);
        }

        /// <summary>
        /// Check if a pen supports a certain property
        /// </summary>
        /// <param name="propertyId">propertyId</param>
        /// <returns>true : if a pen supports it; false : if a pen not supports it</returns>
        public bool HasProperty(PropertyID propertyId)
        {
            return _iPenPropertiesImpl.HasProperty(propertyId);
        }

        /// <summary>
        /// Returns list of supported property IDs
        /// </summary>
        /// <returns>list of supported property IDs</returns>
        public PropertyID[] GetSupportedProperties()
        {
            return _iPenPropertiesImpl.GetSupportedProperties();
        }

        /// <summary>
        /// Returns locked state of pen
        /// </summary>
        /// <returns>true if locked, false if not</returns>
        public bool IsLocked()
        {
            return _iPenSecurityImpl.IsLocked();
        }

        /// <summary>
        /// Returns password set state of pen
        /// </summary>
        /// <returns>true if password is set, false if not</returns>
        public bool IsPasswordSet()
        {
            return _iPenSecurityImpl.IsPasswordSet();
        }

        /// <summary>
        /// Unlocks pen
        /// </summary>
        /// <param name="password">password</param>
        public void Unlock(String password)
        {
            _iPenSecurityImpl.Unlock(password);
        }

        /// <summary>
        /// Gets password hint from pen
        /// </summary>
        /// <returns>hint string</returns>
        public string GetPasswordHint()
        {
            return _iPenSecurityImpl.GetPasswordHint();
        }

        /// <summary>
        /// Sets password to pen
        /// </summary>
        /// <param name="oldPassword">old password, used to authenticate the user</param>
        /// <param name="newPassword">new password to set (min 1, max 14 characters)</param>
        /// <param name="newPasswordHint">new password hint to set (may be empty string)</param>
        public void SetPassword(String oldPassword, String newPassword, String newPasswordHint)
        {
            _iPenSecurityImpl.SetPassword(oldPassword, newPassword, newPasswordHint);
        }

        /// <summary>
        /// Removes password from pen
        /// </summary>
        /// <param name="password">password to remove</param>
        public void RemovePassword(String password)
        {
            _iPenSecurityImpl.RemovePassword(password);
        }

        /// <summary>
        /// Returns auto off interval
        /// </summary>
        /// <returns>auto off interval</returns>
        public int GetOffInterval()
        {
            return _iPenAutoPowerImpl.GetOffInterval();
        }

        /// <summary>
        /// Sets auto off interval
        /// </summary>
        /// <param name="seconds">seconds</param>
        public void SetOffInterval(int seconds)
        {
            _iPenAutoPowerImpl.SetOffInterval(seconds);
        }

        /// <summary>
        /// Returns supported auto off interval values
        /// </summary>
        /// <returns>auto off interval array</returns>
        public int[] GetOffSupportedValues()
        {
            return _iPenAutoPowerImpl.GetOffSupportedValues();
        }

        /// <summary>
        /// Gets bluetooth pin code
        /// </summary>
        /// <returns>pincode</returns>
        public string GetPin()
        {
            return _iPenBluetoothImpl.GetPin();
        }

        /// <summary>
        /// Sets bluetooth pin code
        /// </summary>
        /// <param name="pinCode">pincode</param>
        public void SetPin(string pinCode)
        {
            _iPenBluetoothImpl.SetPin(pinCode);
        }

        /// <summary>
        /// Installs new certificate to pen
        /// </summary>
        /// <param name="info">certificate that will be installed to pen</param>
        /// <param name="rsaExponentBuffer"></param>
        /// <param name="rsaModulusBuffer"></param>
        /// <param name="digitalSignature"></param>
        public void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature)
        {
            _iPenEncryptionImpl.InstallCertificate(info, rsaExponentBuffer, rsaModulusBuffer, digitalSignature);
        }

        /// <summary>
        /// Installs new certificate to pen
        /// </summary>
        /// <param name="evmetixCertificate">certificate that will be installed to pen</param>
        public void InstallCertificate(EvmetixEncryptionCertificate evmetixCertificate)
        {
            _iPenEncryptionImpl.InstallCertificate(evmetixCertificate);
        }

        /// <summary>
        /// Gets installed certificate information from pen
        /// </summary>
        /// <returns></returns>
        public CertificateInformation GetCertificateInfo()
        {
            return _iPenEncryptionImpl.GetCertificateInfo();
        }

        /// <summary>
        /// Clears certificate in pen
        /// </summary>
        public void ClearCertificate()
        {
            _iPenEncryptionImpl.ClearCertificate();
        }

        /// <summary>
        /// Returns true if has private key
        /// </summary>
        /// <returns>true if has</returns>
        public bool HasSigningKey()
        {
            return _iPenEncryptionImpl.HasSigningKey();
        }

        /// <summary>
        /// Installs signing key
        /// </summary>
        /// <param name="key">key data</param>
        /// <remarks>key must be ENCRYPTED</remarks>
        public void InstallSigningKey(RSAParameters key)
        {
            _iPenEncryptionImpl.InstallSigningKey(key);
        }

        /// <summary>
        /// Erases signing key from device
        /// </summary>
        public void ClearSigningKey()
        {
            _iPenEncryptionImpl.ClearSigningKey();
        }

        /// <summary>
        /// Returns true if have authenticator in pen
        /// </summary>
        /// <returns>true if has</returns>
        public bool HasCertificateAuthenticator()
        {
            return _iPenEncryptionImpl.HasCertificateAuthenticator();
        }

        /// <summary>
        /// Installs CA authenticator
        /// </summary>
        /// <param name="oldCertificateAuthenticator">4 bytes authenticator (old)</param>
        /// <param name="newCertificateAuthenticator">4 bytes authenticator (new)</param>
        public void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator, byte[] newCertificateAuthenticator)
        {
            _iPenEncryptionImpl.InstallCertificateAuthenticator(oldCertificateAuthenticator, newCertificateAuthenticator);
        }

        /// <summary>
        /// Installs CA authenticator
        /// </summary>
        /// <param name="oldCertificateAuthenticator">4 bytes authenticator (old)</param>
        /// <param name="newCertificateAuthenticator">4 bytes authenticator (new)</param>
        public void InstallCertificateAuthenticator(CertificateAuthenticator oldCertificateAuthenticator, CertificateAuthenticator newCertificateAuthenticator)
        {
            _iPenEncryptionImpl.InstallCertificateAuthenticator(oldCertificateAuthenticator.BytesValue, newCertificateAuthenticator.BytesValue);
        }

        /// <summary>
        /// Factory method for creating pen upgradeable object
        /// </summary>
        /// <param name="firmwarePackage">buffer which contains valid firmware package</param>
        /// <returns>upgrade object (IPenUpgradeable)</returns>
        public IPenUpgrader CreateUpgrader(byte[] firmwarePackage)
        {
            return _ipenUpgradable.CreateUpgrader(firmwarePackage, true);
        }

        /// <summary>
        /// Retrieves strokes from pen
        /// </summary>
        /// <param name="callback">callback function which receives the strokes</param>
        /// <param name="customObject">custom object associated with call</param>
        public void GetStrokes(EndGetStrokes callback, Object customObject)
        {
            _iPenStrokesImpl.GetStrokes(callback, customObject);
        }

        /// <summary>
        /// Retrieves strokes from pen
        /// </summary>
        /// <returns>array of pen data</returns>
        public IPenData[] GetStrokes()
        {
            return _iPenStrokesImpl.GetStrokes();
        }

        /// <summary>
        /// Removes strokes from pen
        /// </summary>
        public void RemoveStrokes()
        {
            _iPenStrokesImpl.RemoveStrokes();
        }

        /// <summary>
        /// Get a list of pages matching filter
        /// </summary>
        /// <returns>array of page addresses matching a filter</returns>
        public PageAddress[] GetPageList()
        {
            return _iPenStrokesPagesImpl.GetPageList();
        }

        /// <summary>
        /// Remove stroke data for specific pages
        /// </summary>
        /// <param name="addresses">pages to remove</param>
        public void RemovePage(PageAddress[] addresses)
        {
            _iPenStrokesPagesImpl.RemovePage(addresses);
        }

        /// <summary>
        /// Get strokes for specific pages without decryption
        /// </summary>
        /// <param name="addresses">page addresses to get strokes from</param>
        /// <param name="callback">callback to call when results are ready</param>
        /// <param name="customObject">custom object associated with call</param>
        public void GetStrokes(PageAddress[] addresses, EndGetPagesStrokes callback, Object customObject)
        {
            _iPenStrokesPagesImpl.GetStrokes(addresses, callback, customObject);
        }

        /// <summary>
        /// Get strokes for specific pages without decryption
        /// </summary>
        /// <param name="addresses">page addresses to get strokes from</param>
        /// <returns>array of strokes</returns>
        public IPenData[] GetStrokes(PageAddress[] addresses)
        {
            return _iPenStrokesPagesImpl.GetStrokes(addresses);
        }

        /// <summary>
        /// Gets Hardware USB Port ID
        /// </summary>
        /// <returns>port ID which is integer value from Universal Serial Bus</returns>
        public uint GetPort()
        {
            return _iPenHardwareLocationImpl.GetPort();
        }

        /// <summary>
        /// Gets Hardware USB Hub ID
        /// </summary>
        /// <returns>hub ID which is integer value from Universal Serial Bus</returns>
        public uint GetHub()
        {
            return _iPenHardwareLocationImpl.GetHub();
        }

        /// <summary>
        /// Gets the underlayed connection type
        /// </summary>
        /// <returns>connection enumerator</returns>
        public ConnectionType GetConnection()
        {
            return _iPenConnectionImpl.GetConnection();
        }
        #endregion

        #region Local methods

        /// <summary>
        /// Intializes different parts of pen implementation
        /// </summary>
        private void InitializeImplementations()
        {
            _iPenImpl = new IPenImpl(this, PenType.APC_TIMESTAMP);
            _iPenMemoryImpl = new IPenMemoryImpl();
            _iPenPropertiesImpl = new IPenPropertiesImpl(_supportedProperies);
            _iPenSecurityImpl = new IPenSecurityImpl();
            _iPenAutoPowerImpl = new IPenAutoPowerImpl();
            _iPenBluetoothImpl = new IPenBluetoothImpl();
            _iPenEncryptionImpl = new IPenEncryptionImpl();
            _iPenStrokesPagesImpl = new IPenStrokesPagesImpl(this);
            _ipenUpgradable = new IPenUpgradeableImpl(this);
            _iPenStrokesImpl = new IPenStrokesImpl(this);
            _iPenHardwareLocationImpl = new IPenHardwareLocationImpl();
            _iPenConnectionImpl = new IPenConnectionImpl();
        }
        #endregion
    }
}
