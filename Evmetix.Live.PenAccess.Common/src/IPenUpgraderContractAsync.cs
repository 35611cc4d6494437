/*
 * Adds a Begin/End pair for Upgrade under the wire name "IPenUpgraderContract", so the long
 * upgrade call need not block the caller.
 */
using System;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    [ServiceContract(CallbackContract = typeof(IProgressCallback), Name="IPenUpgraderContract")]
    public interface IPenUpgraderContractAsync : IPenUpgraderContract, IEventContainerContract
    {
        [OperationContract(AsyncPattern=true, Name="Upgrade")]
        IAsyncResult BeginUpgrade(byte[] firmwareData, AsyncCallback callback, object asyncState);
        string EndUpgrade(IAsyncResult result);
    }
}
