/*
 * Formats byte counts as short strings with a one-decimal K, M, G or T suffix in steps of 1024,
 * and parses such strings back to a double. Convert takes any built-in integer or floating type,
 * widens it to double for FormatValue, and uses a string converter parameter as the text shown for
 * negative values. Any other type returns its ToString.
 */
using System;
using System.Windows.Data;

namespace Galrinia.Utilities
{
    public class SizeFormatter : IValueConverter
    {
        /// <summary>
        /// Binary units: each step is 1024 times the one before.
        /// </summary>
        public const long KB = 1024L;
        public const long MB = KB * KB;
        public const long GB = MB * KB;
        public const long TB = GB * KB;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string falseValue = null;
            // A string parameter becomes the text shown in place of negative values.
            if (parameter != null && parameter is string)
            {
                falseValue = parameter.ToString();
            }
            if (value is long)
            {
                return FormatValue((long)value, falseValue);
            }
            else if (value is ulong)
            {
                return FormatValue((ulong)value, falseValue);
            }
            else if (value is int)
            {
                return FormatValue((int)value, falseValue);
            }
            else if (value is uint)
            {
                return FormatValue((uint)value, falseValue);
            }
            else if (value is short)
            {
                return FormatValue((short)value, falseValue);
            }
            else if (value is ushort)
            {
                return FormatValue((ushort)value, falseValue);
            }
            else if (value is float)
            {
                return FormatValue((float)value, falseValue);
            }
            else if (value is double)
            {
                return FormatValue((double)value, falseValue);
            }
            else
            {
                // Other types, such as decimal, fall back to ToString, and a null value throws
                // here.
                return value.ToString();
            }
        }


        public static string FormatValue(double v, string fallOnNegative = null)
        {
            // The ranges are half-open, so 1023 stays "1023", 1024 becomes "1.0K" and 1536 becomes
            // "1.5K"; the decimal separator follows the current culture.
            if (v >= KB && v < MB)
            {
                v /= KB;
                return string.Format("{0:0.0}K", v);
            }
            else if (v >= MB && v < GB)
            {
                v /= MB;
                return string.Format("{0:0.0}M", v);
            }
            else if (v >= GB && v < TB)
            {
                v /= GB;
                return string.Format("{0:0.0}G", v);
            }
            else if (v >= TB)
            {
                v /= TB;
                return string.Format("{0:0.0}T", v);
            }
            else if (v >= 0)
            {
                // Below 1 KB the value prints without a suffix or fixed decimals, so 512.25 prints
                // as "512.25".
                return v.ToString();
            }
            else if (fallOnNegative != null)
            {
                return fallOnNegative;
            }

            // Without fallback text, a negative value keeps one decimal, so -3 prints as "-3.0".
            return v.ToString("0.0");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Removes one trailing non-digit and uses it as the multiplier, so "1.5K" gives 1536;
            // an unknown suffix multiplies by 1. An empty string throws on the index, and input
            // that is not a string gives 0.
            if (value is string)
            {
                string szValue = (string)value;
                char c = szValue[szValue.Length - 1];

                if (c < '0' || c > '9')
                {
                    szValue = szValue.Remove(szValue.Length - 1);
                }

                long multi;
                switch (c)
                {
                    case 'K': multi = KB; break;
                    case 'M': multi = MB; break;
                    case 'G': multi = GB; break;
                    case 'T': multi = TB; break;
                    default: multi = 1; break;
                }

                return double.Parse(szValue) * multi;
            }

            return (double)0;
        }


    }
}
