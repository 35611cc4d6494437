/*
 * Reports the outcome of an asynchronous pen operation to its callback: the parameterless
 * constructor marks success, and the exception constructor marks failure and keeps the exception.
 */
using System;

namespace Evmetix.Live.PenAccess.Client
{
    public class CallbackResult
    {
        internal CallbackResult()
        {
            Succeeded = true;
            _error = null;
        }

        /// <summary>
        /// Through these constructors, Error stays null whenever Succeeded is true.
        /// </summary>
        internal CallbackResult(Exception exc)
        {
            Succeeded = false;
            _error = exc;
        }

        public bool Succeeded
        {
            get { return _succeeded; }
            internal set { _succeeded = value; }
        }

        public Exception Error
        {
            get { return _error; }
            internal set { _error = value; }
        }

        private bool _succeeded;
        private Exception _error;
    }
}
