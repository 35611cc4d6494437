/*
 * Turns exceptions that escape a WCF operation into one fault shape for the client. A
 * FaultException goes out unchanged, and any other exception is replaced by a ServiceFault that
 * carries LIBRARY_ERROR.PAF_UNDEFINED_ERROR.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.PenService
{
    internal class LibraryErrorHandler : IErrorHandler
    {
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            PAFLogger.Info("Library error has occurred.", error);
            // A FaultException already describes itself, so the fault WCF built for it is left as
            // it is.
            if (error is FaultException)
                return;

            FaultException exception = new FaultException<ServiceFault>(new ServiceFault(LIBRARY_ERROR.PAF_UNDEFINED_ERROR));
            MessageFault messageFault = exception.CreateMessageFault();

            fault = System.ServiceModel.Channels.Message.CreateMessage(version, messageFault, exception.Action);
        }

        public bool HandleError(Exception error)
        {
            // Only non-fault errors are reported as handled here.
            if (error is FaultException)
                return false;
            return true;
        }
    }
}
