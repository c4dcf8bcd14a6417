/*
 * Formats DateTime values and converts them to and from millisecond counts measured from
 * 1970-01-01.
 */
using System;

namespace PritaLia.Common
{
    public class DateTimeUtil
    {
        public static string ToString(DateTime dt)
        {
            // "ffff" gives four fractional-second digits, placed after a colon.
            return dt.ToString("yyyy/MM/dd HH:mm:ss:ffff");
        }

        public static long GetTimestamp(DateTime dt)
        {
            // The epoch is passed through the current time zone's ToLocalTime before the
            // difference is taken.
            return (long)(dt - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalMilliseconds;
        }

        public static long GetUTCTimestamp(DateTime utc)
        {
            return GetTimestamp(TimeZone.CurrentTimeZone.ToLocalTime(utc));
        }

        public static DateTime GetDateTime(long timestamp)
        {
            return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddMilliseconds(timestamp);
        }
    }
}
