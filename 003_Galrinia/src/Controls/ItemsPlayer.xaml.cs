/*
 * Scrolls through a list of templated items one at a time, looping forever. Each item is built
 * from ItemTemplate into a StackPanel inside a ScrollViewer. A chain of storyboards animates the
 * Offset dependency property, and the change callback for Offset scrolls the ScrollViewer. The
 * cycle is a slide across the top item, a pause, a quick switch to the next item, and another
 * pause; after each switch the top element moves to the end of the panel and Offset returns to
 * zero. Playback starts on the first layout pass after items are built, and Stop, Pause and Resume
 * act on whichever single storyboard is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Galrinia.Controls
{
    public partial class ItemsPlayer : UserControl, INotifyPropertyChanged
    {
        #region DependencyProperty
        /// <summary>
        /// Every property registered here shares one change callback that routes by name through
        /// NotifyPropertyChanged, so each change also raises PropertyChanged.
        /// </summary>
        public static DependencyProperty ItemsSourceProperty = CreateDependencyProperty(
            "ItemsSource", typeof(IEnumerable), null);
        public static DependencyProperty ItemTemplateProperty = CreateDependencyProperty(
            "ItemTemplate", typeof(DataTemplate), null);
        public static DependencyProperty OrientationProperty = CreateDependencyProperty(
            "Orientation", typeof(Orientation), Orientation.Vertical);
        /// <summary>
        /// Offset is the animated value, and each change the storyboard makes reaches
        /// OnOffsetChanged and moves the ScrollViewer.
        /// </summary>
        public static DependencyProperty OffsetProperty = CreateDependencyProperty(
            "Offset", typeof(double), 0.0);
        public static DependencyProperty SlideDurationProperty = CreateDependencyProperty(
            "SlideDuration", typeof(TimeSpan), TimeSpan.FromSeconds(8));
        public static DependencyProperty StillDurationProperty = CreateDependencyProperty(
            "StillDuration", typeof(TimeSpan), TimeSpan.FromSeconds(2));
        public static DependencyProperty SwitchDurationProperty = CreateDependencyProperty(
            "SwitchDuration", typeof(TimeSpan), TimeSpan.FromMilliseconds(350));

        /// <summary>
        /// The lambda captures propertyName, which is how one shared callback knows which property
        /// changed.
        /// </summary>
        private static DependencyProperty CreateDependencyProperty(
            string propertyName, Type propertyType, object defaultValue = null)
        {
            return DependencyProperty.Register(propertyName, propertyType, typeof(ItemsPlayer),
                new PropertyMetadata(defaultValue, (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                {
                    ItemsPlayer player = sender as ItemsPlayer;
                    player.NotifyPropertyChanged(propertyName);
                }));
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Only ItemsSource, Offset and Orientation have side effects. ItemTemplate and the
            // durations are read when next used, so a new template takes effect only on the next
            // ItemsSource change.
            switch (propertyName)
            {
                case "ItemsSource":
                    OnItemsSourceChanged();
                    break;
                case "Offset":
                    OnOffsetChanged();
                    break;
                case "Orientation":
                    OnOrientationChanged();
                    break;
                default:
                    break;
            }

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Properties
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            private set { SetValue(OffsetProperty, value); }
        }

        public TimeSpan SlideDuration
        {
            get { return (TimeSpan)GetValue(SlideDurationProperty); }
            set { SetValue(SlideDurationProperty, value); }
        }

        public TimeSpan StillDuration
        {
            get { return (TimeSpan)GetValue(StillDurationProperty); }
            set { SetValue(StillDurationProperty, value); }
        }

        public TimeSpan SwitchDuration
        {
            get { return (TimeSpan)GetValue(SwitchDurationProperty); }
            set { SetValue(SwitchDurationProperty, value); }
        }

        /// <summary>
        /// Counts the template roots built for the current ItemsSource, whether or not they were
        /// added to the panel.
        /// </summary>
        public int ItemCount
        {
            get { return _itemOrder.Count; }
        }

        /// <summary>
        /// Maps the element now at the top of the panel back to its position in ItemsSource,
        /// because StartItemSwitch rotates the children. Example: with three items after two
        /// switches, the top element is the third one built, so this returns 2.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (ItemCount <= 0)
                    return 0;

                return _itemOrder[StackPanel.Children[0]];
            }
        }

        /// <summary>
        /// Uses the measured DesiredSize of the first panel child along the scrolling axis, and is
        /// zero when the panel is empty or its first child is not a FrameworkElement.
        /// </summary>
        private double TopElementActualSize
        {
            get
            {
                if (StackPanel.Children.Count <= 0)
                    return 0;

                FrameworkElement element = StackPanel.Children[0] as FrameworkElement;
                if (element == null)
                    return 0;

                if (Orientation != Orientation.Vertical)
                    return element.DesiredSize.Width;
                else
                    return element.DesiredSize.Height;
            }
        }

        private double ViewportSize
        {
            get
            {
                // Uses the laid-out size, so a control sized by layout alone slides as one given a
                // fixed Width/Height does.
                if (Orientation != Orientation.Vertical)
                    return this.RenderSize.Width;
                else
                    return this.RenderSize.Height;
            }
        }

        /// <summary>
        /// Extent of the scrolled content along the axis, used only to tell whether layout has
        /// measured any content yet.
        /// </summary>
        private double ContentSize
        {
            get
            {
                if (Orientation != Orientation.Vertical)
                    return ScrollViewer.ExtentWidth;
                else
                    return ScrollViewer.ExtentHeight;
            }
        }
        #endregion

        #region Constructor
        public ItemsPlayer()
        {
            InitializeComponent();

            // Playback starts from layout rather than from OnItemsSourceChanged, since the sizes
            // the slide uses exist only once the new elements are measured.
            ScrollViewer.LayoutUpdated += new System.EventHandler(OnScrollViewerLayoutUpdated);

        }
        #endregion

        #region Event Handler

        private void OnScrollViewerLayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on many layout passes, and clearing the flag first makes this
            // start playback once per rebuild.
            if (_autoPlayOnLayoutUpdate && ContentSize > 0)
            {
                _autoPlayOnLayoutUpdate = false;
                this.Play();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Keys are the template roots and values are their index in ItemsSource. _storyboard is
        /// the one storyboard currently driving Offset, replaced on each step.
        /// </summary>
        private Dictionary<object, int> _itemOrder = new Dictionary<object, int>();
        private Storyboard _storyboard = new Storyboard();

        private void OnItemsSourceChanged()
        {
            // Elements are rebuilt from scratch on every ItemsSource change, and any earlier
            // rotation order is discarded. The running cycle stops with them; new items start it
            // again after the next layout pass.
            Stop();
            _itemOrder.Clear();
            StackPanel.Children.Clear();

            // Without a source or a template nothing is built, ItemCount stays zero and autoplay
            // is not armed.
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (object itemSource in ItemsSource)
            {
                // Each item gets its own element from the template, bound to its source object
                // through DataContext.
                DependencyObject item = ItemTemplate.LoadContent();

                FrameworkElement element = item as FrameworkElement;
                if (element != null)
                {
                    element.DataContext = itemSource;
                    StackPanel.Children.Add(element);
                }

                // Example: for three source items the roots map to 0, 1 and 2 in source order.
                _itemOrder[item] = StackPanel.Children.Count - 1;
            }

            _autoPlayOnLayoutUpdate = true;
        }

        private void OnOffsetChanged()
        {
            // Offsets beyond the scrollable range are not applied, so the view stays where it was.
            // Example: with ScrollableHeight 900, an Offset of 950 is skipped.
            if (Orientation == Orientation.Vertical)
            {
                if (ScrollViewer.ScrollableHeight >= Offset)
                    ScrollViewer.ScrollToVerticalOffset(Offset);
            }
            else
            {
                if (ScrollViewer.ScrollableWidth >= Offset)
                    ScrollViewer.ScrollToHorizontalOffset(Offset);
            }
        }

        private void OnOrientationChanged()
        {
            // Stops playback and resets Offset, and nothing restarts it here, so Play must run
            // again.
            Stop();

            // Scrolling is disabled across the axis and the bar is hidden along it, so only the
            // chosen axis scrolls.
            if (Orientation == Orientation.Vertical)
            {
                ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
            else
            {
                ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
        }

        /// <summary>
        /// Slides the top element until its far edge meets the viewport's far edge, then holds.
        /// Example: for a 500-high item in a 300-high viewport, Offset animates from 0 to 200 over
        /// SlideDuration and then stays put for StillDuration before StartItemSwitch runs. When the
        /// item fits the viewport, the target is zero or below.
        /// </summary>
        private void StartItemSlide(object sender, EventArgs e)
        {
            DoubleAnimation firstStep = new DoubleAnimation();
            firstStep.From = this.Offset;
            firstStep.To = TopElementActualSize - ViewportSize;
            firstStep.Duration = SlideDuration;
            firstStep.Completed += (object s, EventArgs a) =>
            {
                DoubleAnimation secondStep = new DoubleAnimation();
                // By zero leaves Offset unchanged, so this step only serves as a timed pause that
                // chains to the next step.
                secondStep.By = 0;
                secondStep.Duration = StillDuration;
                secondStep.Completed += this.StartItemSwitch;
                this.PlayAnimation(secondStep);
            };

            this.PlayAnimation(firstStep);
        }

        /// <summary>
        /// Scrolls on to the full size of the top element, which brings the next element's leading
        /// edge to the start of the view. Continuing the example, Offset goes from 200 to 500 over
        /// SwitchDuration.
        /// </summary>
        private void StartItemSwitch(object sender, EventArgs e)
        {
            DoubleAnimation firstStep = new DoubleAnimation();
            firstStep.From = this.Offset;
            firstStep.To = TopElementActualSize;
            firstStep.Duration = SwitchDuration;
            firstStep.Completed += (object s, EventArgs a) =>
            {
                // Moving the scrolled-past element to the end and resetting Offset to zero keeps
                // the same item at the top of the view, so the jump cannot be seen and the list
                // loops.
                UIElement topElement = StackPanel.Children[0];
                StackPanel.Children.Remove(topElement);
                StackPanel.Children.Add(topElement);

                Offset = 0;

                DoubleAnimation secondStep = new DoubleAnimation();
                secondStep.By = 0;
                secondStep.Duration = StillDuration;
                // Each pause completes into the other step, so the slide and switch chain runs
                // until Stop or a new step replaces it.
                secondStep.Completed += this.StartItemSlide;
                this.PlayAnimation(secondStep);
            };

            this.PlayAnimation(firstStep);
        }

        /// <summary>
        /// Only one storyboard is kept: the previous one is stopped, then a new one targeting
        /// Offset is built and begun. Callers read this.Offset for From before calling here, so the
        /// new step starts from the value the old one held.
        /// </summary>
        private void PlayAnimation(Timeline timeline)
        {
            if (_storyboard != null)
                _storyboard.Stop();

            Storyboard.SetTarget(timeline, this);
            Storyboard.SetTargetProperty(timeline, new PropertyPath("Offset"));

            _storyboard = new Storyboard();
            _storyboard.Children.Add(timeline);

            _storyboard.Begin();
        }

        private bool _autoPlayOnLayoutUpdate = true;
        #endregion

        #region Public Methods
        public void Play()
        {
            // Play restarts from the start of the top element, and goes no further with no items
            // or when the control is disabled.
            this.Offset = 0;

            if (this.ItemCount > 0 && this.IsEnabled)
                StartItemSlide(null, null);
        }

        public void Stop()
        {
            // _storyboard starts as an empty storyboard, so there is an object to query even
            // before any Play.
            if (_storyboard.GetCurrentState() != ClockState.Stopped)
                _storyboard.Stop();
            this.Offset = 0;
        }

        public void Pause()
        {
            // Pause and Resume act only on the step currently running. A paused hold step does not
            // chain onward until it is resumed.
            if (_storyboard != null)
                _storyboard.Pause();
        }

        public void Resume()
        {
            if (_storyboard != null)
                _storyboard.Resume();
        }
        #endregion
    }
}
