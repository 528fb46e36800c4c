// Stand-in for Silverlight's colours, brushes and VisualTreeHelper (System.Windows.Media): plain declarations, nothing
// drawn; there is no visual tree, so no element has children.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public static partial class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            return 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            throw new ArgumentOutOfRangeException("childIndex");
        }
    }
}
