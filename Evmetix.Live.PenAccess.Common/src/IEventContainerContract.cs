/*
 * Declares one-way subscribe and unsubscribe operations, so callers get no reply and no fault, and
 * a failed subscription goes unreported.
 */
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    [ServiceContract]
    public interface IEventContainerContract
    {
        [OperationContract(IsOneWay = true)]
        void SubscribeForEvents();

        [OperationContract(IsOneWay = true)]
        void UnsubscribeFromEvents();
    }
}
