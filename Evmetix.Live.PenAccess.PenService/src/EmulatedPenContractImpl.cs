/*
 * Exposes one emulated pen to test clients over WCF, forwarding each call to the BasicPen given at
 * construction. Each method casts the pen to a single capability interface, runs
 * Utils.CheckOperationSupported on the result, then calls it; the calls that change the pen then
 * log its ID. One instance serves all clients and concurrent calls are allowed, so requests can
 * reach the same pen in parallel. Exceptions are turned into typed faults by PenErrorHandler.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenAccess.Common.Logging;
using System.IO;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary> 
    /// WCF service implementation for mocked pen contract.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [ErrorBehavior(typeof(PenErrorHandler))]
    internal class EmulatedPenContractImpl : IEmulatedPenContract
    {
    #region Members

        /// <summary>
        /// Set once by the constructor and used by every operation; each capability cast below is
        /// taken from it afresh on every call.
        /// </summary>
        internal BasicPen _Pen;

    #endregion Members

    #region Construction

        internal EmulatedPenContractImpl(BasicPen pen)
        {
            _Pen = pen;
        }

        public string GetID()
        {
            return _Pen.GetID();
        }

        public InternalPenType GetInternalPenType()
        {
            return _Pen.GetPenType();
        }

    #endregion Construction

    #region ISimulatedPenContract

        public void SimulateConnect()
        {
            // The as cast gives null when the pen lacks this capability, so the check must come
            // before the call; the same pattern repeats in every method below.
            ISimulateConnectOperation operation = _Pen as ISimulateConnectOperation;
            Utils.CheckOperationSupported(operation);
            operation.SimulateConnect();
            PAFLogger.Info(string.Format("EmulatedPenContractImpl.SimulateConnect: Pen {0}", _Pen.GetID()));
        }

        public void SimulateDisconnect()
        {
            ISimulateDisconnectOperation operation = _Pen as ISimulateDisconnectOperation;
            Utils.CheckOperationSupported(operation);
            operation.SimulateDisconnect();
            PAFLogger.Info(string.Format("EmulatedPenContractImpl.SimulateDisconnect: Pen {0}", _Pen.GetID()));
        }

        public bool Connected()
        {
            IEmulatorStateConnected operation = _Pen as IEmulatorStateConnected;
            Utils.CheckOperationSupported(operation);
            return operation.IsEmulatorConnected();
        }

        public void AddStrokes(InternalPenData strokes)
        {
            IAddStrokesOperation operation = _Pen as IAddStrokesOperation;
            Utils.CheckOperationSupported(operation);
            operation.AddStrokes(strokes);
            PAFLogger.Info(string.Format("EmulatedPenContractImpl.AddStrokes: Strokes added for pen {0}", _Pen.GetID()));
        }

        public void RemoveStrokes()
        {
            IRemoveStrokesOperation operation = _Pen as IRemoveStrokesOperation;
            Utils.CheckOperationSupported(operation);
            operation.RemoveStrokes();
            PAFLogger.Info(string.Format("EmulatedPenContractImpl.RemoveStrokes: Strokes removed from pen {0}", _Pen.GetID()));
        }

        public byte[] GetLowLevelData(string id)
        {
            ILowLevelGetOperation operation = _Pen as ILowLevelGetOperation;
            Utils.CheckOperationSupported(operation);
            Stream stream = operation.Get(id);
            // Rewinding first means the whole stream is read even if the pen left its position at
            // the end; a 512-byte stream gives a 512-byte array, with Length narrowed to int for
            // the buffer size.
            stream.Position = 0;
            byte[] tosend = new byte[stream.Length];
            stream.Read(tosend, 0, (int)stream.Length);
            return tosend;
        }

        public void SetLowLevelData(string id, byte[] data)
        {
            ILowLevelSetOperation operation = _Pen as ILowLevelSetOperation;
            Utils.CheckOperationSupported(operation);
            // The stream starts at position 0 over the caller's array; a null data array makes the
            // MemoryStream constructor throw ArgumentNullException, which PenErrorHandler maps to
            // ERR_UNEXPECTED_ERROR because it matches only the exact ArgumentException type.
            MemoryStream stream = new MemoryStream(data);
            operation.Set(id, stream);
            PAFLogger.Info(string.Format("EmulatedPenContractImpl.SetLowLevelData: Lowlevel data {0} set to pen {1}", id, _Pen.GetID()));
        }

        public void DeleteLowLevelData(string id)
        {
            ILowLevelDeleteOperation operation = _Pen as ILowLevelDeleteOperation;
            Utils.CheckOperationSupported(operation);
            operation.Delete(id);
            PAFLogger.Info(string.Format("EmulatedPenContractImpl.DeleteLowLevelData: Lowlevel data {0} reoved from pen {1}", id, _Pen.GetID()));
        }
    #endregion
    }
}
