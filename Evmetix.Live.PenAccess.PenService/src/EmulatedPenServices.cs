/*
 * Supplies the emulated-pen details that the PenServices base class asks for. These are a service
 * URL under the emulation controller path and a new EmulatedPenContractImpl per pen as the hosted
 * singleton. It also names IEmulatedPenContract as the contract and reads the pen back from a
 * host's singleton. UpdateServiceInstance has an empty body, so an existing host is left as it is.
 */
using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary>
    /// This class handles the services that belong to an emulated paper pen.
    /// </summary>
    internal class EmulatedPenServices : PenServices
    {
        protected override string  EvaluateServiceName(BasicPen pen)
        {
            // For example, a pen of type T with ID 5 gets PenUrl + "/EmulationController/T/5";
            // unlike regular pens, the pen mode is not part of the URL and default IDs get no
            // suffix.
            return ServiceSettings.Instance.PenUrl + "/EmulationController/" + pen.GetPenType() + "/" + pen.GetID();
        }

        protected override object CreateServiceInstance(BasicPen pen)
        {
            return new EmulatedPenContractImpl(pen);
        }

        protected override Type GetContractType()
        {
            return typeof(IEmulatedPenContract);
        }

        protected override BasicPen GetPenObjectFromHost(System.ServiceModel.ServiceHost host)
        {
            // The cast expects a host whose singleton came from CreateServiceInstance of this
            // class; any other singleton type throws InvalidCastException.
            var singletonInstance = (EmulatedPenContractImpl)host.SingletonInstance;
            var pen = singletonInstance._Pen;
            return pen;
        }

        protected override void UpdateServiceInstance(ServiceHost host, BasicPen pen, string serviceUrl)
        {
        }
    }
}
