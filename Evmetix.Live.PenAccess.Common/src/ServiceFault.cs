/*
 * Describes a service failure for WCF fault contracts: whether it came from the pen or the
 * library, a numeric error code, and optionally an exception's message and stack trace. Each
 * constructor fixes the FaultType from the enum it takes, and the overloads taking an exception
 * wrap it in a ServiceException.
 */
using System;
using System.Runtime.Serialization;

namespace Evmetix.Live.PenAccess.Common
{
    internal enum FaultType { PEN_FAULT, LIBRARY_FAULT }

    [DataContract]
    class ServiceFault
    {
        [DataMember]
        public FaultType FaultType;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public ServiceException InternalException;

        public ServiceFault(PEN_ERROR errorCode)
        {
            this.ErrorCode = (short)errorCode;
            this.FaultType = FaultType.PEN_FAULT;
        }

        public ServiceFault(LIBRARY_ERROR errorCode)
        {
            this.ErrorCode = (short)errorCode;
            this.FaultType = FaultType.LIBRARY_FAULT;
        }

        public ServiceFault(PEN_ERROR errorCode, Exception e)
        {
            this.ErrorCode = (short)errorCode;
            this.FaultType = FaultType.PEN_FAULT;
            // A null exception leaves InternalException null, as in the constructors that take
            // none.
            if(e != null)
            {
                this.InternalException = new ServiceException(e.Message, e.StackTrace);
            }
        }

        public ServiceFault(LIBRARY_ERROR errorCode, Exception e)
        {
            this.ErrorCode = (short)errorCode;
            this.FaultType = FaultType.LIBRARY_FAULT;
            if (e != null)
            {
                this.InternalException = new ServiceException(e.Message, e.StackTrace);
            }
        }
    }
}
