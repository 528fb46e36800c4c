/*
 * Turns the query string of a URL into condition text. Each key=value pair whose key is not empty
 * and not in the excluded list becomes key-value, and these pieces are joined with underscores in
 * query order.
 */
using System.Text;

namespace Galrinia.Utilities
{
    public static class MediaFilterHelper
    {  
        public static string GetFilterCondition(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            int index = url.IndexOf("?");
            if (index == -1 || index >= url.Length - 1)
            {
                return string.Empty;
            }

            string subString = url.Substring(index + 1);
            if (subString.Length <= 0)
            {
                return string.Empty;
            }

            string[] pairs = subString.Split('&');
            if (pairs == null || pairs.Length <= 0)
            {
                return string.Empty;
            }

            StringBuilder condition = new StringBuilder();
            foreach (string pair in pairs)
            {
                // Pairs without = are skipped; for a=b=c only a and b are used, which gives a-b.
                string[] param = pair.Split('=');
                if (param == null || param.Length < 2)
                {
                    continue;
                }
                if (IsValidParameter(param[0]))
                {
                    condition.Append(param[0]);
                    condition.Append("-");
                    // An empty value is written as all, so year= becomes year-all.
                    if (string.IsNullOrEmpty(param[1]))
                    {
                        param[1] = "all";
                    }
                    condition.Append(param[1]);
                    condition.Append("_");
                }
            }
            if (condition.Length > 0)
            {
                // This drops the final underscore. For ?page=2&area=us&year=&type=1, page and type
                // are excluded while area and year give area-us_ and year-all_, so the result is
                // area-us_year-all.
                condition.Remove(condition.Length - 1, 1);
            }
            return condition.ToString();
        }


        private static bool IsValidParameter(string key)
        {
            if (string.IsNullOrEmpty(key)
                || key == "page"
                || key == "pagesize"
                || key == "cli"
                || key == "ver"
                || key == "videotype"
                || key == "type")
            {
                return false;
            }
            return true;
        }
    }

}
