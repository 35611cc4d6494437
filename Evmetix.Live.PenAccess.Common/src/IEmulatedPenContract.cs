/*
 * Defines the WCF service contract for driving an emulated pen. Callers can simulate connecting
 * and disconnecting, check whether it is connected, add or clear strokes, and get, set or delete
 * byte blobs keyed by a string id. Every operation declares ServiceFault as its fault contract, so
 * service-side errors can reach clients as typed faults. There is no callback contract, so this
 * contract alone cannot push anything back to the caller.
 */
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    [ServiceContract]
    public interface IEmulatedPenContract
    {
        [OperationContract, FaultContract(typeof(ServiceFault))]
        string GetID();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void SimulateConnect();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void SimulateDisconnect();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        bool Connected();

        /// <summary>
        /// Takes a single InternalPenData, while the generic contract's GetStrokes returns an array
        /// of them.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        void AddStrokes(InternalPenData strokes);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void RemoveStrokes();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        byte[] GetLowLevelData(string id);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void SetLowLevelData(string id, byte[] data);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void DeleteLowLevelData(string id);
    }
}
