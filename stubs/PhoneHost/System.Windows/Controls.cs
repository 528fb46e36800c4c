// Stand-in for Silverlight's controls and the small namespaces around them (System.Windows.Controls, .Primitives,
// .Input, .Data, .Navigation, .Resources, .Markup, .Ink, .Media.Animation): plain declarations, nothing drawn.
// ItemsControl.ItemsSource keeps what it is given; children and items are kept in lists; Frame.Navigate reports the
// navigation (no page is built).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public partial class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public partial class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection();
        }

        public UIElementCollection Children { get; private set; }
    }

    public class UIElementCollection : List<UIElement>
    {
    }

    public partial class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
    }

    public partial class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public partial class Image : FrameworkElement
    {
    }

    public partial class ScrollViewer : ContentControl
    {
    }

    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new List<object>();
        }

        public IList Items { get; private set; }

        /// <summary>
        /// Kept as given and not copied into Items, where Silverlight fills Items from it.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }

    public class ControlTemplate : FrameworkTemplate
    {
    }

    public partial class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
    }

    public class Frame : ContentControl
    {
        public UriMapperBase UriMapper { get; set; }

        public bool CanGoBack { get; internal set; }

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Nothing is shown; the frame reports the new page as navigated to.</summary>
        public bool Navigate(Uri source)
        {
            // Navigated is raised before Navigate returns and Content is left unchanged, where
            // Silverlight navigates asynchronously and shows the new page.
            if (Navigated != null)
                Navigated(this, new NavigationEventArgs { Uri = source, NavigationMode = NavigationMode.New });
            return true;
        }

        /// <summary>
        /// Does nothing and raises no event, where Silverlight goes back to the previous journal
        /// entry.
        /// </summary>
        public void GoBack()
        {
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class RangeBase : Control
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        /// <summary>
        /// Setting Value raises no ValueChanged and is not held between Minimum and Maximum, as
        /// Silverlight's RangeBase does.
        /// </summary>
        public double Value { get; set; }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class ScrollBar : RangeBase
    {
    }
}

namespace System.Windows.Input
{
    public partial class GestureEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }

    public partial class MouseEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }

    public class NavigationEventArgs : EventArgs
    {
        public Uri Uri { get; set; }

        public NavigationMode NavigationMode { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }

        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    public class JournalEntry
    {
        public Uri Source { get; set; }
    }

    public partial class NavigationService
    {
        public bool CanGoBack { get; internal set; }

        /// <summary>
        /// Always returns false and goes nowhere, where Silverlight's NavigationService starts the
        /// navigation.
        /// </summary>
        public bool Navigate(Uri source)
        {
            return false;
        }

        public void GoBack()
        {
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
    }
}

namespace System.Windows.Markup
{
    public static class XamlReader
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public partial class Storyboard
    {
    }
}
