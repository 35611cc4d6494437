/*
 * Declares an operation that simulates a pen connecting, taking no arguments.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    using Evmetix.Live.PenAccess.Common;

    internal interface ISimulateConnectOperation
    {
        void SimulateConnect();
    }
}
