/*
 * Converts between DateTime and a count of milliseconds since 1 January 1970, using tick
 * arithmetic at 10,000 ticks per millisecond.
 */
using System;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Class to help with convertion between DateTime and unixms
    /// </summary>
    class DateTimeConvert
    {
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);

        public static DateTime MsToDateTime(Int64 unixMs)
        {
            return new DateTime(unixMs * TimeSpan.TicksPerMillisecond + UnixEpoch.Ticks);
        }

        public static Int64 DateTimeToMs(DateTime dateTime)
        {
            if (dateTime.CompareTo(UnixEpoch) < 0)
                throw new ArgumentException("DateTime value may not be before the epoch", "dateTime");
            // Integer division drops sub-millisecond ticks; for example, 15,000 ticks past the
            // epoch gives 1.
            return (dateTime.Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

    }
}
