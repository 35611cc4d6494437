/*
 * Holds a ProgressEvent that derived classes raise through OnProgressEvent, which does nothing
 * when no handler is attached.
 */
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Client
{
    internal class OperationContext
    {
        public event ProgressEventDelegate ProgressEvent;

        protected virtual void OnProgressEvent()
        {
            if (ProgressEvent != null)
                ProgressEvent();
        }
    }
}
