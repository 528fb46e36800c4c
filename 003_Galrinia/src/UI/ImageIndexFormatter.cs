/*
 * Turns a pair of zero-based selected index and total count into a one-based position label;
 * converting back hands the value through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using Galrinia.WebInterface;

namespace Galrinia.UI
{
    public class ImageIndexFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = (KeyValuePair<int, int>) value;
            // Key 0 with Value 5 gives "1 / 5".
            return string.Format("{0} / {1}", index.Key + 1, index.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
