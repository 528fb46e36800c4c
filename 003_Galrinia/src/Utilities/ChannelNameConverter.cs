/*
 * Maps seven fixed channel tags such as "movie" or "sport" to Chinese display captions and maps
 * those captions back to the tags. It works in bindings and through the static string helpers.
 * Text that is not in the table comes back as its own ToString, so unknown tags display as they
 * are. Both directions call ToString on the value, so a null value throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using Microsoft.Phone.Controls;

namespace Galrinia.Utilities
{
    public class ChannelNameConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance used by the static Convert and ConvertBack helpers.
        /// </summary>
        public static ChannelNameConverter Converter = new ChannelNameConverter();


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value.ToString())
            {
                case "movie":
                    return "电影";
                case "tv":
                    return "电视剧";
                case "cartoon":
                    return "动漫";
                case "variety":
                    return "综艺";
                case "entertainments":
                    return "娱乐";
                case "ranking":
                    return "风行榜";
                case "sport":
                    return "五星体育";
            }
            return value.ToString();
        }

        /// <summary>
        /// Inverse of Convert for the same seven captions; a match must be exact.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value.ToString())
            {
                case "电影":
                    return "movie";
                case "电视剧":
                    return "tv";
                case "动漫":
                    return "cartoon";
                case "综艺":
                    return "variety";
                case "娱乐":
                    return "entertainments";
                case "风行榜":
                    return "ranking";
                case "五星体育":
                    return "sport";

            }

            return value.ToString();
        }


        /// <summary>
        /// Helper for code-behind; targetType and culture play no part in the mapping, so fixed
        /// arguments are passed.
        /// </summary>
        public static string Convert(string tag)
        {
            return (string)(ChannelNameConverter.Converter.Convert(tag, typeof(string), null, null));
        }
        public static string ConvertBack(string caption)
        {
            return (string)(ChannelNameConverter.Converter.ConvertBack(caption, typeof(string), null, null));
        }
    }
}
