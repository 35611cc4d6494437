/*
 * Translates exceptions escaping pen service operations into typed WCF faults built by
 * ErrorFactory from a PEN_ERROR code. ProvideFault passes existing FaultExceptions on unchanged
 * and hands everything else to ProceedException. ProceedException picks a mapper by exception
 * family: driver and firmware errors by exact type, generic pen SDK errors by error code, and a
 * few framework types directly. Anything unrecognized becomes ERR_UNEXPECTED_ERROR, so clients
 * always receive a typed fault.
 */
using System.Linq;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.LibraryLogic;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.PenService
{
    public class PenErrorHandler : IErrorHandler
    {
        #region IErrorHandler Members

        public void ProvideFault(System.Exception error, MessageVersion version, ref System.ServiceModel.Channels.Message fault)
        {
            // Every error is logged at Info level, including faults that pass through untouched.
            PAFLogger.Info("Pen error has occurred.", error);

            // do not translate faults already done, they are already the right kind of error
            if (error is FaultException)
            {
                // let WCF do the default processing
                return;
            }

            FaultException fe = ProceedException(error);
            MessageFault messageFault = fe.CreateMessageFault();
            // The typed fault's Action is reused so the reply message carries that fault's action.
            fault = Message.CreateMessage(version, messageFault, fe.Action);
        }

        public bool HandleError(System.Exception error)
        {
            // handle all exception except FaultException
            if (error is FaultException)
            {
                // Returning true for everything else tells WCF the error was handled, so it need
                // not abort the session; FaultExceptions get false and are left to WCF's default
                // handling.
                return false;
            }
            return true;
        }

        #endregion IErrorHandler Members

        internal static void Throw(PEN_ERROR error)
        {
            // Lets service code raise a typed fault directly from a PEN_ERROR code when there is
            // no source exception.
            throw ErrorFactory.CreateFaultException(error);
        }

        internal FaultException ProceedException(System.Exception error)
        {
            FaultException ex = null;
            // Checks run top to bottom and the first match wins. The is tests also match
            // subclasses, but the ArgumentException test matches that exact type only, so
            // ArgumentNullException or ArgumentOutOfRangeException falls through to
            // ERR_UNEXPECTED_ERROR.
            if (error is Evmetix.Live.PenDriver.Exceptions.PenDriverException)
            {
                ex = ProceedAthenaException(error);
            }
            else if (error is Evmetix.Live.FirmwareUtil.Exceptions.FirmwarePackageException)
            {
                ex = ProceedAthenaException(error);
            }
            else if (error is Evmetix.GenericPenInterfaces.PenException)
            {
                ex = ProceedApcException(error);
            }
            else if (error.GetType() == typeof(System.ArgumentException))
            {
                ex = ErrorFactory.CreateFaultException(PEN_ERROR.PAF_INVALIDPARAMETER, error);
            }
            else if (error is System.NotSupportedException)
            {
                ex = ErrorFactory.CreateFaultException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED, error);
            }
            else
            {
                ex = ErrorFactory.CreateFaultException(PEN_ERROR.PAF_UNDEFINED_ERROR, error);
            }
            PAFLogger.Info(string.Format("Exception {0} mapped to {1}", error, ex));
            return ex;
        }

        internal FaultException ProceedApcException(System.Exception error)
        {
            // The cast cannot give null here, because ProceedException calls this only after an is
            // check for the same type.
            Evmetix.GenericPenInterfaces.PenException pe = error as Evmetix.GenericPenInterfaces.PenException;
            PEN_ERROR result = PEN_ERROR.PAF_UNDEFINED_ERROR;
            switch (pe.ErrorCode)
            {
                case Evmetix.GenericPenInterfaces.PENSDK_ERROR.PENSDK_UNDEFINED_ERROR:
                    result = PEN_ERROR.PAF_PEN_SPECIFIC_ERROR;
                    break;
                case Evmetix.GenericPenInterfaces.PENSDK_ERROR.PENSDK_INVALIDPARAMETER:
                    result = PEN_ERROR.PAF_INVALIDPARAMETER;
                    break;
                case Evmetix.GenericPenInterfaces.PENSDK_ERROR.PENSDK_FAIL:
                    result = PEN_ERROR.PAF_FAIL;
                    break;
                case Evmetix.GenericPenInterfaces.PENSDK_ERROR.PENSDK_PENNOTCONNECTED:
                    result = PEN_ERROR.PAF_PENNOTCONNECTED;
                    break;
                case Evmetix.GenericPenInterfaces.PENSDK_ERROR.PENSDK_PENOPERATIONNOTSUPPORTED:
                    result = PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED;
                    break;
                case Evmetix.GenericPenInterfaces.PENSDK_ERROR.PENSDK_PAGETRANSACTIONALREADYSTARTED:
                    result = PEN_ERROR.PAF_ALREADYINPROGRESS;
                    break;
            }
            // Codes not listed keep PAF_UNDEFINED_ERROR; for example, PENSDK_PAGETRANSACTIONALREADYSTARTED
            // becomes PAF_ALREADYINPROGRESS.
            return ErrorFactory.CreateFaultException(result, error);
        }

        internal FaultException ProceedAthenaException(System.Exception error)
        {
            PEN_ERROR result = PEN_ERROR.PAF_UNDEFINED_ERROR;
            // Exact-type comparisons mean that a subclass of any of these types skips every branch
            // and stays ERR_UNEXPECTED_ERROR.
            if (error.GetType() == typeof(Evmetix.Live.FirmwareUtil.Exceptions.FirmwarePackageException))
            {
                result = PEN_ERROR.PAF_FIRMWARENOTVALID;
            }
            else if (error.GetType() == typeof(Evmetix.Live.PenDriver.Exceptions.InvalidOperationException))
            {
                result = PEN_ERROR.PAF_FAIL;
            }
            else if (error.GetType() == typeof(Evmetix.Live.PenDriver.Exceptions.OperationAbortedException))
            {
                result = PEN_ERROR.PAF_ABORTED;
            }
            else if (error.GetType() == typeof(Evmetix.Live.PenDriver.Exceptions.PenException))
            {
                // The message test is case-sensitive: a driver PenException saying "device
                // disconnected while writing" becomes ERR_DISCONNECTED_DURING_OPERATION, while
                // "Device Disconnected" becomes ERR_GENERAL_PEN_ERROR.
                if (error.Message.Contains("device disconnected") || error.Message.Contains("no longer connected"))
                {
                    result = PEN_ERROR.PAF_PENNOTCONNECTED;
                }
                else
                {
                    result = PEN_ERROR.PAF_PEN_SPECIFIC_ERROR;
                }
            }
            else if (error.GetType() == typeof(Evmetix.Live.PenDriver.Exceptions.UnexpectedException))
            {
                // Gives the same code as the default, as an explicit match for this exception
                // type.
                result = PEN_ERROR.PAF_UNDEFINED_ERROR;
            }
            return ErrorFactory.CreateFaultException(result, error);
        }
    }
}
