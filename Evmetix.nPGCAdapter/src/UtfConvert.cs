/*
 * Converts between .NET strings and the zero-terminated UTF-8 byte arrays used by the native
 * calls, and between DateTime values and millisecond counts since 1970-01-01.
 */
using System;
using System.Text;

namespace Evmetix.nPGCAdapter
{

    /// <Summary>
    /// Converts char Utf8 array into string.
    /// </Summary>
    internal static class UtfConvert
    {
        /// <summary>
        /// Decodes only the bytes before the first zero, or the whole array when no zero is
        /// present; {0x41,0x42,0,0x43} gives "AB".
        /// </summary>
        internal static string GetUtf8String(byte[] data)
        {
            int index = 0;

            for (; index < data.Length; index++)
            {
                if (data[index] == 0)
                {
                    break;
                }
            }

            string result = Encoding.UTF8.GetString(data, 0, index);

            return result;
        }

        /// <Summary>
        /// Converts string into char array Utf8 array.
        /// </Summary>
        public static byte[] StringToUtf8(string StrToConvert)
        {
            byte[] strUtf8Array = Encoding.UTF8.GetBytes(StrToConvert);

            // Appends one zero byte as the C string terminator, so "ab" becomes three bytes.
            Array.Resize(ref strUtf8Array, (strUtf8Array.Length + 1));
            strUtf8Array[strUtf8Array.Length - 1] = 0;

            return strUtf8Array;
        }
    }


    internal static class TimeConverter
    {
        private static readonly DateTime _epochStart = new DateTime(1970, 1, 1);

        internal static DateTime EvmetixTimeToDateTime(long seconds, long miliseconds)
        {
            return new DateTime(_epochStart.Ticks + (seconds * TimeSpan.TicksPerSecond) + (miliseconds * TimeSpan.TicksPerMillisecond));
        }

        internal static Int64 DateTimeToMs(DateTime dateTime)
        {
            if (dateTime.CompareTo(_epochStart) < 0)
            {
                throw new ArgumentException("DateTime value may not be before the epoch", nameof(dateTime));
            }

            // Integer division drops sub-millisecond ticks, so 1970-01-01 00:00:01.5 gives 1500.
            // Kind is ignored, so no time-zone conversion takes place.
            return (dateTime.Ticks - _epochStart.Ticks) / TimeSpan.TicksPerMillisecond;
        }
    }
}
