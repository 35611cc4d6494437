/*
 * Hosts a firmware upgrader service next to each regular pen service. PenUpgraderServices gives
 * the base class a URL of the pen's service URL plus "/Upgrader" and a PenUpgraderContractImpl
 * singleton. It finds a host's pen through the generic pen services by the stored URL. The
 * contract validates firmware, runs an upgrade that registers the upgraded pen as a new generic
 * service, and aborts upgrades. Upgrader progress goes to subscribers through
 * ProgressImplementation. While an upgrade runs, the pen's URL stays on PenServiceManager's
 * upgrade list.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenDriver.Exceptions;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary>
    /// This class handles the upgrader services that belong to a connected paper pen.
    /// </summary>
    internal class PenUpgraderServices : PenServices
    {
        /// <summary>
        /// Needs pen.ServiceUrl to hold the pen's generic service URL already; for example,
        /// .../regular/T/M/7 gives .../regular/T/M/7/Upgrader.
        /// </summary>
        protected override string EvaluateServiceName(BasicPen pen)
        {
            return pen.ServiceUrl + "/Upgrader";
        }

        protected override object CreateServiceInstance(BasicPen pen)
        {
            return new PenUpgraderContractImpl(pen);
        }

        protected override Type GetContractType()
        {
            return typeof(IPenUpgraderContract);
        }

        protected override BasicPen GetPenObjectFromHost(ServiceHost host)
        {
            var singletonInstance = (PenUpgraderContractImpl)host.SingletonInstance;
            // The instance keeps only the URL, so this returns whatever pen the generic services
            // hold for it now, which may be a newer object than the one the upgrader was built
            // from.
            var pen = PenServiceManager.Instance.GenericPenServices.GetPenByUrl(singletonInstance.PenUrl);
            return pen;
        }

        /// <summary>
        /// An empty override, so the base class's post-creation step is skipped for upgrader hosts.
        /// </summary>
        protected override void ServiceCreated(ServiceHost host, BasicPen pen, string url)
        {
        }

        protected override void UpdateServiceInstance(ServiceHost host, BasicPen pen, string serviceUrl)
        {
        }
    }

    [ErrorBehavior(typeof(PenErrorHandler))]
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single,ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class PenUpgraderContractImpl : IPenUpgraderContract, IEventContainerContract
    {
        /// <summary>
        /// Keeps the progress subscribers; the contract's subscribe and unsubscribe calls are
        /// forwarded here.
        /// </summary>
        private ProgressImplementation _progressImpl = new ProgressImplementation();
        private String _penServiceUrl;
        private IPenUpgrader _penUpgrader;

        public PenUpgraderContractImpl(BasicPen pen)
        {

            // Only the URL is kept, not the pen, so Upgrade looks the pen up again by this URL.
            _penServiceUrl = pen.ServiceUrl;
            CreateUpgrader(pen);
        }

        public String PenUrl
        {
            get
            {
                return _penServiceUrl;
            }
        }

        public FwPackageInfo ValidateFirmware(byte[] firmwareData)
        {
            var penInfo = new FwPackageInfo();
            // The upgrader is null when the pen's CreateUpgrader returned null, and validation is
            // then reported as unsupported.
            if (_penUpgrader == null)
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }
            // The upgrader fills penInfo through the ref parameter; it is returned only on
            // success, and a rejected package becomes an invalid-parameter fault.
            if (_penUpgrader.ValidateFirmaware(firmwareData, ref penInfo))
            {
                return penInfo;
            }
            else
            {
                throw ErrorFactory.CreateFaultException(PEN_ERROR.PAF_INVALIDPARAMETER);
            }
        }

        /// <summary>
        /// Upgrades the pen with the given firmware and creates a service for the upgraded pen.
        /// </summary>
        /// <param name="firmwareData">Data of the *.ugz file containt the pen segment</param>
        public string Upgrade(byte[] firmwareData)
        {
            string newServiceUrl = null;
            try
            {
                // A missing upgrader falls into the general catch below and reaches the client as
                // a firmware-not-valid fault.
                if (_penUpgrader == null)
                {
                    var exception = new Exception("Upgrade object is null");
                    throw exception;
                }

                // Marked before any pen work; the finally block removes the URL on every exit,
                // including the early return and both catches.
                PenServiceManager.Instance.AddToUpgradeList(_penServiceUrl);

                var handle = PenServiceManager.Instance.GenericPenServices.GetPenByUrl(_penServiceUrl);
                // The upgrade runs on the pen now registered for the URL, and the upgrader returns
                // a pen object for the new firmware, or null.
                var upgradedPen = _penUpgrader.Upgrade(handle,  firmwareData);

                // A null result returns null and creates no service.
                if(upgradedPen == null)
                {
                    return newServiceUrl;
                }

                // The upgraded pen gets its own generic service, and that service's URL goes back
                // to the client.
                newServiceUrl = PenServiceManager.Instance.GenericPenServices.CreateService(upgradedPen);

            }
            catch (Evmetix.Live.PenDriver.Exceptions.PenException dde)
            {
                // A disconnect is recognised only by this exact message text, and then the pen's
                // generic service is closed too. Either way a PenException becomes a
                // firmware-not-valid fault that carries the message.
                if (dde.Message == "Invalid operation, device disconnected.")
                {
                    PAFLogger.Error("PenUpgraderContractImpl.Upgrade: Pen dissconnected during upgrade");
                    PenServiceManager.Instance.GenericPenServices.CloseService(_penServiceUrl);
                }
                var faultException = new FaultException<ServiceFault>(new ServiceFault(PEN_ERROR.PAF_FIRMWARENOTVALID), String.Format("Upgrade failed due to exception: {0}", dde.Message));
                throw faultException;
            }

            catch (Exception e)
            {
                // Any other exception is logged and sent with the same fault code and its message.
                PAFLogger.Error("PenUpgraderContractImpl.Upgrade", e);
                var faultException = new FaultException<ServiceFault>(new ServiceFault(PEN_ERROR.PAF_FIRMWARENOTVALID), String.Format("Upgrade failed due to exception: {0}", e.Message));
                throw faultException;
            }
            finally
            {
                PenServiceManager.Instance.RemoveFromUpgradeList(_penServiceUrl);
            }
            return newServiceUrl;
        }

        public void Abort()
        { 
            try
            {
                PAFLogger.Info("Aborting upgrade");
                // Errors are logged and then rethrown unchanged to the contract's error handler.
                _penUpgrader.Abort();
            }
            catch (System.Exception ex)
            {
                PAFLogger.Error(String.Format("Failed to abort upgrade for pen"), ex);
                throw;
            }
        }

        public void SubscribeForEvents()
        {
            _progressImpl.SubscribeForEvents();
        }

        public void UnsubscribeFromEvents()
        {
            _progressImpl.UnsubscribeFromEvents();
        }

        private void CreateUpgrader(BasicPen pen)
        {
            // A pen that does not implement IUpgradeOperation is reported as not supporting the
            // operation.
            var upgradeOp = pen as IUpgradeOperation;
            if (upgradeOp == null)
            {
                PenErrorHandler.Throw(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED);
            }
            _penUpgrader = upgradeOp.CreateUpgrader();
            PAFLogger.Info("PenUpgraderContractImpl.CreateUpgrader: Upgrader created");

            // CreateUpgrader may return null; then no progress handler is hooked, and the contract
            // methods treat the upgrader as missing.
            if (_penUpgrader != null)
            {
                _penUpgrader.Progressing += new ProgressDelegate(_penUpgrader_Progressing);
            }
        }

        void _penUpgrader_Progressing(int percentage)
        {
            // Each percentage, such as 40, is passed on unchanged to the subscribed clients.
            if (_progressImpl != null)
            {
                _progressImpl.OnProgress(percentage);
            }
        }
    }
}
