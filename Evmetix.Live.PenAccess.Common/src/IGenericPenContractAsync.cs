/*
 * Gives IGenericPenContract an asynchronous Begin/End form. The contract Name
 * "IGenericPenContract" makes it the same contract on the wire, so a proxy typed on this interface
 * talks to a service exposing the synchronous one. Each Begin method's Name maps it onto the
 * existing operation. The End methods carry no attribute, as the async pattern requires.
 */
using System;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    [ServiceContract(CallbackContract = typeof(IProgressCallback), Name="IGenericPenContract")]
    public interface IGenericPenContractAsync : IGenericPenContract, IEventContainerContract
    {
        /// <summary>
        /// Begin takes the operation's own parameters followed by the callback and state. The
        /// matching End takes the IAsyncResult and returns what the synchronous call would.
        /// </summary>
        [OperationContract(AsyncPattern=true, Name="GetStrokes")]
        IAsyncResult BeginGetStrokes(AsyncCallback callback, object asyncState);
        InternalPenData[] EndGetStrokes(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Name= "GetSpecifiedStrokes")]
        IAsyncResult BeginGetSpecifiedStrokes(string[] addresses, AsyncCallback callback, object asyncState);
        InternalPenData[] EndGetSpecifiedStrokes(IAsyncResult result);

        [OperationContract(AsyncPattern=true, Name="GetLowLevelData")]
        IAsyncResult BeginGetLowLevelData(string id, AsyncCallback callback, object asyncState);
        byte[] EndGetLowLevelData(IAsyncResult result);

        [OperationContract(AsyncPattern=true, Name="SetLowLevelData")]
        IAsyncResult BeginSetLowLevelData(string id, byte[] data, AsyncCallback callback, object asyncState);
        /// <summary>
        /// Returns nothing, but calling it still completes the call and rethrows any fault.
        /// </summary>
        void EndSetLowLevelData(IAsyncResult result);
    }
}
