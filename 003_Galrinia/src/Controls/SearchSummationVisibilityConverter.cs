/*
 * Turns a bound value into a Visibility: null and negative integers hide the element, and
 * everything else shows it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Galrinia.Download;

namespace Galrinia.Controls
{
    public class SearchSummationVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Checked before the null test, so -1 collapses while 0 and 5 both show.
            if ((value is int) && (int)value < 0) return Visibility.Collapsed;
            return value != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
