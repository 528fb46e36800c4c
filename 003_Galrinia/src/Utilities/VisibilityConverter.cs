/*
 * Turns a binding value into Visible or Collapsed by its truthiness, and the parameter "!" inverts
 * the result.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace Galrinia.Utilities
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isVisible = ConvertValueToBool(value);
            if (parameter is string && ((string)parameter) == "!")
            {
                isVisible = !isVisible;
            }

            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// True for true, a nonzero int, a non-empty string, a collection with items, or any other
        /// non-null object; 0, "" and an empty list collapse.
        /// </summary>
        public bool ConvertValueToBool(object value)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            else if (value is int)
            {
                return ((int)value) != 0;
            }
            else if (value is string)
            {
                return !string.IsNullOrEmpty((string)value);
            }
            else if (value is ICollection)
            {
                return ((ICollection)value).Count != 0;
            }
            else
            {
                return value != null;
            }
        }
        /// <summary>
        /// Returns the Visibility value unchanged instead of mapping it back to a bool.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
