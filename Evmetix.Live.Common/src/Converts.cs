using System;

namespace Evmetix.Live.Common
{
    /// <summary>
    /// Conversions for the values that the pen's JSON objects hold as text.
    /// </summary>
    internal static class Converts
    {
        public static string BytesToHexString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
