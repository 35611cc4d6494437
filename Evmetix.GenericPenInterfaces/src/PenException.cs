/*
 * Carries a PENSDK_ERROR code inside a standard exception by storing it in HResult and casting it
 * back on read.
 */
using System;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.GenericPenInterfaces
{
        /// <summary>
    /// Exception thrown by methods in the Pen interface
    /// </summary>
    public class PenException
        : System.Exception
    {
        /// <summary>
        /// The message argument is wrapped as an inner exception, and the outer message names the
        /// enum member, for example "Pen exception PENSDK_FAIL occured during execution."
        /// </summary>
        public PenException(PENSDK_ERROR errorCode, String innerExcMessage) : base("Pen exception " + errorCode + " occured during execution.",
                                           new System.Exception(innerExcMessage))
        {
                 this.HResult = (int)errorCode;
        }
        
        public PENSDK_ERROR ErrorCode
        {
            get
            {
                return (PENSDK_ERROR)HResult;
            }
        }
    }
}
