/*
 * Every constructor passes its arguments unchanged to the matching System.Exception constructor,
 * so the type stores nothing beyond the base message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Evmetix.Live.Common
{
    [Serializable]
    internal class BlockingOperationException : Exception
    {
        public BlockingOperationException()
        {
        }

        public BlockingOperationException(string message)
            : base(message)
        {
        }

        public BlockingOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime rebuild the exception from SerializationInfo during deserialization.
        /// </summary>
        protected BlockingOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
