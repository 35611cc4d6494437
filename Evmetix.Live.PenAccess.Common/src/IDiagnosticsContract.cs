/*
 * Declares a WCF diagnostics contract that reports a starting time, the running services, whether
 * a given service URL is up and whether pen drivers are initialized; each operation may fault with
 * ServiceFault.
 */
using System.ServiceModel;
namespace Evmetix.Live.PenAccess.Common
{
    [ServiceContract]
    public interface IDiagnosticsContract
    {
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        long GetStartingTime();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        string[] GetAllRunningServices();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        bool IsServiceUp(string serviceUrl);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        bool PenDriversInitialized();
    }
}
