using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Evmetix pen implementation supporting firmware upgrade only
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    class ApcDfuPenImpl : IPen, IErrorPen, IPenUpgradeable, IPenConnection, IProgressCallback, IPenHardwareLocation
    {
        //implementations of Pen interface parts
        private IPenImpl _iPenImpl;
        private IPenUpgradeableImpl _iPenUpgradeableImpl;
        private IErrorPenImpl _ierrorPenImpl;
        private IPenHardwareLocationImpl _iPenHardwareLocationImpl;
        private IPenConnectionImpl _iPenConnectionImpl;

        #region Creation & Initialization
        /// <summary>
        /// Evmetix pen using APC protocol
        /// </summary>
        /// <param name="serviceUrl">URL to which connect</param>
        /// <remarks>
        /// usually we connect to net.pipe://localhost/PenAccessFramework/...
        /// but can also be <netTcpBinding> to support remote connections
        /// </remarks>
        public ApcDfuPenImpl(string serviceUrl)
        {
            InitializeImplementations();

            // just initialize ChannelFactory for each instance to its implementation
            IPenUpgradeableImpl iPenUpgrdImpl = _iPenUpgradeableImpl;
            IPenImpl iPenImpl = _iPenImpl;
            IPenHardwareLocationImpl iPenHwLocImpl = this._iPenHardwareLocationImpl;
            IErrorPenImpl iErrorPenImpl = _ierrorPenImpl;
            IPenConnectionImpl iPenConnImpl = this._iPenConnectionImpl;
            ChannelFactory<IGenericPenContractAsync> factory = _iPenConnectionImpl.ChannelFactory = ChannelFactory.Instance.CreatePenFactory(serviceUrl, this);
            iPenUpgrdImpl.ChannelFactory = iPenImpl.ChannelFactory = iPenHwLocImpl.ChannelFactory = iErrorPenImpl.ChannelFactory = factory;
        }

        /// <summary>
        /// Constructor that is used by FactoryImpl
        /// </summary>
        /// <param name="penContract"></param>
        internal ApcDfuPenImpl(IGenericPenContract penContract)
        {
            InitializeImplementations();
            _iPenUpgradeableImpl.Contract = _iPenImpl.Contract = _ierrorPenImpl.Contract = _iPenConnectionImpl.Contract = this._iPenHardwareLocationImpl.Contract = penContract as IGenericPenContractAsync;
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
        /// Pen NOT supports memory subinterface!!
        /// </summary>
        public IPenMemory PenMemory
        {
            get { return null; }
        }

        /// <summary>
        /// Pen NOT supports auto power subinterface!!
        /// </summary>
        public IPenAutoPower PenAutoPower
        {
            get { return null; }
        }

        /// <summary>
        /// Pen NOT supports bluetooth subinterface!!
        /// </summary>
        public IPenBluetooth PenBluetooth
        {
            get { return null; }
        }

        /// <summary>
        /// Pen NOT supports ecryption subinterface!!
        /// </summary>
        public IPenEncryption PenEncryption
        {
            get { return null; }
        }

        /// <summary>
        /// Pen NOT supports maintenance subinterface!!
        /// </summary>
        public IPenMaintenance PenMaintenance
        {
            get { return null; }
        }

        /// <summary>
        /// Pen NOT supports strokes subinterface!!
        /// </summary>
        public IPenStrokes PenStrokes
        {
            get { return null; }
        }

        /// <summary>
        /// Pen NOT supports strokes pages subinterface!!
        /// </summary>
        public IPenStrokesPages PenStrokesPages
        {
            get { return null; }
        }

        /// <summary>
        /// Pen NOT supports properties subinterface!!
        /// </summary>
        public IPenProperties PenProperties
        {
            get { return null; }
        }

        /// <summary>
        /// Pen NOT supports security subinterface!!
        /// </summary>
        public IPenSecurity PenSecurity
        {
            get { return null; }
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
        /// Retrieves strokes from pen
        /// </summary>
        /// <param name="callback">callback function which receives the strokes</param>
        /// <param name="customObject">custom object associated with call</param>
        public void GetStrokes(EndGetStrokes callback, Object customObject)
        {
            throw new PenException(PEN_ERROR.PEN_ERROR_METHOD_NOT_SUPPORTED);
        }

        /// <summary>
        /// Retrieves strokes from pen
        /// </summary>
        /// <returns>array of pen data</returns>
        public IPenData[] GetStrokes()
        {
            throw new PenException(PEN_ERROR.PEN_ERROR_METHOD_NOT_SUPPORTED);
        }

        /// <summary>
        /// Removes strokes from pen
        /// </summary>
        public void RemoveStrokes()
        {
            throw new PenException(PEN_ERROR.PEN_ERROR_METHOD_NOT_SUPPORTED);
        }

        /// <summary>
        /// Gets battery status in percents
        /// </summary>
        /// <returns>battery level in percents (0-100)</returns>
        public int GetBatteryStatus()
        {
            throw new PenException(PEN_ERROR.PEN_ERROR_METHOD_NOT_SUPPORTED);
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
        /// Factory method for creating pen upgradeable object
        /// </summary>
        /// <param name="firmwarePackage">buffer which contains valid firmware package</param>
        /// <returns>upgrade object (IPenUpgradeable)</returns>
        public IPenUpgrader CreateUpgrader(byte[] firmwarePackage)
        {
            return _iPenUpgradeableImpl.CreateUpgrader(firmwarePackage, true);
        }

        /// <summary>
        /// Gets last error
        /// </summary>
        /// <returns>error enumerator</returns>
        public PEN_ERROR GetError()
        {
            //we don't support any errors...
            return PEN_ERROR.PEN_ERROR_METHOD_NOT_SUPPORTED;
        }

        /// <summary>
        /// Gets pen specific error
        /// </summary>
        /// <returns>error code</returns>
        public ulong GetPenSpecificError()
        {
            //we don't support any errors...
            return 0;
        }

        /// <summary>
        /// Recovers pen
        /// </summary>
        /// <returns>error enumerator</returns>
        public PEN_ERROR Recover()
        {
            return PEN_ERROR.PEN_ERROR_METHOD_NOT_SUPPORTED;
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
            _iPenUpgradeableImpl = new IPenUpgradeableImpl(this);
            _ierrorPenImpl = new IErrorPenImpl();
            _iPenHardwareLocationImpl = new IPenHardwareLocationImpl();
            _iPenConnectionImpl = new IPenConnectionImpl();
        }
        #endregion
    }
}
