/*
 * Builds the WCF fault exceptions the pen properties throw: the PEN_ERROR code goes into a
 * ServiceFault detail, and its ErrorUtil description becomes the fault reason.
 */
using System;

using Evmetix.Live.PenAccess.Common;
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    static class ErrorFactory
    {
        public static FaultException<ServiceFault> CreateFaultException(PEN_ERROR error)
        {
            return new FaultException<ServiceFault>(new ServiceFault(error), ErrorUtil.GetDescription(error));
        }

        public static FaultException<ServiceFault> CreateFaultException(PEN_ERROR error, Exception internalException)
        {
            // This overload also passes the inner exception to the ServiceFault.
            return new FaultException<ServiceFault>(new ServiceFault(error, internalException), ErrorUtil.GetDescription(error));
        }
    }
}
