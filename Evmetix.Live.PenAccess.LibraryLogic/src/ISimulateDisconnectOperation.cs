/*
 * Declares an operation that simulates a pen disconnecting, taking no arguments.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    using Evmetix.Live.PenAccess.Common;

    internal interface ISimulateDisconnectOperation
    {
        void SimulateDisconnect();
    }
}
