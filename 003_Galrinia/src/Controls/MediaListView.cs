/*
 * Shows items that an IMediaListViewContentSource delivers page by page. It keeps them in
 * _collection and, in grid style, also pairs them into two-slot rows in _lineCollection. Scrolling
 * to the bottom or top calls Navigate, which works out a page and an intersection count of items
 * already shown, then passes the request to BeginRequestContent. When the source raises
 * ContentRequestComplete, the results are appended or inserted at the front, the intersection is
 * skipped, and the list is trimmed to MaxItemCount. _isBusy blocks further requests until that
 * completion arrives, and _action tells the completion where the results belong.
 */
namespace Galrinia.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Galrinia.Utilities;
    using Galrinia.Contents;
    using Galrinia.Caches;
    
    public partial class MediaListView : UserControl
    {
        /// <summary>
        /// Each property is registered through CreateDependencyProperty, so any change lands in
        /// HandleDependencyPropertyChanged. A MaxItemCount of -1, the default, means no trimming,
        /// and PageSize defaults to 12.
        /// </summary>
        public static DependencyProperty ItemTemplateProperty = CreateDependencyProperty("ItemTemplate", typeof(DataTemplate), null);
        public static DependencyProperty ContentSourceProperty = CreateDependencyProperty("ContentSource", typeof(IMediaListViewContentSource), null);
        public static DependencyProperty PromptMessageProperty = CreateDependencyProperty("PromptMessage", typeof(string), null);
        public static DependencyProperty VisualStyleProperty = CreateDependencyProperty("VisualStyle", typeof(MediaListViewVisualStyle), MediaListViewVisualStyle.GridStyle);
        public static DependencyProperty PageSizeProperty = CreateDependencyProperty("PageSize", typeof(int), 12);
        public static DependencyProperty MaxItemCountProperty = CreateDependencyProperty("MaxItemCount", typeof(int), -1);
        public static DependencyProperty ContentLengthProperty = CreateDependencyProperty("ContentLength", typeof(int), -1);
        public static DependencyProperty AutoLoadProperty = CreateDependencyProperty("AutoLoad", typeof(bool), true);
        public static DependencyProperty GridListHeightProperty = CreateDependencyProperty("GridListHeight", typeof(int), 650);

        /// <summary>
        /// Offset at which the last scroll-triggered navigation happened. ScrollNavigation compares
        /// against it: a forward load needs the offset not to have moved back since then, and a
        /// backward load needs it not to have moved forward.
        /// </summary>
        private double _oldVerticalOffset = 0;
        private IMediaListViewContentSource _contentSource;
        /// <summary>
        /// 1-based source position of the first item in _collection. PushFront lowers it by one per
        /// inserted item and TrimFront raises it by one per removed item. GetNextItem and
        /// GetBackwardRequest derive the next pages from it.
        /// </summary>
        private int _position = 1;
        /// <summary>
        /// Set when a request is sent and cleared when its completion arrives; while it is set,
        /// Navigate ignores every action.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Number of leading items in the next result that are already shown and must be skipped
        /// (forward), or of trailing items of the page that are already shown (backward).
        /// </summary>
        private int _intersection;
        /// <summary>
        /// Action of the request in flight, which OnContentRequestCompleted reads to choose between
        /// replacing, appending and prepending.
        /// </summary>
        private NavigationAction _action = NavigationAction.Home;
        /// <summary>
        /// _collection holds converted items in source order. _lineCollection holds the same items
        /// two per row for grid style, and it is only kept up to date while that style is active.
        /// </summary>
        private ObservableCollection<object> _collection;
        private ObservableCollection<MediaListViewLineModel> _lineCollection;

        /// <summary>
        /// Registers the property with a change callback that casts the sender to MediaListView and
        /// passes the property name on. The callback runs only when the stored value actually
        /// changes, so setting an equal value does nothing.
        /// </summary>
        private static DependencyProperty CreateDependencyProperty(string propertyName, Type propertyType, object defaultValue=null)
        {
            return DependencyProperty.Register(
                propertyName,
                propertyType,
                typeof(MediaListView),
                new PropertyMetadata(defaultValue,
                    delegate(DependencyObject sender, DependencyPropertyChangedEventArgs e)
                    {
                        MediaListView control = (MediaListView)sender;

                        control.HandleDependencyPropertyChanged(propertyName);
                    }));
        }
        
        /// <summary>
        /// Taps are collected in a private event and exposed as MediaTap; OnItemTap decides which
        /// taps reach it.
        /// </summary>
        private event EventHandler<GestureEventArgs> ItemTap;
        public event EventHandler<GestureEventArgs> MediaTap
        {
            add { ItemTap += value; }
            remove { ItemTap -= value; }
        }

        private event BeginContentRequestHandler _beginContentRequest;
        public event BeginContentRequestHandler BeginContentRequest
        {
            add { _beginContentRequest += value; }
            remove { _beginContentRequest -= value; }
        }

        private event ContentRequestCompleteHandler _contentRequestComplete;
        public event ContentRequestCompleteHandler ContentRequestComplete
        {
            add { _contentRequestComplete += value; }
            remove { _contentRequestComplete -= value; }
        }
        
        
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        
        public IMediaListViewContentSource ContentSource
        {
            get { return (IMediaListViewContentSource)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }
        
        public MediaListViewVisualStyle VisualStyle
        {
            get { return (MediaListViewVisualStyle)GetValue(VisualStyleProperty); }
            set { SetValue(VisualStyleProperty, value); }
        }
        
        public string PromptMessage
        {
            get { return (string)GetValue(PromptMessageProperty); }
            // The setter also calls UpdatePromptMessage after the change callback has already run.
            // In grid style, the second call finds the prompt row already holding the text and
            // changes nothing. Values set through bindings take only the callback path.
            set
            {
                SetValue(PromptMessageProperty, value);
                UpdatePromptMessage();
            }
        }

        public int PageSize 
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public int MaxItemCount 
        {
            get { return (int)GetValue(MaxItemCountProperty); }
            set { SetValue(MaxItemCountProperty, value); }
        }

        /// <summary>
        /// Counts loaded items, not grid rows.
        /// </summary>
        public int ItemCount
        {
            get { return _collection.Count; }
        }

        /// <summary>
        /// Mirrors the source's Length, copied in UpdateContentSource and on each Length change
        /// notification; it is 0 when there is no source.
        /// </summary>
        public int ContentLength 
        {
            get { return (int)GetValue(ContentLengthProperty); }
            private set { SetValue(ContentLengthProperty, value); }
        }

        public bool AutoLoad 
        {
            get { return (bool)GetValue(AutoLoadProperty); }
            set { SetValue(AutoLoadProperty, value); }
        }

        public int GridListHeight
        {
            get { return (int)GetValue(GridListHeightProperty); }
            set { SetValue(GridListHeightProperty, value); }
        }

        /// <summary>
        /// Set by the Loaded handlers of the scroll bars; null until then.
        /// </summary>
        public ScrollBar VerticalScrollBar 
        {
            get;
            private set;
        }

        public ScrollBar HorizontalScrollBar
        {
            get;
            private set;
        }

        public ObservableCollection<object> Collection
        {
            get
            {
                return _collection;
            }
        }

        /// <summary>
        /// The collection handler is attached before InitializeComponent so that grid rows follow
        /// every change from the start. UpdateVisualStyle then binds the items control for the
        /// default grid style.
        /// </summary>
        public MediaListView()
        {
            _collection = new ObservableCollection<object>();
            _collection.CollectionChanged += new NotifyCollectionChangedEventHandler(OnSourceCollectionChanged);

            _lineCollection = new ObservableCollection<MediaListViewLineModel>();
            
            this.InitializeComponent();
            this.UpdateVisualStyle();
        }

        /// <summary>
        /// Keeps _lineCollection in step with _collection, for grid style only. It fills each row's
        /// Left slot, then its Right slot, then starts a new row.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<object> source = sender as ObservableCollection<object>;

            if (this.VisualStyle != MediaListViewVisualStyle.GridStyle)
            {
                //not for converntional styles
                return;
            }

            //only handles add and reset operation
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems.Count < 0)
                {
                    return;
                }
                // Only appends are accepted: the new items must end exactly at the collection's
                // end, or this throws. Any action other than Add or Reset also throws, below.
                if (e.NewStartingIndex + e.NewItems.Count != source.Count)
                {
                    throw new ArgumentException();
                }

                // An empty grid first gets a row to fill.
                if (_lineCollection.Count <= 0)
                {
                    _lineCollection.Add(new MediaListViewLineModel());
                }

                foreach (object obj in e.NewItems)
                {
                    MediaListViewItemModel item = obj as MediaListViewItemModel;
                    // Items always go into the last row. Example: adding three items to an empty
                    // grid fills row one's Left and Right, then starts row two with the third item
                    // in Left.
                    MediaListViewLineModel currentLine = _lineCollection[_lineCollection.Count - 1];

                    // A trailing prompt row is reused: its prompt is cleared and it takes the item
                    // into its free slot.
                    if (!string.IsNullOrEmpty(currentLine.Prompts))
                    {
                        currentLine.Prompts = null;
                    }
                    if (currentLine.Left == null)
                    {
                        currentLine.Left = item;
                    }
                    else if (currentLine.Right == null)
                    {
                        currentLine.Right = item;
                    }
                    else
                    {
                        currentLine = new MediaListViewLineModel();
                        _lineCollection.Add(currentLine);
                        currentLine.Left = item;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Clear raises Reset with nothing left, which empties the rows. A Reset that
                // leaves items in place keeps the rows as they are.
                if (source.Count <= 0)
                {
                    _lineCollection.Clear();
                    return;
                }
            }
            else
            {
                throw new ArgumentException();
            }
        }
        
        /// <summary>
        /// Returns false only when there is no content source. True means a home navigation was
        /// started, though Navigate still skips it while a request is busy.
        /// </summary>
        public bool LoadHomePage()
        {
            if (this.ContentSource == null)
            {
                return false;
            }
            Navigate(NavigationAction.Home);
            return true;
        }
        
        private void HandleDependencyPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "ItemTemplate":
                    this.UpdateItemTemplate();
                    break;
                case "ContentSource":
                    this.UpdateContentSource();
                    break;
                case "VisualStyle":
                    this.UpdateVisualStyle();
                    break;
                case "PromptMessage":
                    this.UpdatePromptMessage();
                    break;
                case "PageSize":
                    // PageSize is a divisor in the forward and backward page arithmetic, so zero
                    // is rejected.
                    if (this.PageSize == 0)
                    {
                        throw new AppDiagnostic.Exception("Invalid MediaListView.PageSize");
                    }
                    break;
                case "MaxItemCount":
                    // Any change of MaxItemCount away from its current value throws here.
                    throw new AppDiagnostic.Exception("MediaListView.MaxItemCount is not supported yet!");
                case "GridListHeight":
                    // GridListHeight is copied straight onto the GridList element's Height.
                    this.GridList.Height = this.GridListHeight;
                    break;
            }
        }
        
        private void UpdateItemTemplate()
        {
            // Only customized style uses ItemTemplate, so only then are the items rebuilt with the
            // new template.
            if (this.VisualStyle == MediaListViewVisualStyle.CustomizedStyle)
            {
                this.UpdateVisualStyle();
            }
        }

        private void UpdateContentSource()
        {
            // Handlers are removed from the previous source first, so its late completions and
            // Length changes no longer reach this control.
            if (_contentSource != null)
            {
                _contentSource.ContentRequestComplete -= OnContentRequestCompleted;
                _contentSource.PropertyChanged -= OnContentSourcePropertyChanged;
            }

            _contentSource = this.ContentSource;
            // Clearing raises Reset, which in grid style also empties the rows.
            _collection.Clear();

            if (_contentSource != null)
            {
                _contentSource.ContentRequestComplete += OnContentRequestCompleted;
                _contentSource.PropertyChanged += OnContentSourcePropertyChanged;
                this.ContentLength=_contentSource.Length;
            }
            else
            {
                this.ContentLength = 0;
            }

            // With AutoLoad set, the first page is requested at once; LoadHomePage returns false
            // when the new source is null.
            if (this.AutoLoad)
            {
                this.LoadHomePage();
            }
        }

        private void OnContentSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Length changes are tracked; other property names are ignored.
            switch (e.PropertyName)
            {
                case "Length":
                    this.ContentLength = _contentSource.Length;
                    break;
            }
        }

        private void UpdateVisualStyle()
        {
            // Both items controls are unbound first, so only the one for the chosen style ends up
            // bound and its item containers are generated anew.
            this.GridItemsControl.ItemsSource = null;
            this.ItemsControl.ItemsSource = null;
            
            if (this.VisualStyle == MediaListViewVisualStyle.GridStyle)
            {
                this.ScrollViewer.Visibility = Visibility.Collapsed;
                this.GridList.Visibility = Visibility.Visible;

                // Rows are paired again from the loaded items, which another style left unpaired.
                _lineCollection.Clear();
                if (_collection.Count > 0)
                {
                    // All loaded items are replayed as a single Add starting at index 0. This
                    // passes the append check because 0 plus Count equals Count.
                    this.OnSourceCollectionChanged(_collection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _collection.ToList(), 0));
                }
                this.GridItemsControl.ItemsSource = _lineCollection;
            }
            else
            {
                this.ScrollViewer.Visibility = Visibility.Visible;
                this.GridList.Visibility = Visibility.Collapsed;

                this.ItemsControl.ItemsSource = _collection;
            }
        }

        /// <summary>
        /// Picks the template used by OnItemLoaded. The two built-in styles read it from the
        /// control's resources by key, and customized style uses ItemTemplate. Any other style
        /// value yields null, so no content is added.
        /// </summary>
        private DataTemplate GetStyleTemplate()
        { 
            DataTemplate template = null;
            switch (this.VisualStyle)
            {
                case MediaListViewVisualStyle.GridStyle:
                    template = (DataTemplate)Resources["GridStyleItemTemplate"];
                    break;
                case MediaListViewVisualStyle.ListStyle:
                    template = (DataTemplate)Resources["ListStyleItemTemplate"];
                    break;
                case MediaListViewVisualStyle.CustomizedStyle:
                    template = this.ItemTemplate;
                    break;
            }

            return template;
        }
        
        private void UpdatePromptMessage()
        {
            if (this.VisualStyle == MediaListViewVisualStyle.GridStyle)//the special process for GridStyle layout
            {
                this.UpdateGridStylePromptMessage();
            }
            else//the normal prompt update process
            {
                this.Prompts.Text = this.PromptMessage;
                this.PromptBox.Visibility = string.IsNullOrEmpty(this.PromptMessage) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// In grid style, the prompt lives in a row of its own at the end of _lineCollection. If
        /// there is no trailing prompt row, a non-empty message appends one. Otherwise that row's
        /// text is replaced, and the row is removed when the new message is empty. Example: setting
        /// a message on a grid with two item rows adds a third, prompt-only row, and clearing the
        /// message removes that row again.
        /// </summary>
        private void UpdateGridStylePromptMessage()
        {
            int lastIndex = _lineCollection.Count;
            if (lastIndex <= 0 || string.IsNullOrEmpty(_lineCollection[lastIndex - 1].Prompts))
            {
                if (!string.IsNullOrEmpty(this.PromptMessage))
                {
                    MediaListViewLineModel model = new MediaListViewLineModel()
                    {
                        Prompts = this.PromptMessage
                    };

                    _lineCollection.Add(model);
                }
            }
            else
            {
                _lineCollection[lastIndex - 1].Prompts = this.PromptMessage;
                if (string.IsNullOrEmpty(_lineCollection[lastIndex - 1].Prompts))
                {
                    _lineCollection.RemoveAt(lastIndex - 1);
                }
            }
        }
        
        /// <summary>
        /// Any loaded item hides the list-level prompt. The style template's content is then
        /// created, given the grid's DataContext so its bindings see the item, and added to the
        /// grid. A grid that already has more than one child is left as it is.
        /// </summary>
        private void OnItemLoaded(object sender, RoutedEventArgs e)
        {
            this.Prompts.Text = string.Empty;
            this.PromptBox.Visibility = Visibility.Collapsed;

            Grid grid = (Grid)sender;
            if (grid.Children.Count > 1)
            {
                return;
            }

            DataTemplate template = GetStyleTemplate();
            if (template != null)
            {
                var content = template.LoadContent();
                var frameworkElement = content as FrameworkElement;
                if (frameworkElement != null)
                {
                    frameworkElement.DataContext = grid.DataContext;
                }
                grid.Children.Add(content as UIElement);
            }
        }
        
        private void OnItemTap(object sender, GestureEventArgs e)
        {
            if (ItemTap != null)
            {
                // In grid style, a tap is passed on only when the tapped element's DataContext is
                // a MediaListViewItemModel; other styles pass on every tap.
                if (this.VisualStyle == MediaListViewVisualStyle.GridStyle)
                {
                    var fe = sender as FrameworkElement;
                    if (fe != null && fe.DataContext != null && fe.DataContext is MediaListViewItemModel)
                    {
                        ItemTap(sender, e);
                    }
                }
                else
                {
                    ItemTap(sender, e);
                }
            }
        }
        
        private void OnItemPressed(object sender, ManipulationStartedEventArgs e)
        {
            UIHelper.ElementPressedEffect(sender, e);
        }

        private void OnItemReleased(object sender, ManipulationCompletedEventArgs e)
        {
            UIHelper.ElementReleasedEffect(sender, e);
        }

        private void OnHorizontalScrollBarLoaded(object sender, RoutedEventArgs e)
        {
            this.HorizontalScrollBar = (ScrollBar)sender;
        }

        private void OnVerticalScrollBarLoaded(object sender, RoutedEventArgs e)
        {
            this.VerticalScrollBar = (ScrollBar)sender;
        }

        private void OnVerticalScrollPositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.ScrollNavigation();
        }

        private void OnHorizontalScrollPositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        /// <summary>
        /// Mouse moves run the same position check, but only when the vertical scroll bar exists
        /// and isn't visible.
        /// </summary>
        private void OnScrollViewerMouseMove(object sender, MouseEventArgs e)
        {
            if (this.VerticalScrollBar != null && this.VerticalScrollBar.Visibility != Visibility.Visible)
            {
                this.ScrollNavigation();
            }
        }
        
        /// <summary>
        /// Forward needs the offset to be above zero, at least 70% of Maximum, and within 2 of
        /// Maximum. Example: with Maximum 1000, offset 999 loads forward, but offset 990 doesn't,
        /// because 992 is below 1000. Backward needs the offset to be within 0.1 of Minimum. In
        /// both cases the offset is recorded even when Navigate returns without sending a request.
        /// </summary>
        private void ScrollNavigation()
        {
            double verticalOffset = this.VerticalScrollBar.Value;
            if (verticalOffset>0 && verticalOffset >= this.VerticalScrollBar.Maximum * 0.7 && verticalOffset + 2 >= this.VerticalScrollBar.Maximum)
            {
                if (_oldVerticalOffset <= verticalOffset)
                {
                    _oldVerticalOffset = verticalOffset;
                    Navigate(NavigationAction.Forward);
                }
            }
            else if (verticalOffset - 0.1 <= this.VerticalScrollBar.Minimum && _oldVerticalOffset >= verticalOffset)
            {
                _oldVerticalOffset = verticalOffset;
                Navigate(NavigationAction.Backward);
                // After a backward step, if fewer than PageSize items are loaded, a fixed prompt
                // is shown in the list-level prompt box.
                if (this.ItemCount < this.PageSize)
                {
                    this.Prompts.Text = "已经到最后一条记录了";
                    this.PromptBox.Visibility = Visibility.Visible;
                }
            }
        }
        
        private void Navigate(NavigationAction action)
        {
            // With no source, or with a request already in flight, the action is dropped.
            if (_contentSource == null || _isBusy)
            {
                return;
            }

            int page = 1;
            int intersection = 0;
            
            // The action is stored before the request so the completion knows where to place the
            // results. Forward or Backward return here without a request when no page can be
            // computed.
            _action = action;
            switch (action)
            {
                case NavigationAction.Home:
                    page = 1;
                    intersection = 0;
                    break;
                case NavigationAction.Forward:
                    if (!GetForwardRequest(ref page, ref intersection))
                    {
                        return;
                    }
                    break;
                case NavigationAction.Backward:
                    if (!GetBackwardRequest(ref page, ref intersection))
                    {
                        return;
                    }
                    break;
                case NavigationAction.Refresh:
                    // Refresh isn't requested through this path; it throws.
                    throw new AppDiagnostic.Exception("not implemented yet");
            }
            BeginRequestContent(page, PageSize, intersection);
        }

        private void CancelNavigate()
        {
            // Asks the source to cancel; _isBusy stays set until the source reports completion.
            if (ContentSource != null)
            {
                ContentSource.CancelRequest();
            }
        }
        
        private void OnContentRequestCompleted(object sender, ContentRequestCompletedArgs e)
        {
            // Busy is cleared first, so an empty or missing result still allows the next request.
            // Such a result leaves the collection as it was, even for Home.
            _isBusy = false;
            if (e.Result== null || e.Result.Count == 0)
            {
                this.ForwardContentRequestComplete(sender, e);
                return;
            }

            switch (_action)
            {
                case NavigationAction.Home:
                case NavigationAction.Refresh:
                    // Home and Refresh replace the list; Backward prepends and Forward appends.
                    _collection.Clear();
                    this.PushBack(e.Result);
                    break;
                case NavigationAction.Backward:
                    this.PushFront(e.Result);
                    break;
                case NavigationAction.Forward:
                    this.PushBack(e.Result);
                    break;
            }

            this.ForwardContentRequestComplete(sender, e);
        }

        private void ForwardContentRequestComplete(object sender, ContentRequestCompletedArgs args)
        {
            // Subscribers are called through the dispatcher, after this handler returns, with this
            // control as the sender.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (this._contentRequestComplete != null)
                {
                    this._contentRequestComplete(this, args);
                }
            });
        }

        /// <summary>
        /// Builds the request arguments, lets the source veto them, then lets BeginContentRequest
        /// subscribers cancel before anything is sent. Position is the 1-based first item of the
        /// page: page 3 with page size 12 gives (3 - 1) * 12 + 1 = 25.
        /// </summary>
        public void BeginRequestContent(int requestPage, int pageSize, int intersection)
        {
            PrepareContentRequestResult prepareResult=new PrepareContentRequestResult();
            prepareResult.CanBeAccomplished = true;
            prepareResult.ErrorLevel = ErrorLevel.Succeeded;
            prepareResult.ErrorCategory = ErrorCategory.Unspecified;
            ContentRequestArgs args = new ContentRequestArgs();
            
            args.Page = requestPage;
            args.PageSize = pageSize;
            args.Position = (requestPage - 1) * pageSize + 1;
            args.Intersection = intersection;
            args.Cancel = false;
            
            prepareResult.CanBeAccomplished = true;
            _contentSource.PrepareRequest(args, prepareResult);
            // When the source reports that the request can't be done, its message is shown as
            // PromptMessage on the dispatcher and nothing is sent.
            if (!prepareResult.CanBeAccomplished)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    this.PromptMessage = prepareResult.Message;
                });
                return;
            }

            bool cancel = false;
            if (this._beginContentRequest != null)
            {
                this._beginContentRequest(this, args);
                cancel = args.Cancel;
            }
            
            if (!cancel)
            {
                // The intersection and busy flag are recorded only when the request really goes
                // out, so a vetoed or cancelled request leaves the previous state untouched.
                _intersection = intersection;
                _isBusy = true;
                _contentSource.RequestContent(args);
            }
        }

        private void PushBack(ICollection result)
        {
            // Skips the first _intersection items, which are already shown. Example: with
            // _intersection 3 and a result of 12 items, the counter falls to 2, 1 and 0 on the
            // first three, which are skipped. It reaches -1 on the fourth, so nine converted items
            // are appended.
            foreach (object item in result)
            {
                if (--_intersection < 0)
                {
                    _collection.Add(_contentSource.Convert(item));
                }
            }
            // The counter is reset for the next request, and the oldest items are trimmed to
            // MaxItemCount.
            _intersection = 0;
            TrimFront();
        }

        private void PushFront(ICollection result)
        {
            int i = 0;
            foreach (object item in result)
            {
                // Takes the page's items before the _intersection trailing ones already shown and
                // inserts them in order at the front, shifting _position back one per item.
                if (i >= result.Count - _intersection)
                {
                    break;
                }
                --_position;
                _collection.Insert(i, _contentSource.Convert(item));
                ++i;
            }

            _intersection = 0;
            // Example: 12 results with _intersection 7 insert 5 items and lower _position by 5.
            // The newest items are then trimmed to MaxItemCount.
            TrimBack();
        }

        private void TrimBack()
        {
            // A negative MaxItemCount means no limit; otherwise items are dropped from the end
            // until the count fits.
            if (MaxItemCount < 0)
            {
                return;
            }
            while (_collection.Count > MaxItemCount)
            {
                _collection.RemoveAt(_collection.Count-1);
            }
        }

        private void TrimFront()
        {
            if (MaxItemCount < 0)
            {
                return;
            }
            while (_collection.Count > MaxItemCount)
            {
                // Removing an item from the front moves the first shown item one source position
                // on, so _position follows it.
                ++ _position;
                _collection.RemoveAt(0);
            }
        }

        private bool GetForwardRequest(ref int page, ref int intersection)
        {
            // Turns the next 1-based item into the page that holds it and the number of that
            // page's items before it. Example: next item 30 with page size 12 gives page (30 + 11)
            // / 12 = 3, covering items 25 to 36. The intersection is 29 % 12 = 5, for items 25 to
            // 29, which are already shown. Always returns true.
            int pageSize = PageSize;
            int nextItem = GetNextItem();
            page = (nextItem + pageSize - 1) / pageSize;
            intersection = (nextItem - 1) % pageSize;
            return true;
        }

        private int GetNextItem()
        {
            // For a ChannelContentSource in grid style, the next item follows the source's own
            // last requested page. Example: Page 2 with page size 12 gives 25, so the forward
            // request is page 3 with intersection 0. Otherwise the next item is the one after the
            // last item loaded.
            if (this.VisualStyle == MediaListViewVisualStyle.GridStyle && this.ContentSource is ChannelContentSource)
            {
                return ((this.ContentSource as ChannelContentSource).Args.Page * this.PageSize) + 1;
            }
            return _position + _collection.Count;
        }

        private bool GetBackwardRequest(ref int page, ref int intersection)
        {
            // Nothing is requested once the first item is at or before the source's HomePosition.
            if (_position <= _contentSource.HomePosition)
            {
                return false;
            }
            int pageSize = PageSize;
            // Asks for the page holding the item just before the first shown one. The intersection
            // counts that page's items which come after it and are already shown. Example:
            // _position 30 and page size 12 give end item 29 and page 3, covering items 25 to 36.
            // The intersection is (12 - 5) % 12 = 7, for items 30 to 36, so PushFront inserts
            // items 25 to 29. An end item of 24 gives intersection 0.
            int endItem = _position-1;
            page = (endItem + pageSize - 1) / pageSize;
            intersection = (pageSize - endItem % pageSize)%pageSize;

            return true;
        }
        
        /// <summary>
        /// Returns true when there is no source or position is below 1, and false when the source's
        /// Length is negative. Otherwise it returns whether position lies past Length.
        /// </summary>
        private bool TestEndOfContent(int position)
        {
            if (_contentSource == null || position < 1)
            {
                return true;
            }
            if (_contentSource.Length < 0)
            {
                return false;
            }
            return position > _contentSource.Length;
        }

        private enum NavigationAction 
        { 
            Home, 
            Forward, 
            Backward, 
            Refresh
        }
    }
}
