/*
 * Supplies two opaque solid brushes from code, an orange prompt background and white. Each read
 * builds a new brush instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Galrinia.Utilities
{
    public class ThemeResource
    {
        public static SolidColorBrush PromptBackgroundBrush
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 240, 150, 9));

            }
        }

        public static SolidColorBrush WhiteBrush
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            }
        }
    }
}
