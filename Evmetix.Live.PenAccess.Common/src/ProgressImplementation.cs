/*
 * Relays progress percentages from a service operation to the client's duplex callback.
 * SubscribeForEvents must run inside an operation, since it takes the callback channel from
 * OperationContext.Current and adds its PenProgressing method to the Progressing event. OnProgress
 * then raises the event and skips repeats of the last value. The handler is removed on an explicit
 * unsubscribe or when the callback channel closes.
 */
using System;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    class ProgressImplementation
    {
        public event ProgressDelegate Progressing;
        
        public void SubscribeForEvents()
        {
            // Reset so that the first report after subscribing is sent even if it equals the last
            // value of an earlier run.
            _lastPercentSent = -1;
            try
            {
                var callback = OperationContext.Current.GetCallbackChannel<IProgressCallback>();
                Progressing += new ProgressDelegate(callback.PenProgressing);
                ICommunicationObject obj = callback as ICommunicationObject;
                // Closing the callback channel removes its handler through ObjClosed; if the cast
                // yields null, the resulting exception is wrapped below like any other failure.
                obj.Closed += new EventHandler(ObjClosed);
            }
            catch (Exception e)
            {
                // Any failure, including a missing OperationContext, reaches the client as a
                // FaultException<ServiceFault> with PAF_UNDEFINED_ERROR.
                FaultException ex = new FaultException<ServiceFault>(new ServiceFault(LIBRARY_ERROR.PAF_UNDEFINED_ERROR), string.Format("Unexpected exception, message {0}", e.Message));
                throw ex;
            }
        }

        public void UnsubscribeFromEvents()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IProgressCallback>();
            // Delegate removal matches by target and method, so a new delegate over the same
            // callback removes the one added earlier.
            Progressing -= new ProgressDelegate(callback.PenProgressing);
        }

        int _lastPercentSent = -1;
        public void OnProgress(int percentage)
        {
            try
            {
                // Equal consecutive values are dropped; for example, reports of 10, 10, 20 raise
                // the event twice.
                if (Progressing != null && _lastPercentSent != percentage)
                {
                    _lastPercentSent = percentage;
                    Progressing(percentage);
                }
            }
            catch (Exception e)
            {
                // Errors from a handler are logged and not rethrown, so reporting progress does
                // not fail the running operation.
                Logging.PAFLogger.Info("Failed to report progress", e);
            }
        }

        private void ObjClosed(object sender, EventArgs e)
        {
            Progressing -= new ProgressDelegate(((IProgressCallback)sender).PenProgressing);
        }
    }
}
