/*
 * Small string helpers: joining a collection with a separator, taking the host from an absolute
 * URL, copying a string, and parsing numbers to a fallback value instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galrinia.Utilities
{
    public static class StringHelper
    {
        public static string Format<T>(T collection, char sp = ' ') where T : ICollection
        {
            var str = "";
            foreach (var item in collection)
            {
                str += item.ToString();
                str += sp;
            }

            // Drops the trailing separator. Example: [1, 2] with ',' gives "1,2", and an empty
            // collection gives an empty string.
            if (str.Length != 0)
                str = str.Remove(str.Length - 1, 1);

            return str;
        }

        public static string GetHostNameFromUrl(string url)
        {
            try
            {
                return new Uri(url, UriKind.Absolute).Host;
            }
            catch (Exception)
            {
            }

            // Relative, malformed or null URLs make the Uri constructor throw, which ends here
            // with an empty string.
            return string.Empty;
        }

        public static string Copy(this string source)
        {
            if (source == null) return null;

            return string.Copy(source);
        }

        public static int IntParse(this string value, int valueOnFail = 0)
        {
            int tmp;
            // Null or non-numeric input returns valueOnFail. Example: "12" gives 12, and "x" with
            // a fallback of -1 gives -1.
            if (value != null && int.TryParse(value, out tmp))
            {
                return tmp;
            }

            return valueOnFail;
        }

        public static long LongParse(string value, long valueOnFail = 0)
        {
            long tmp;
            if (value != null && long.TryParse(value, out tmp))
            {
                return tmp;
            }

            return valueOnFail;
        }
    }
}
