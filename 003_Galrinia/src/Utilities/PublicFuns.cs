/*
 * Static helpers for reading the current local time and for turning time strings and DateTimes
 * into spans or millisecond counts.
 */
using System;

namespace Galrinia.Utilities
{
    public class PublicFuns
    {
        public PublicFuns()
        {
        }

        //定义和功能： 获取当前系统时间
        public static DateTime GetCurrentTime()
        {
            return System.DateTime.Now;
        }
        //定义和功能：获得当前的系统时间字符串
        public static string GetCurrentTimeEx()
        {
            return System.DateTime.Now.ToString();
        }
        //定义和功能： 把字符串的时间格式化为时间类，把类似的“10：45：30“（“小时：分钟：秒”）可以直接转换成TimeSpan类
        public static System.TimeSpan stringTime2Span(string stringTime)
        {
            // Null or empty input gives a zero TimeSpan.
            if (String.IsNullOrEmpty(stringTime))
            {
                return new TimeSpan();
            }

            // Hours, minutes and seconds are read at fixed offsets 0, 3 and 6, so "10:45:30" gives
            // 10 h 45 min 30 s; input shorter than eight characters makes Substring throw.
            string hour = stringTime.Substring(0, 2);
            string minute = stringTime.Substring(3, 2);
            string second = stringTime.Substring(6, 2);
           
            return new TimeSpan(int.Parse(hour), int.Parse(minute), int.Parse(second));
        }
        public static int GetMilliSecond(DateTime time)
        {
            // Counts milliseconds since midnight and ignores the date: 01:02:03.004 gives 3600000
            // + 120000 + 3000 + 4 = 3723004.
            return time.Hour * 3600000 + time.Minute * 60000 + time.Second * 1000 + time.Millisecond;
        }
    }

}
