/*
 * Converts between formatted date strings, DateTime values and Unix seconds. Parsing uses the
 * zh-CN culture, and seconds are counted from the Unix epoch parsed without any time-zone
 * conversion.
 */
using System;
using System.Globalization;

namespace Galrinia.Utilities
{
    public static class DateHelper
    {
        public static int GetDateSpan(string oldDate, string newDate, string formatStyle)
        {
            var olddatetime = DateTime.ParseExact(oldDate, formatStyle, new CultureInfo("zh-CN"));
            var newdatetime = DateTime.ParseExact(newDate, formatStyle, new CultureInfo("zh-CN")); ;

            TimeSpan span = newdatetime.Subtract(olddatetime);
            // Whole days only, truncated toward zero: a 36-hour gap gives 1, and an earlier
            // newDate gives a negative count.
            return span.Days;
        }


        /// <summary>
        /// unix时间格式转换成dateTime
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public static DateTime UnixTimeToDateTime(double timeStamp)
        {
            DateTime startDateTime = DateTime.Parse("1970-01-01 00:00:00");
            return startDateTime.AddSeconds(timeStamp);
        }

        /// <summary>
        /// dateTime转unix时间
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static double DateTimeToUnixTime(DateTime dateTime)
        {
            double intResult = 0;
            DateTime startDateTime = DateTime.Parse("1970-01-01 00:00:00");
            // Integer tick division drops any fractional second before the value becomes a double:
            // 15,000,000 ticks after the epoch give 1.
            intResult = (dateTime.Ticks - startDateTime.Ticks) / 10000000;
            return intResult;
        }
    }
}
