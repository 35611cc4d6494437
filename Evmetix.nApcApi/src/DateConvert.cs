/*
 * Translates between the pen API's millisecond Unix timestamps and DateTime values, counting from
 * an epoch of unspecified DateTimeKind; no time zone conversion is done in either direction.
 */
using System;

namespace Evmetix.nApcApi
{
    /// <summary>
    /// Converts between Unix epoch milliseconds and DateTime values.
    /// </summary>
    /// ----------------------------------------------------------------------------
    internal class DateConvert
    {
        // "1970-01-01T00:00:00Z"
        public readonly static DateTime UnixEpoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// Gets the date and time corresponding to the specified number of milliseconds since the Unix Epoch. 
        /// </summary>
        /// ----------------------------------------------------------------------------
        public static DateTime MsToDateTime(long unixMs)
        {
            // One millisecond is 10,000 ticks of 100 ns, so 1,500 ms becomes 15,000,000 ticks past
            // the epoch, 1.5 seconds after it.
            return new DateTime((unixMs * 10000L) + UnixEpoch.Ticks);
        }

        /// <summary>
        /// Gets the number of milliseconds that have elapsed since the Unix Epoch. 
        /// </summary>
        /// ----------------------------------------------------------------------------
        public static long DateTimeToMs(DateTime dateTime)
        {
            // Earlier times are rejected because the result would be negative. The comparison uses
            // ticks only and ignores DateTime.Kind.
            if (dateTime.CompareTo(UnixEpoch) < 0)
                throw new ArgumentException("DateTime value may not be before the epoch", "dateTime");

            // Integer division truncates: 15,009,999 ticks after the epoch give 1,500 ms.
            return (dateTime.Ticks - UnixEpoch.Ticks) / 10000;
        }

    }

}
