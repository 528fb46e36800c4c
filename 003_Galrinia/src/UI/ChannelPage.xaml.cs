/*
 * Shows one channel as a pivot of sort orders, where each pivot item is a media list fed by its
 * own cached content source. The channel comes from the shared AppGlobalData parameters. The
 * channel type picks either four sort tabs with pages of 10, or three tabs with pages of 20 for
 * micro video. Lists are bound lazily: a selection made before its list view loads is remembered
 * and loaded once the view appears, and only the selected tab's source is marked active. Leaving
 * forward deactivates the sources, while leaving by Back disposes them. During an outgoing
 * transition the page swaps its live grid for a snapshot image, and it swaps back when it returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Galrinia.Controls;
using Galrinia.Contents;
using static Galrinia.Report.StatData;
using System.Windows.Media.Imaging;

namespace Galrinia.UI
{
	public partial class ChannelPage : PhoneApplicationPage, IForegroundPage
	{
        /// <summary>
        /// Filled as each pivot item's MediaListView loads; a model missing here means its list
        /// view has not loaded yet.
        /// </summary>
        private Dictionary<ChannelSubcatagoryModel, MediaListView> _modelToListView = new Dictionary<ChannelSubcatagoryModel, MediaListView>();
        /// <summary>
        /// Model that was selected before its list view existed; OnMediaListViewLoaded loads it and
        /// then clears this field.
        /// </summary>
        private ChannelSubcatagoryModel _updateOnLoad;
        private ObservableCollection<ChannelSubcatagoryModel> _models;

        public static Uri Uri { get { return new Uri("/UI/ChannelPage.xaml", UriKind.Relative); } }
        /// <summary>
        /// False only between an outgoing transition and the next incoming one; it tells
        /// OnNavigatedTo whether to swap out the snapshot image itself.
        /// </summary>
        private bool _IsFromOtherPage = true;
        /// <summary>
        /// Keeps the first selection change, raised for the initial pivot item, out of the
        /// sort-order statistics.
        /// </summary>
        private bool _isFirstPivotChanged = true;

        public bool IsForegroundPage { get; set; }

        public ChannelPageParameters PageParameters { get { return AppGlobalData.Instance.ChannelPageParameters; } }

        public string Channel { get { return AppGlobalData.Instance.ChannelPageParameters.Channel; } }

		public ChannelPage()
		{
			this.InitializeComponent();
			// Channel is read from AppGlobalData, so the channel parameters must be set before the
			// page is created; models are built before the transition handlers are attached.
			this.InitializeChannelSubcatagories();

			NavigationInTransition navInTransition = TransitionService.GetNavigationInTransition(this);
			if (navInTransition != null)
			{
				navInTransition.BeginTransition += new RoutedEventHandler(this.OnNavigationInTransitionBeginTransition);
				navInTransition.EndTransition += new RoutedEventHandler(this.OnNavigationInTransitionEndTransition);
			}

			NavigationOutTransition navOutTransition = TransitionService.GetNavigationOutTransition(this);
			if (navOutTransition != null)
			{
				navOutTransition.BeginTransition += new RoutedEventHandler(this.OnNavigationOutTransitionBeginTransition);
			}
		}

        private void InitializeChannelSubcatagories()
        {
            _models = new ObservableCollection<ChannelSubcatagoryModel>();
            // A channel that matches neither type leaves the pivot empty.
            if (RequestFactory.MicroVideoType.Test(Channel))
            {
                LoadMicroVideoCategories();
            }
            else if (RequestFactory.ChannelType.Test(Channel))
            {
                LoadChannelVideoCategories();
            }
            this.mainPivot.ItemsSource = _models;
        }

        private void LoadChannelVideoCategories()
        {
            // Each entry becomes one pivot item: the key is the server sort order and the value is
            // the tab header.
            var dict = new Dictionary<string, string>();
            dict["pl"] = "最热";
            dict["mo"] = "更新";
            dict["ka"] = "评分";
            dict["re"] = "上映";

            string mediaType = Channel;
            foreach (var kvp in dict)
            {
                // Requests pages of 10 items starting at page 1, and the same PageSize is copied
                // to the model.
                var args = new ChannelVideoListRequestArgs(10, 1);
                args.MediaType = mediaType;
                args.OrderBy = kvp.Key;

                var model = new ChannelSubcatagoryModel();
                model.Header = kvp.Value;
                model.SortOrder = kvp.Key;
                model.PageSize = args.PageSize;
                model.ContentSource = new ChannelContentSourceWithCache(args, true);
                _models.Add(model);
            }
        }

        private void LoadMicroVideoCategories()
        {
            var dict = new Dictionary<string, string>();
            dict["pl"] = "最热";
            dict["mo"] = "更新";
            dict["ka"] = "评分";

            string mediaType = Channel;
            foreach (var kvp in dict)
            {
                // Micro video lists use pages of 20 and have no release-date tab.
                var args = new MicroVideoListRequestArgs(20, 1);
                args.MediaType = mediaType;
                args.OrderBy = kvp.Key;

                var model = new ChannelSubcatagoryModel();
                model.Header = kvp.Value;
                model.SortOrder = kvp.Key;
                model.PageSize = args.PageSize;
                model.ContentSource = new ChannelContentSourceWithCache(args, true);
                _models.Add(model);
            }
        }

        private void SetPageTitle()
        {
            this.PageTitle.Text = "风行" + ChannelNameConverter.Convert(Channel);
        }

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
            IsForegroundPage = true;
            SetPageTitle();
            SetSelectedListSourceActivating();

            // If the flag is still false after leaving through an outgoing transition, the
            // snapshot is replaced by the live content here instead of waiting for an incoming
            // transition to end.
            if (!_IsFromOtherPage)
            {
                ResetContentVisibility();
            }

            AppGlobalData.Instance.MediaCategoryTrace.Channel = Channel;
			base.OnNavigatedTo(e);
		}

        private void SetSelectedListSourceActivating()
        {
            // Before the pivot has a selection, no source is changed.
            if (SelectedModel == null)
            {
                return;
            }
            foreach (var model in this._models)
            {
                if (model.ContentSource is ChannelContentSourceWithCache)
                {
                    // Sources are compared by reference, so only the selected tab's source is
                    // active and all the others are switched off.
                    var isOn = Object.ReferenceEquals(model.ContentSource, SelectedModel.ContentSource);
                    (model.ContentSource as ChannelContentSourceWithCache).IsActivating = isOn;
                }
            }
        }

        private void OnNavigationInTransitionBeginTransition(object sender, RoutedEventArgs e)
        {
            _IsFromOtherPage = true;
        }

		private void OnNavigationInTransitionEndTransition(object sender, RoutedEventArgs e)
		{
            ResetContentVisibility();
		}

        private void ResetContentVisibility()
        {
            if (this.ContentGrid.Visibility == Visibility.Collapsed)
            {
                this.ContentGrid.Visibility = Visibility.Visible;
            }
            if (this.ContentImage.Visibility == Visibility.Visible)
            {
                this.ContentImage.Visibility = Visibility.Collapsed;
            }
            _IsFromOtherPage = true;
        }

		private void OnNavigationOutTransitionBeginTransition(object sender, RoutedEventArgs e)
		{
            // Renders the current page into a bitmap, so the outgoing animation shows a still
            // image while the live grid is collapsed.
            this.ContentImage.Source = new WriteableBitmap(this, null);
            this.ContentGrid.Visibility = Visibility.Collapsed;
            this.ContentImage.Visibility = Visibility.Visible;
            _IsFromOtherPage = false;
		}

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
            IsForegroundPage = false;
            ClearSourceState(e);
			base.OnNavigatedFrom(e);
		}

        private void ClearSourceState(NavigationEventArgs e)
        {
            // Back navigation takes this page off the stack, so its sources are disposed; forward
            // navigation keeps them for the return and only deactivates them.
            bool dispose = e.NavigationMode == System.Windows.Navigation.NavigationMode.Back;
            foreach (var model in this._models)
            {
                if (model.ContentSource is ChannelContentSourceWithCache)
                {
                    ChannelContentSourceWithCache source = (model.ContentSource as ChannelContentSourceWithCache);

                    if (dispose)
                    {
                        source.Dispose();
                    }
                    else
                    {
                        source.IsActivating = false;
                    }
                }
            }
        }

		private void OnMediaListViewLoaded(object sender, RoutedEventArgs e)
		{
            var list = (MediaListView)sender;
            var model = (ChannelSubcatagoryModel)list.DataContext;
            this._modelToListView[model] = list;

            // Completes a load that OnChannelPivotSelectionChanged deferred because this list view
            // had not loaded yet.
            if (_updateOnLoad == model)
            {
                list.LoadHomePage();
                _updateOnLoad = null;
            }
		}

		private void OnChannelPivotSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (SelectedListView != null)
            {
                // A list that already has items is not reloaded when its tab is revisited.
                if (SelectedListView.ItemCount == 0)
                {
                    SelectedListView.LoadHomePage();
                }
            }
            else
            {
                _updateOnLoad = SelectedModel;
            }

            var sortOrder = SelectedModel.SortOrder;
            if (sortOrder != null && !_isFirstPivotChanged)
            {
                App.Instance.Stat.ReportSortOrder(sortOrder);
            }
            _isFirstPivotChanged = false;

            // Records the selected tab's request URL in the shared category trace.
            AppGlobalData.Instance.MediaCategoryTrace.RequestUrl = SelectedModel.ContentSource.Args.RequestUrl;

            SetSelectedListSourceActivating();
		}

		private ChannelSubcatagoryModel SelectedModel { get { return (ChannelSubcatagoryModel)this.mainPivot.SelectedItem; } }

        private MediaListView SelectedListView
        {
            get
            {
                MediaListView value = null;
                // SelectedModel is used as the key, so this needs a selected pivot item; a model
                // whose view has not loaded gives null.
                if (!_modelToListView.TryGetValue(SelectedModel, out value))
                {
                    return null;
                }
                return value;
            }
        }

		private void OnBeginContentRequest(object sender, ContentRequestArgs e)
		{
            UIHelper.SetProgressIndicator(this, "数据加载中, 请稍等...");
		}

		private void OnContentRequestCompleted(object sender, ContentRequestCompletedArgs e)
		{
            UIHelper.SetProgressIndicator(this, null);
            UIHelper.HandleContentRequestComplete(this, sender, e);
		}

		private void OnAppBarIndexClicked(object sender, EventArgs e)
		{
            AppStat.ReportButtonClick(12);

            // Asks the index page to refresh and to start without preset request arguments.
            var parameter = AppGlobalData.Instance.ChannelIndexPageParameters;
            parameter.Refresh = true;
            parameter.InitialArgs = null;
			NavigationService.Navigate(ChannelIndexPage.Uri);
		}

		private void OnAppBarHistoryClicked(object sender, EventArgs e)
		{
            AppStat.ReportButtonClick(13);

            // With no history records, a notice is shown instead of navigating.
            if (AppGlobalData.Instance.IndexHistoryData.Records.Count > 0)
            {
                NavigationService.Navigate(IndexHistoryPage.Uri);
            }
            else
            {
                MessageBox.Show("还没有任何历史记录!", "风行 - 提示", MessageBoxButton.OK);
            }
		}

		private void OnElementPressed(object sender, ManipulationStartedEventArgs e)
		{
			UIHelper.ElementPressedEffect(sender, e);
		}

		private void OnElementReleased(object sender, ManipulationCompletedEventArgs e)
		{
			UIHelper.ElementReleasedEffect(sender, e);
		}

		private void OnMediaItemTap(object sender, System.Windows.Input.GestureEventArgs e)
		{
			var model = (MediaListViewItemModel)((FrameworkElement)sender).DataContext;
            var item = (MediaItem)model.Source;
            // Channel items open their detail page by media id, while micro video items play
            // directly; the same type tests as in InitializeChannelSubcatagories decide which.
            if (RequestFactory.ChannelType.Test(Channel))
            {
                MediaDetailPage.Navigate(this, item.mid);
            }
            else if (RequestFactory.MicroVideoType.Test(Channel))
            {
                UIHelper.PlayMicroVideo(this, item);
            }
		}
	}
	/// <summary>
	/// Pivot item model; each setter passes its property name to SetValue, so bound headers and
	/// lists receive change notifications.
	/// </summary>
	public class ChannelSubcatagoryModel : UIHelper.ImplementNotifyPropertyChanged
	{
        private string _header;
		public string Header
		{
			get { return _header; }
			set { SetValue("Header", ref _header, value); }
		}
        private ChannelContentSource _contentSource;
		public ChannelContentSource ContentSource
		{
			get { return _contentSource; }
			set { SetValue("ContentSource", ref _contentSource, value); }
		}
        private int _pageSize;
		public int PageSize
		{
			get { return _pageSize; }
			set { SetValue("PageSize", ref _pageSize, value); }
		}
        private string _sortOrder;
		public string SortOrder
		{
			get { return _sortOrder; }
			set { SetValue("SortOrder", ref _sortOrder, value); }
		}
	}
}
