/*
 * Carries an exception's message and stack trace as plain strings for serialization; only code in
 * this assembly can create one.
 */
using System.Runtime.Serialization;

namespace Evmetix.Live.PenAccess.Common
{
    [DataContract]
    public class ServiceException
    {
        [DataMember]
        public string Message;
        [DataMember]
        public string StackTrace;

        internal ServiceException( string message, string stackTrace)
        {
            this.Message = message;
            this.StackTrace = stackTrace;
        }
    }
}
