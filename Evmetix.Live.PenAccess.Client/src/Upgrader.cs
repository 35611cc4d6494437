using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using Pen = Evmetix.Live.PenAccess.Common.IPenContract;
using Factory = Evmetix.Live.PenAccess.Common.IPenFactoryContract;
using Access = Evmetix.Live.PenAccess.Common.IPenAccessContract;

using Buffer = Evmetix.Live.PenAccess.Common.RawBuffer;
using System.Threading;
using Evmetix.Live.PenAccess.Common.Logging;


namespace Evmetix.Live.PenAccess.Client
{
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    class UpgraderImpl : ServiceClient<Common.IPenUpgraderContractAsync>,
        IPenUpgrader, Common.IProgressCallback
    {

        IPen _pen;//even if this is a static pen, we need to talk to
        //the singleton in the service so that the event callbacks work.

        byte[] _firmware;
        Common.FwPackageInfo _packageInfo;

        // Progress callback
        private ApiProgressDelegate _ProgressCallback;

        public UpgraderImpl(byte[] firmware, string serviceUrl, IPen pen)
        {
            _pen = pen;

            ChannelFactory = Client.ChannelFactory.Instance.CreatePenUpgraderFactory(serviceUrl, this);

            Common.IPenUpgraderContractAsync downloader = null;
            try
            {
                _firmware = null;

                downloader = CreateChannel();
                _packageInfo = downloader.ValidateFirmware(firmware);
                _firmware = firmware;
            }
            catch (Exception exception)
            {
                PAFLogger.Error("UpgraderImpl.UpgraderImpl", exception);
                throw ErrorHandling.Proceed(exception);
            }
            finally
            {
                CloseChannel(downloader);
            }

        }

        internal UpgraderImpl(byte[] firmware, Common.IPenUpgraderContract penUpgraderContract)
        {
            _contract = (penUpgraderContract) as Common.IPenUpgraderContractAsync;
            try
            {
                _packageInfo = _contract.ValidateFirmware(firmware);
            }
            catch (Exception exception)
            {
                PAFLogger.Error("UpgraderImpl.UpgraderImpl", exception);
                throw ErrorHandling.Proceed(exception);
            }

            _firmware = firmware;
        }

        #region IPenUpgrader
        /// <summary>
        /// Event delegate that is triggered by the progress of a pen upgrade.
        /// </summary>
        public event ApiProgressDelegate Progress
        {
            add
            {
                ApiProgressDelegate currentCallback;
                ApiProgressDelegate newCallback;
                do
                {
                    currentCallback = _ProgressCallback;
                    newCallback = (ApiProgressDelegate)System.Delegate.Combine(currentCallback, value);
                } while (Interlocked.CompareExchange(ref _ProgressCallback, newCallback, currentCallback) != currentCallback);
            }
            remove
            {
                ApiProgressDelegate currentCallback;
                ApiProgressDelegate newCallback;
                do
                {
                    currentCallback = _ProgressCallback;
                    newCallback = (ApiProgressDelegate)System.Delegate.Remove(currentCallback, value);
                } while (Interlocked.CompareExchange(ref _ProgressCallback, newCallback, currentCallback) != currentCallback);
            }
        }

        /// <summary>
        /// Information about the package's vendor-id.
        /// </summary>
        public int PackageVID
        {
            get
            {
                return _packageInfo.Vid;
            }
        }

        /// <summary>
        /// Information about the package's product-id.
        /// </summary>
        public int PackagePID
        {
            get
            {
                return _packageInfo.Pid;
            }
        }

        /// <summary>
        /// Information about the package's version.
        /// </summary>
        public string PackageVersion
        {
            get
            {
                return _packageInfo.Version;
            }
        }
     
        /// <summary>
        /// Performs a firmware upgrade of the pen.
        /// </summary>
        /// <returns>
        /// an IPen object representing the upgraded pen.
        /// null is returned if the pen is upgraded so that the pen type are changed (for example
        /// changing between mobile pen and computer bound pen).
        /// </returns>
        /// <exception cref="PenException">can be thrown with error code
        /// DevelopmentModeFailed
        /// ValidationFailed
        /// or PenUpgradeFailed.
        /// </exception>
        public IPen Upgrade()
        {
            IPen newPen = null;
            Common.IPenUpgraderContractAsync upgrader = null;
            if (_firmware == null)
            {
                throw new PenException(Common.PEN_ERROR.ValidationFailed);
            }

            try
            {
                upgrader = CreateChannel(true, new TimeSpan(0, 5, 0));
                string objID = upgrader.Upgrade(_firmware);

                //this is a blocking call on the server side
                //when this returns the upgrade is finished or has failed

                if (objID == null) return newPen;

                newPen = ServiceHandler.CreateAPIPen(objID);

            }
            catch (Exception exception)
            {
                PAFLogger.Error("UpgraderImpl.Upgrade", exception);
                throw ErrorHandling.Proceed(exception);
            }
            finally
            {
                CloseChannel(upgrader);
            }

            return newPen;
        }

        /// <summary>
        /// Performs a firmware upgrade of the pen.
        /// </summary>
        /// <param name="upgradeCallback">
        /// Delegate that is called when then longrunning operations is terminated. That means that the pen
        /// has been upgraded or failed.
        /// Per default, null is returned is passed in as the <See cref="IPen">pen</See> 
        /// argument in the callback unless the pen is upgraded so that the pen type are changed 
        /// (for example changing between mobile pen and computer 
        /// bound pen). 
        /// In that case the pen returned is an <see cref="IPen">IPen</see> object representing
        /// the upgraded pen.
        /// </param>
        /// <param name="customObject">a generic object that are returned as an call back argument when
        /// event is called (operation ended).</param>
        /// <exception cref="PenException">can be thrown with error code
        /// DevelopmentModeFailed
        /// ValidationFailed
        /// or PenUpgradeFailed.
        /// </exception>
        public void Upgrade(EndUpgrade upgradeCallback, object customObject)
        {
            if (_firmware == null)
            {
                throw new PenException(Common.PEN_ERROR.ValidationFailed);
            }

            Common.IPenUpgraderContractAsync upgrader = null;
            try
            {
                upgrader = CreateChannel(true, new TimeSpan(0,5,0));

                Common.IPenUpgraderContractAsync upgraderTmp = upgrader;

                upgraderTmp.BeginUpgrade(_firmware, new AsyncCallback(EndUpgrade), new GenericCallBackArguments<EndUpgrade>(upgradeCallback, upgraderTmp, customObject));
 
            }
            catch (Exception exception)
            {
                PAFLogger.Error("UpgraderImpl.Upgrade", exception);
                CloseChannel(upgrader);
                throw ErrorHandling.Proceed(exception);
            }
        }

        void EndUpgrade(IAsyncResult asyncRes)
        {
            Common.IPenUpgraderContractAsync upgrader = null;
            
            try
            {
                IPen newPen = null;
                CallbackResult cbres = new CallbackResult();

                GenericCallBackArguments<EndUpgrade> p = asyncRes.AsyncState as GenericCallBackArguments<EndUpgrade>;
                upgrader = p._Contract as Common.IPenUpgraderContractAsync;

                try
                {
                    //Invoked callback function in try catch in order to avoid freeze behaviour.
                    string ID = upgrader.EndUpgrade(asyncRes);
           
                    if (ID != null)
                    {
                        newPen = ApiPenFactory.Instance.GetPenFactory(Common.PenType.OpticalPen, Common.PenMode.Static).CreatePen(ID);
                    }
                }
                catch (Exception internalException)
                {
                    cbres = new CallbackResult(ErrorHandling.Proceed(internalException));
                }

                if (p._Callback != null)
                {
                    p._Callback(cbres, newPen, this, p._CustomObject);
                }
            }
            catch (Exception exception)
            {
                PAFLogger.Error("UpgraderImpl.EndGetStrokes", exception);
            }
            finally
            {
                CloseChannel(upgrader);
            }
        }

        #endregion

        #region IProgressCallback
        public void PenProgressing(int progressPercents)
        {
            EventSynchronizer.SendProgressEvent(delegate
            {
                ApiProgressDelegate progressCallback = _ProgressCallback;
                if (progressCallback != null)
                {
                    progressCallback(_pen, progressPercents);
                }
            });
        }
        #endregion
    }

    class UpgraderAbortableImpl : UpgraderImpl, IPenUpgraderAbortable
    {
          
       public UpgraderAbortableImpl(byte[] firmware, string serviceUrl, IPen pen)
            : base(firmware, serviceUrl, pen)
        { 
        }

       internal UpgraderAbortableImpl(byte[] firmware, Common.IPenUpgraderContract penUpgraderContract)
           : base(firmware, penUpgraderContract)
        { 
        }

        #region IPenUpgraderAbortable
        /// <summary>
        /// Force the upgrade to abort. Only works if the upgrader
        /// uses a service that is on the same pc.
        /// </summary>
        public void Abort()
        {
            Common.IPenUpgraderContractAsync upgrader = null;
            try
            {
                upgrader = CreateChannel();
                upgrader.Abort();

            }
            catch (Exception exception)
            {
                PAFLogger.Error("UpgraderAbortableImpl.Abort", exception);
                throw ErrorHandling.Proceed(exception);
            }
            finally
            {
                CloseChannel(upgrader);
            }
        }
        #endregion
    }

}
