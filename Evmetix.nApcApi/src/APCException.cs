/*
 * Turns the int status codes returned by ApcApi.dll into exceptions that carry a PENSDK_ERROR
 * value and a readable message. Every wrapper call routes its result through RaiseIfNotSucceeded.
 * It maps the code to the enum and builds the message from the enum member's Description
 * attribute, falling back to the member name.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// Exception class for APC Api errors
    /// </summary>
    /// ----------------------------------------------------------------------------
    public class APCException : PenException
    {
        /// <summary>
        /// APCException constructor
        /// </summary>
        /// ----------------------------------------------------------------------------
        public APCException(PENSDK_ERROR errorCode)
            : base(errorCode, GetDescription(errorCode))
        {
        }

        /// <summary>
        /// Set an exception if the resultCode equals fail
        /// </summary>
        /// ----------------------------------------------------------------------------
        public static void RaiseIfNotSucceeded(int result)
        {
            // Only the exact no-error code passes. Any other value, positive or negative, throws.
            if (result != (int)PENSDK_ERROR.PENSDK_OK)
            {
                throw new APCException(GetApcError(result));
            }
        }

        //Returns the APCError Enum from an error code int value.
        //Error code is set to PENSDK_UNDEFINED_ERROR if no error code match is found.
        //------------------------------------------------------------------------------
        internal static PENSDK_ERROR GetApcError(int errorCode)
        {
            PENSDK_ERROR apcFaultError = PENSDK_ERROR.PENSDK_UNDEFINED_ERROR;

            try
            {
                if (Enum.IsDefined(typeof(PENSDK_ERROR), (short)errorCode))
                    apcFaultError = (PENSDK_ERROR)Enum.ToObject(typeof(PENSDK_ERROR), errorCode);
            }
            catch (Exception)
            {}

            return apcFaultError;
        }

        // Returns the SystemException description from an enumerator.
        // If there is no SystemException description, the string value of the enumerator is returned.
        //-------------------------------------------------------------------------
        private static string GetDescription(System.Enum en)
        {
            Type type = en.GetType();

            // ToString gives the member name, so GetMember finds its declaration. For a value with
            // no named member, for example 999, ToString yields "999", GetMember finds nothing,
            // and "999" itself becomes the message.
            MemberInfo[] memInfo = type.GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                // Only attributes declared on the member itself count, and the first
                // DescriptionAttribute found supplies the text.
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }

            return en.ToString();
        }
    }
}
