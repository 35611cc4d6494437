using System;
using Evmetix.Live.PenAccess.Common;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal class PenInProgressGuard
    {
        /// <summary>
        /// Object to lock access to the _inProgress member variable.
        /// </summary>
        private object _guard = new object();

        /// <summary>
        /// Indicate whether or not a operation (reading, downloading or upgrading) is
        /// in progress for a specific pen.
        /// </summary>
        private volatile bool _inProgress;
        public bool InProgress
        {
            get
            {
                bool result;
                lock (_guard)
                {
                    result = _inProgress;
                }

                return result;
            }
            set
            {
                lock (_guard)
                {
                    if(value)
                        ThrowErrorIfInProgress();

                    _inProgress = value;
                }
            }
        }
        public void ThrowErrorIfInProgress()
        {
            if (_inProgress)
                AthenaHelpers.CheckInProgressPen(true);
        }
    }
}
