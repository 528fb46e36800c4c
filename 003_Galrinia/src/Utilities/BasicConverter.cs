/*
 * Binding converter that changes a number between int, long and double when the target asks for
 * another of those three types, and returns any other value or pairing as it is. ConvertBack runs
 * the same conversion toward the source type.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Galrinia.Utilities
{
    public class BasicConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int && targetType == typeof(double))
            {
                return (double)((int)value);
            }

            if(value is int && targetType == typeof(long))
            {
                return (long)((int)value);
            }

            if (value is long && targetType == typeof(double))
            {
                return (double)((long)value);
            }
            // In an unchecked context (the C# default), a long outside the int range wraps around
            // instead of failing.
            if (value is long && targetType == typeof(int))
            {
                return (int)((long)value);
            }

            // Casting from double drops the fraction toward zero, so 2.9 becomes 2 and -2.9
            // becomes -2.
            if (value is double && targetType == typeof(int))
            {
                return (int)((double)value);
            }
            if (value is double && targetType == typeof(long))
            {
                return (long)((double)value);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
