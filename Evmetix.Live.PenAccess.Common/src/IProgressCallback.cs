/*
 * Defines the one-way progress callback used by the pen and upgrader contracts, so reporting a
 * percentage never waits on the client.
 */
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    public interface IProgressCallback
    {
        [OperationContract(IsOneWay = true)]
        void PenProgressing(int progressPercents);
    }
}
