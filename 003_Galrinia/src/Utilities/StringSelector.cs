/*
 * Picks one entry from a semicolon-separated parameter by index: a bool chooses entry 1 for true
 * and entry 0 for false, an int chooses the entry directly, and any other value chooses entry 0.
 */
using System;
using System.Windows.Data;

namespace Galrinia.Utilities
{
    public class StringSelector : IValueConverter
    {
        public static string Select(object value, object parameter)
        {
            int index = 0;

            if (value is bool)
            {
                index = ((bool)value) ? 1 : 0;
            }
            else if (value is int)
            {
                index = (int)value;
            }

            // The parameter must be a string, or this cast throws; "Off;On" with true yields "On".
            string[] selection = ((string)parameter).Split(';');

            // An index past the end yields an empty string, as with "Off;On" and 2; a negative int
            // throws on the array index.
            if (index >= selection.Length)
            {
                return string.Empty;
            }
            else
            {
                return selection[index];
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Select(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }
    }
}
