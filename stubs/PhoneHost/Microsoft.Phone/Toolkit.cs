// Stand-in for the Silverlight for Windows Phone Toolkit (Microsoft.Phone.Controls.Toolkit, namespace
// Microsoft.Phone.Controls): context menus, gestures, page transitions, PerformanceProgressBar and WrapPanel, with the
// members the pages and user controls use: plain declarations, no gesture is recognised, nothing plays or is drawn.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// No menu ever opens, so Opened, Closed and Click are never raised and Owner stays unset. The
    /// toolkit raises them on tap-and-hold and on selection.
    /// </summary>
    public class ContextMenu : ItemsControl
    {
        public bool IsZoomEnabled { get; set; }

        public DependencyObject Owner { get; internal set; }

        public event RoutedEventHandler Opened;

        public event RoutedEventHandler Closed;
    }

    public class MenuItem : ItemsControl
    {
        public object Header { get; set; }

        public event RoutedEventHandler Click;
    }

    public static class ContextMenuService
    {
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.Register("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);
    }

    public class GestureEventArgs : EventArgs
    {
        public Point GetPosition(UIElement relativeTo)
        {
            // This always returns (0,0) here. The toolkit gives the touch point relative to the
            // element.
            return new Point();
        }
    }

    public class FlickGestureEventArgs : GestureEventArgs
    {
        public double Angle { get; internal set; }

        public System.Windows.Controls.Orientation Direction { get; internal set; }

        public double HorizontalVelocity { get; internal set; }
    }

    public class DragStartedGestureEventArgs : GestureEventArgs
    {
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }

        public double VerticalChange { get; internal set; }
    }

    public class DragCompletedGestureEventArgs : GestureEventArgs
    {
    }

    public class PinchStartedGestureEventArgs : GestureEventArgs
    {
    }

    public class PinchGestureEventArgs : GestureEventArgs
    {
        public double DistanceRatio { get; internal set; }
    }

    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> DoubleTap;

        public event EventHandler<FlickGestureEventArgs> Flick;

        public event EventHandler<DragStartedGestureEventArgs> DragStarted;

        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;

        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;

        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;

        public event EventHandler<PinchGestureEventArgs> PinchDelta;

        public event EventHandler<PinchGestureEventArgs> PinchCompleted;
    }

    public static class GestureService
    {
        public static readonly DependencyProperty GestureListenerProperty = DependencyProperty.Register("GestureListener", typeof(GestureListener), typeof(GestureService), null);

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            // This returns null for an element with no listener set. The toolkit's method makes
            // and attaches a new listener, so callers there never get null.
            return (GestureListener)obj.GetValue(GestureListenerProperty);
        }
    }

    public abstract class TransitionElement : DependencyObject
    {
    }

    public class TurnstileTransition : TransitionElement
    {
    }

    public class NavigationTransition : DependencyObject
    {
        /// <summary>
        /// These events are never raised here. The toolkit raises them as a transition starts and
        /// ends.
        /// </summary>
        public event RoutedEventHandler BeginTransition;

        public event RoutedEventHandler EndTransition;
    }

    public class NavigationInTransition : NavigationTransition
    {
    }

    public class NavigationOutTransition : NavigationTransition
    {
    }

    public static class TransitionService
    {
        public static readonly DependencyProperty NavigationInTransitionProperty = DependencyProperty.Register("NavigationInTransition", typeof(NavigationInTransition), typeof(TransitionService), null);

        public static readonly DependencyProperty NavigationOutTransitionProperty = DependencyProperty.Register("NavigationOutTransition", typeof(NavigationOutTransition), typeof(TransitionService), null);

        public static NavigationInTransition GetNavigationInTransition(UIElement element)
        {
            return (NavigationInTransition)element.GetValue(NavigationInTransitionProperty);
        }

        public static NavigationOutTransition GetNavigationOutTransition(UIElement element)
        {
            return (NavigationOutTransition)element.GetValue(NavigationOutTransitionProperty);
        }
    }

    public class PerformanceProgressBar : Control
    {
    }

    public class WrapPanel : Panel
    {
        public System.Windows.Controls.Orientation Orientation { get; set; }
    }
}
