using System;
using System.ComponentModel;

namespace Evmetix.nPGCAdapter
{


    /// <summary>
    /// Helper enum to produce description on the error code
    /// </summary>
    public enum PGCADAPTER_ERROR
    {
        /// <summary>
        /// No error. Function call succeeded.
        /// </summary>
        [Description("No error. Function call succeeded.")]
        PGCADAPTER_API_OK = 0x0,
        /// <summary>
        /// Function call failed.
        /// </summary>
        [Description("Function call failed.")]
        PGCADAPTER_API_FAIL = 0x1,
        /// <summary>
        /// The parameter value is out of bounds or in wrong format.
        /// </summary>
        [Description("The parameter value is out of bounds or in wrong format.")]
        PGCADAPTER_API_INVALIDPARAMETER = 0x2,
        /// <summary>
        /// Page address missmatch.
        /// </summary>
        [Description("Page address missmatch.")]
        PGCADAPTER_API_INVALIDPAGEADDRESS = 0x3,
        /// <summary>
        /// The parameter value is out of bounds or in wrong format.
        /// </summary>
        [Description("The parameter value is out of bounds or in wrong format.")]
        PGCADAPTER_API_UNDEFINED_ERROR = 0x4,
    }

    /// <summary>
    /// PgcAdapterException is an exception that contains a PGCAdapter ErrorCode.
    /// </summary>
    public class PgcAdapterException : Exception
    {
        /// <summary>
        /// An exception that contains a PGCAdapter ErrorCode.
        /// </summary>
        /// <param name="errorCode">The error code from the PGCAdapter.</param>
        public PgcAdapterException(PGCADAPTER_ERROR errorCode)
             : base("An exception " + errorCode.ToString() + " occured during execution.", new System.Exception(GetDescription(errorCode)))
        {
            // assign ErrorCode
            this.HResult = (int)errorCode;
        }


        public PgcAdapterException(PGCADAPTER_ERROR errorCode, string additionalInfo)
             : base("An exception " + errorCode.ToString() + " occured during execution." + additionalInfo, new System.Exception(GetDescription(errorCode)))
        {
            // assign ErrorCode
            this.HResult = (int)errorCode;
        }
        /// <summary>
        /// Get the PGCAdpater error code.
        /// </summary>
        public PGCADAPTER_ERROR ErrorCode
        {
            get { return (PGCADAPTER_ERROR)HResult; }
        }
        /// <summary>
        /// Helper method raising an exception .
        /// </summary>
        /// <param name="result">The result from a PGCAdapter internal call.</param>
        public static void RaiseIfNotSucceeded(int result)
        {
            if (result != 0)
            {         
                throw new PgcAdapterException(GetApdError(result));
            }
        }

        internal static PGCADAPTER_ERROR GetApdError(int errorCode)
        {
            PGCADAPTER_ERROR apdError = PGCADAPTER_ERROR.PGCADAPTER_API_UNDEFINED_ERROR;
            try
            {
                if (Enum.IsDefined(typeof(PGCADAPTER_ERROR), errorCode))
                    apdError = (PGCADAPTER_ERROR)Enum.ToObject(typeof(PGCADAPTER_ERROR), errorCode);
            }
            catch (Exception)
            {

            }

            return apdError;
        }
        /// <summary>
        /// Helper method to get description from ErrorCode enums.
        /// </summary>
        /// <param name="en">The enum to get the description from.</param>
        private static string GetDescription(Enum en)
        {
            Type type = en.GetType();
            var memInfo = type.GetMember(en.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }

            return en.ToString();
        }
    }
}
