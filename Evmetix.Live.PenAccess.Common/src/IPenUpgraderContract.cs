/*
 * Defines the firmware upgrade contract: checking a firmware byte array, running the upgrade with
 * it, or aborting. Progress is reported through the IProgressCallback duplex channel.
 */
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    [ServiceContract(CallbackContract = typeof(IProgressCallback))]
    public interface IPenUpgraderContract : IEventContainerContract
    {
        [OperationContract, FaultContract(typeof(ServiceFault))]
        FwPackageInfo ValidateFirmware(byte[] firmwareData);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string Upgrade(byte[] firmwareData);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void Abort();
    }
}
