/*
 * IPenConnectEventCallbacks is the one-way callback contract through which the library service
 * reports pen connects, disconnects and notifications, each tagged with a service address string.
 * IPenLibraryContract is the library-level service: version and compatibility checks, adding and
 * removing emulated pens, enumerating real and emulated pens, reading the log, and getting or
 * setting transfer speed. Its subscribe operations are inherited one-way calls.
 */
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    public interface IPenConnectEventCallbacks
    {
        [OperationContract(IsOneWay = true)]
        void PenConnected(string serviceAddress);

        [OperationContract(IsOneWay = true)]
        void PenDisconnected(string serviceAddress);

        /// <summary>
        /// Besides the address, carries a NotifyType and a free-form data string.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PenNotified(NotifyType type, string serviceAddress, string data);
    }

    [ServiceContract(CallbackContract = typeof(IPenConnectEventCallbacks))]
    public interface IPenLibraryContract : IEventContainerContract
    {
        /// <summary>
        /// GetVersion, IsCompatible, GetLog, the transfer-speed pair and GetServiceVersion list no
        /// fault contract, so an exception there reaches the client as an untyped fault.
        /// </summary>
        [OperationContract]
        uint GetVersion();

        [OperationContract]
        bool IsCompatible(uint clientVersion);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string AddEmulatorPen(InternalPenType type);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void RemoveEmulatorPen(string endPointAddress);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string[] EnumeratePens();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string[] EnumerateEmulatorPens();

        [OperationContract]
        string GetLog();

        [OperationContract]
        void SetTransferSpeed(double transferSpeed);

        [OperationContract]
        double GetTransferSpeed();

        [OperationContract]
        string GetServiceVersion();
    }
}
