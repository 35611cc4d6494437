/*
 * Supplies the connected-pen details for PenServices: URLs under "/regular/" built from pen type,
 * mode and ID, a GenericPenContractImpl singleton per pen, and the IGenericPenContract contract.
 * It also ties each service's idle timer to the connection state, under a lock on the shared
 * _services map: a connect stops the timer and a disconnect starts it. UpdateServiceInstance lets
 * a running host take over a new pen object and its URL.
 */
using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.LibraryLogic;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary>
    /// This class handles the services that belong to a connected paper pen.
    /// </summary>
    internal class GenericPenServices : PenServices
    {
        /// <summary>
        /// Static, so the count is shared across all instances and only grows; each pen with a
        /// default ID gets a distinct suffix for the life of the process.
        /// </summary>
        static ulong _undefinedPenIdUID = 0;

        public void NotifyPenconnected(string serviceUrl, BasicPen pen)
        {
            // The lookup and the timer call happen under one lock on _services; a URL with no
            // service is ignored.
            lock(_services)
            {
                if (_services.ContainsKey(serviceUrl))
                {
                    _services[serviceUrl].IdleTimer.Stop();
                }
            }
        }

        public void NotifyPenDisconnected(string serviceUrl)
        {
            lock (_services)
            {
                if (_services.ContainsKey(serviceUrl))
                {
                    _services[serviceUrl].IdleTimer.Start();
                }
            }
        }

        #region PenServices Overrides
        /// <summary>
        /// Routes through the two-argument overload with the flag set to true.
        /// </summary>
        public override string CreateService(BasicPen pen)
        {
            return CreateService(pen, true);
        }

        protected override String EvaluateServiceName(BasicPen pen)
        {
            string penId = pen.GetID();
            if (Util.IsDefaultId(penId))
            {
                // The pre-increment makes the first default-ID pen get suffix 1, so an ID D
                // becomes D1, then D2, and two such pens do not share a URL.
                penId = penId + ++_undefinedPenIdUID;
            }
            return ServiceSettings.Instance.PenUrl + "/regular/" + pen.GetPenType() + "/" + pen.GetPenMode() + "/" + penId;
        }

        protected override object CreateServiceInstance(BasicPen pen)
        {
            return new GenericPenContractImpl(pen);
        }

        protected override Type GetContractType()
        {
            return typeof(IGenericPenContract);
        }

        protected override BasicPen GetPenObjectFromHost(ServiceHost host)
        {
            var singletonInstance = (GenericPenContractImpl)host.SingletonInstance;
            var pen = singletonInstance.Pen;
            return pen;
        }

        protected override void UpdateServiceInstance(ServiceHost host, BasicPen pen, string serviceUrl)
        {
            // The URL is set on the pen before the pen is handed to the running singleton, so code
            // that reads pen.ServiceUrl through the service sees this host's URL.
            pen.ServiceUrl = serviceUrl;
            var serviceInstance = (GenericPenContractImpl)host.SingletonInstance;
            serviceInstance.Pen = pen;
        }
        #endregion
    }
}
