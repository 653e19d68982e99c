/*
 * Formats a DateTime as year-month-day with 24-hour time to the second; the Now variant uses local
 * time.
 */
using System;

namespace DataLayer
{
    public static class CommonDBMethods
    {
        public static string DateTimeToString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string DateTimeNowToString()
        {
            return DateTimeToString(DateTime.Now);
        }
    }
}
