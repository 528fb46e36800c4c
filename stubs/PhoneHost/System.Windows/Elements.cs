// Stand-in for Silverlight's element base types in System.Windows: dependency objects and properties (values kept,
// change callbacks called), UIElement and FrameworkElement (names found, nothing drawn), styles, templates,
// resources and routed event args.
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public partial class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        /// <summary>
        /// Unlike Silverlight, which throws on a call off the UI thread or on a value of the wrong
        /// type, this stub stores any value, and the change callback runs only when Equals finds
        /// the old and new values differ.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            _values[dp] = value;
            if (!Equals(old, value) && dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
        }
    }

    public class DependencyProperty
    {
        private DependencyProperty()
        {
        }

        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            object value = typeMetadata == null ? null : typeMetadata.DefaultValue;
            if (value == null && propertyType.IsValueType)
                value = Activator.CreateInstance(propertyType);
            return new DependencyProperty { Metadata = typeMetadata, DefaultValue = value };
        }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public enum Visibility { Visible, Collapsed }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    public partial class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public event MouseEventHandler MouseMove;
    }

    public partial class FrameworkElement : UIElement
    {
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public FrameworkElement()
        {
            Resources = new ResourceDictionary();
        }

        public string Name { get; set; }

        public object DataContext { get; set; }

        public double Height { get; set; }

        public Thickness Margin { get; set; }

        public Style Style { get; set; }

        public ResourceDictionary Resources { get; set; }

        public event RoutedEventHandler Loaded;

        /// <summary>
        /// Looks only in names given to this element through RegisterName, whereas Silverlight
        /// searches the whole namescope the element belongs to; an unknown name gives null in both.
        /// </summary>
        public object FindName(string name)
        {
            object element;
            return _names.TryGetValue(name, out element) ? element : null;
        }

        internal void RegisterName(string name, object element)
        {
            _names[name] = element;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Style
    {
        public Type TargetType { get; set; }
    }

    public class Setter
    {
        public object Property { get; set; }

        public object Value { get; set; }
    }

    public class FrameworkTemplate : DependencyObject
    {
    }

    public class DataTemplate : FrameworkTemplate
    {
        /// <summary>
        /// Always gives null in this stub, unlike Silverlight, which builds and returns the
        /// template's root element.
        /// </summary>
        public DependencyObject LoadContent()
        {
            return null;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);
}
