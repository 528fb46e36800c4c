// Stand-in for the Silverlight element types and members that the pages and user controls use (System.Windows,
// .Controls, .Controls.Primitives, .Shapes, .Input, .Threading, .Documents): plain declarations, nothing drawn.
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public partial class DependencyObject
    {
        /// <summary>
        /// Stores the default as a local value through SetValue, so the change callback can fire,
        /// whereas Silverlight removes the local value so that a style or other source can supply
        /// it.
        /// </summary>
        public void ClearValue(DependencyProperty dp)
        {
            SetValue(dp, dp.DefaultValue);
        }
    }

    public partial class UIElement
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Size RenderSize { get; internal set; }

        public Size DesiredSize { get; internal set; }

        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public event MouseButtonEventHandler MouseLeftButtonDown;

        public event KeyEventHandler KeyDown;

        public event RoutedEventHandler GotFocus;

        public event RoutedEventHandler LostFocus;

        /// <summary>
        /// Ignores its argument and returns a new transform, whereas Silverlight returns the
        /// transform from this element to the given one.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new GeneralTransform();
        }

        /// <summary>
        /// Does nothing here, so RenderSize and DesiredSize stay as last set; Silverlight runs
        /// measure and arrange.
        /// </summary>
        public void UpdateLayout()
        {
        }
    }

    public partial class FrameworkElement
    {
        public double Width { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public object Tag { get; set; }

        public DependencyObject Parent { get; internal set; }

        public event RoutedEventHandler Unloaded;

        public event SizeChangedEventHandler SizeChanged;

        public event EventHandler LayoutUpdated;
    }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public struct Point
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public struct Size
    {
        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(Point location, Size size)
        {
            Left = location.X;
            Top = location.Y;
            Width = size.Width;
            Height = size.Height;
        }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public double Right { get { return Left + Width; } }

        public double Bottom { get { return Top + Height; } }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }

    public sealed class PropertyPath
    {
        public PropertyPath(object parameter)
        {
        }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public partial class Control
    {
        public bool IsEnabled { get; set; }

        public Brush Foreground { get; set; }

        /// <summary>
        /// Always false here, whereas Silverlight tries to move focus to the control and returns
        /// true on success.
        /// </summary>
        public bool Focus()
        {
            return false;
        }
    }

    public partial class Panel
    {
        public Brush Background { get; set; }
    }

    public class RowDefinition : DependencyObject
    {
    }

    public class ColumnDefinition : DependencyObject
    {
    }

    public partial class Grid
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.Register("Row", typeof(int), typeof(Grid), null);

        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }
    }

    public partial class TextBlock
    {
        public Brush Foreground { get; set; }

        public double FontSize { get; set; }
    }

    public partial class Image
    {
        public ImageSource Source { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    public partial class ScrollViewer
    {
        public double ExtentWidth { get; internal set; }

        public double ExtentHeight { get; internal set; }

        public double ViewportHeight { get; internal set; }

        public double VerticalOffset { get; internal set; }

        public double ScrollableWidth { get; internal set; }

        public double ScrollableHeight { get; internal set; }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }

        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        /// <summary>
        /// Both scroll calls do nothing here, so VerticalOffset keeps its value; in Silverlight
        /// they scroll and update the offsets.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset)
        {
        }

        public void ScrollToVerticalOffset(double offset)
        {
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        /// <summary>
        /// A plain property here, so setting Text never raises TextChanged, which Silverlight
        /// raises for changes made in code too.
        /// </summary>
        public string Text { get; set; }

        public event TextChangedEventHandler TextChanged;

        public void SelectAll()
        {
        }
    }

    public class Button : Primitives.ButtonBase
    {
    }

    public class RadioButton : Primitives.ToggleButton
    {
    }

    public class ListBox : Primitives.Selector
    {
    }

    public class Canvas : Panel
    {
    }

    public class MediaElement : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElement), null);

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool AutoPlay { get; set; }

        public bool CanSeek { get; internal set; }

        public MediaElementState CurrentState { get; internal set; }

        public bool IsMuted { get; set; }

        public Duration NaturalDuration { get; internal set; }

        public TimeSpan Position { get; set; }

        public double Volume { get; set; }

        public void SetSource(System.IO.Stream stream)
        {
        }

        public void SetSource(MediaStreamSource mediaStreamSource)
        {
        }

        /// <summary>
        /// Play, Pause and Stop do nothing in this stub, so CurrentState stays as it is and no
        /// media event follows, unlike Silverlight.
        /// </summary>
        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public event RoutedEventHandler CurrentStateChanged;

        public event RoutedEventHandler BufferingProgressChanged;
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; }
    }

    public class Selector : ItemsControl
    {
        public int SelectedIndex { get; set; }

        public object SelectedItem { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;
    }
}

namespace System.Windows.Media
{
    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped, Individualizing, AcquiringLicense }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }

        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
    }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering;
    }

    public static partial class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference");
            FrameworkElement element = reference as FrameworkElement;
            return element == null ? null : element.Parent;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed partial class WriteableBitmap
    {
        public WriteableBitmap(UIElement element, Transform transform)
        {
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}

namespace System.Windows.Input
{
    public enum Key { None = 0, Enter = 3, Unknown = 255 }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }

        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public partial class GestureEventArgs
    {
        /// <summary>
        /// Always the origin here, whereas Silverlight gives the touch point relative to the given
        /// element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public partial class MouseEventArgs
    {
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; internal set; }
    }
}

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        /// <summary>
        /// Start does nothing, so Tick is never raised; a Silverlight timer raises Tick on the UI
        /// thread at each Interval until it is stopped.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}

namespace System.Windows.Documents
{
    public class Run
    {
    }
}
