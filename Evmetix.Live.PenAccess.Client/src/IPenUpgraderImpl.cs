namespace Evmetix.Live.PenAccess.Client
{
    using Evmetix.Live.PenAccess.Common;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Pen firmware upgrade-interface
    /// </summary>
    internal class IPenUpgraderImpl : IPenUpgrader
    {
        /// <summary>
        /// Pen object.
        /// </summary>
        IPen _pen = null;

        /// <summary>
        /// Pen identity.
        /// </summary>
        IPenIdentity _identity = null;

        /// <summary>
        /// Firmware data.
        /// </summary>
        byte[] _firmwareData = null;

        private string _fwVersion = string.Empty;

        /// <summary>
        /// Firmware info.
        /// </summary>
        PenFirmwareInfo _fw;

        /// <summary>
        /// Progress callback.
        /// </summary>
        InternalCAPI.PenProgressCallback _progressCallback;

        // Time to wait between the pen is upgraded until pen object is created again.
        private readonly int _waitTimeAfterUpgrade = 5000;

        /// <summary>
        /// Gets the vendor id for pen firmware package.
        /// </summary>
        public int PackageVID
        {
            get { return (int)_fw.vid; }
        }

        /// <summary>
        /// Gets the product id for pen firmware package.
        /// </summary>
        public int PackagePID
        {
            get { return (int)_fw.pid; }
        }

        public string PackageVersion
        {
            get { return _fwVersion; }
        }

        /// <summary>
        /// Upgrade progress event. Called during the whole upgrade process.
        /// </summary>
        public event ApiProgressDelegate Progress;

        /// <summary>
        /// Creates a new instance for Pen firmware upgrader.
        /// </summary>
        /// <param name="pen">pen object to upgrader firmware for.</param>
        /// <param name="identity">pen object identity.</param>
        /// <param name="firmwareData">firmware data.</param>
        /// <exception cref="PenException">
        /// PEN_ERROR_INVALID_FIRMWARE_FORMAT: Firmware is not supported by this release of pen access.\n
        /// </exception>
        public IPenUpgraderImpl(IPen pen, IPenIdentity identity, byte[] firmwareData)
        {
            this._pen = pen;
            this._identity = identity;
            this._firmwareData = firmwareData;

            _progressCallback = new InternalCAPI.PenProgressCallback(OnProgress);

            bool isValid;

            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryFirmwareValidate2(
                this._identity.GetNativeHandle(),
                firmwareData,
                firmwareData.Length,
                out isValid));

            if (!isValid)
            {
                throw new PenException(PEN_ERROR.PAF_FIRMWARENOTVALID);
            }

            this._fw = new PenFirmwareInfo();
            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryFirmwareGetInfo2(
                this._identity.GetNativeHandle(),
                firmwareData,
                firmwareData.Length,
                ref _fw));

            _fwVersion = _fw.version;

        }

        /// <summary>
        /// Upgrades firmware.
        /// </summary>
        /// <returns>new pen object with upgraded firmware.</returns>        
        public IPen Upgrade()
        {
            PenManager penManager = new PenManager();

            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryFirmwareUpgrade2(
                this._identity.GetNativeHandle(),
                this._firmwareData,
                true,
                this._firmwareData.Length,
                _progressCallback, 
                new IntPtr()));

            var identity = penManager.WaitForPen(_identity, _waitTimeAfterUpgrade);

            if (identity == null)
            {
                throw new PenException(PEN_ERROR.PAF_FAIL);
            }

            return identity;
        }

        /// <summary>
        /// Upgrades firmware.
        /// </summary>
        /// <param name="removal">flag to remove existing firmware.</param>
        /// <returns>new pen object with upgraded firmware.</returns>       
        public IPen Upgrade(bool removal)
        {
            PenManager penManager = new PenManager();

            PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryFirmwareUpgrade2(
                this._identity.GetNativeHandle(),
                this._firmwareData,
                removal,
                this._firmwareData.Length,
                _progressCallback,
                new IntPtr()));

            var identity = penManager.WaitForPen(_identity, _waitTimeAfterUpgrade);

            if (identity == null)
            {
                throw new PenException(PEN_ERROR.PAF_FAIL);
            }

            return identity;
        }

        /// <summary>
        /// Upgrades firmware.
        /// </summary>
        /// <param name="upgradeCallback">callback method.</param>
        /// <param name="customObject">custom object.</param>
        /// <param name="removal">flag to remove existing firmware.</param>
        public void Upgrade(EndUpgrade upgradeCallback, object customObject, bool removal = true)
        {
            IPen upgradedPen = null;
            Task.Run(() =>
            {
                CallbackResult result;
                try
                {
                    result = new CallbackResult();
                    upgradedPen = this.Upgrade(removal);
                }
                catch (Exception ex)
                {
                    result = new CallbackResult(ex);
                }
                return result;
            }).ContinueWith((res) =>
            {
                if (upgradeCallback != null)
                {
                    upgradeCallback(res.Result, upgradedPen, this, customObject);
                }
            });
        }

        /// <summary>
        /// Upgrade firmware callback.
        /// </summary>
        /// <param name="upgradeCallback">callback method.</param>
        /// <param name="customObject">custom object.</param>
        public void Upgrade(EndUpgrade upgradeCallback, object customObject)
        {
            IPen upgradedPen = null;
            Task.Run(() =>
            {
                CallbackResult result;
                try
                {
                    result = new CallbackResult();
                    upgradedPen = this.Upgrade();
                }
                catch (Exception ex)
                {
                    result = new CallbackResult(ex);
                }
                return result;
            }).ContinueWith((res) =>
            {
                if (upgradeCallback != null)
                {
                    upgradeCallback(res.Result, upgradedPen, this, customObject);
                }
            });
        }
        
        /// <summary>
        /// Upgrade progress callback.
        /// </summary>
        /// <param name="percent">progress percentage.</param>
        /// <param name="data">custom object.</param>
        private void OnProgress(int percent, IntPtr data)
        {
            // Send progress event
            EventSynchronizer.SendProgressEvent(() =>
           {
               if (this.Progress != null)
               {
                   this.Progress(_pen, percent);
               }
           });
        }
    }
}
