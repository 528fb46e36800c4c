// Stand-in for Silverlight's transforms (System.Windows.Media) and animations (System.Windows.Media.Animation) that the
// pages and user controls use: plain declarations, nothing moves or is drawn.
using System.Collections.Generic;

namespace System.Windows.Media
{
    public abstract class Transform : DependencyObject
    {
    }

    public sealed class CompositeTransform : Transform
    {
        public CompositeTransform()
        {
            ScaleX = 1;
            ScaleY = 1;
        }

        public double TranslateX { get; set; }

        public double TranslateY { get; set; }

        public double ScaleX { get; set; }

        public double ScaleY { get; set; }

        public double Rotation { get; set; }
    }

    public class GeneralTransform : DependencyObject
    {
        public Rect TransformBounds(Rect rect)
        {
            // Returns the rectangle unchanged, where Silverlight maps it through the transform.
            return rect;
        }
    }
}

namespace System.Windows.Media.Animation
{
    public enum ClockState { Active, Filling, Stopped }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public event EventHandler Completed;
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }

        public double? By { get; set; }
    }

    public sealed class TimelineCollection : List<Timeline>
    {
    }

    public sealed partial class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new TimelineCollection();
        }

        public TimelineCollection Children { get; private set; }

        /// <summary>
        /// Does nothing: no property moves, Completed is never raised and GetCurrentState stays
        /// Stopped, while Silverlight's Begin starts the animations.
        /// </summary>
        public void Begin()
        {
        }

        public void Stop()
        {
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public ClockState GetCurrentState()
        {
            return ClockState.Stopped;
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
        }
    }
}
