/*
 * Turns an enum value into display text: the first DescriptionAttribute on the named member, or
 * else the member name, as for LIBRARY_ERROR_FILE_ACCESS.
 */
using System.Reflection;
using System;
using System.ComponentModel;

namespace Evmetix.Live.PenAccess.Common
{
    static class ErrorUtil
    {
        internal static string GetDescription(Enum en)
        {
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

            // A value with no declared member, such as a cast 99, finds no member and falls back
            // to "99".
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
