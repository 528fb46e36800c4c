/*
 * Filter page that lets the user narrow a channel's media list by groups of tags. On navigation it
 * fetches the channel's tag data once, or again when PageParameters.Refresh is set. It then builds
 * one TagDirectory per key in the server's sort order, and every TagDirectory receives the same
 * _argBindings dictionary, seeded from the initial list request. Tapping a group switches from the
 * group list (indexList) to that group's tags (tagList), and tapping a tag records the selection
 * and switches back. The check button clones the initial request, overlays the bound values and
 * page 1, stores it with a description in the shared AppGlobalData result, then goes back or on to
 * the result page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using static Galrinia.Report.StatData;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Microsoft.Phone.Controls;

namespace Galrinia.UI
{
    /// <summary>
    /// 频道内容筛选页，提供用户筛选频道内容的接口
    /// </summary>
    public partial class ChannelIndexPage : PhoneApplicationPage, INotifyPropertyChanged, IForegroundPage
    {
        #region Properties

        /// <summary>
        /// A new relative Uri is built on each read. OnAppBarCheckClicked compares its
        /// OriginalString with back-stack entries.
        /// </summary>
        public static Uri Uri
        {
            get
            {
                return new Uri("/UI/ChannelIndexPage.xaml", UriKind.Relative);
            }
        }

        public bool IsForegroundPage { get; set; }

        /// <summary>
        /// Both PageParameters and PageResult live on the AppGlobalData singleton rather than on
        /// the page, so other code reading that singleton sees the same objects.
        /// </summary>
        public ChannelIndexPageParameters PageParameters
        {
            get 
            {
                return AppGlobalData.Instance.ChannelIndexPageParameters; 
            }
        }

        public ChannelIndexParameters PageResult
        {
            get
            {
                return AppGlobalData.Instance.ChannelIndexParameters;
            }
        }

        public string PageTitle
        {
            get
            {
                string result = string.Empty;

                // An unrecognised channel gives an empty base title. The channel keys match the
                // tile tags in MainPageModel, including the plural "entertainments".
                switch (PageParameters.Channel)
                {
                    case "movie":
                        result = "电影筛选";
                        break;
                    case "tv":
                        result = "电视剧筛选";
                        break;
                    case "cartoon":
                        result = "动漫筛选";
                        break;
                    case "variety":
                        result = "综艺筛选";
                        break;
                    case "entertainments":
                        result = "娱乐筛选";
                        break;
                    case "sport":
                        result = "体育筛选";
                        break;
                    default:
                        break;
                }

                // While the tag list is showing, the group title is appended. For example, channel
                // "tv" with group title X gives "电视剧筛选 - X".
                if (tagList.Visibility == System.Windows.Visibility.Visible
                && CurrentTagDirectory != null)
                {
                    result += " - " +  CurrentTagDirectory.Title;
                }

                return result;
            }
        }
        #endregion

        #region New properties

        /// <summary>
        /// Data-bound read-only tag directories collection.
        /// </summary>
        public ObservableCollection<TagDirectory> TagDirectories
        {
            get
            {
                // The field is assigned before the property is read again, so the nested getter
                // call returns the new instance. PageResult then holds the same collection the
                // page fills.
                if (this._tagDirectories == null)
                {
                    this._tagDirectories = new ObservableCollection<TagDirectory>();
                    PageResult.TagDirectories = TagDirectories;
                }

                return this._tagDirectories;
            }
        }

        /// <summary>
        /// 当前正显示标签列表的标签组
        /// </summary>
        public TagDirectory CurrentTagDirectory
        {
            get
            {
                return _currentTagDirectory;
            }

            set
            {
                // Only a real change raises the notification. PageTitle is refreshed separately by
                // ShowTagDirectory.
                if (_currentTagDirectory != value)
                {
                    _currentTagDirectory = value;
                    NotifyPropertyChanged("CurrentTagDirectory");
                }
            }
        }

        /// <summary>
        /// 当前标签组中包含的标签
        /// </summary>
        public ObservableCollection<KeyTitle> Tags
        {
            get
            {
                if (this._tags == null)
                {
                    this._tags = new ObservableCollection<KeyTitle>();
                }

                return this._tags;
            }
        }
        #endregion

        #region Fields
        private ObservableCollection<TagDirectory> _tagDirectories = null;
        private TagDirectory _currentTagDirectory = null;
        private ObservableCollection<KeyTitle> _tags = null;
        #endregion

        private GalriniaClient _client;
        private MediaTagRequestResult _result;
        /// <summary>
        /// Maps request keys (cate, region, rdate and so on) to their currently selected values. It
        /// is shared with every TagDirectory and read by FinalizeArgBindings.
        /// </summary>
        private Dictionary<string, string> _argBindings;
        /// <summary>
        /// The initial request, kept unchanged as the template that FinalizeArgBindings clones.
        /// </summary>
        private MediaListRequestArgs _argTemplate;


        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors

        public ChannelIndexPage()
        {
            InitializeComponent();

            // 初始化网络请求机
            _client = new GalriniaClient();
            _client.MediaTagFetchCompleted += OnTagFetchCompleted;

            _argBindings = new Dictionary<string, string>();
        }

        ~ChannelIndexPage()
        {
            // The finalizer cancels any pending tag request on the client.
            GalriniaClient.SafeIoCancel(_client);
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// All nine keys are overwritten on every tag reload, so earlier selections are replaced by
        /// the initial request's values.
        /// </summary>
        private void InitializeArgBindings(MediaListRequestArgs initialArgs)
        {
            this._argTemplate = initialArgs;

            _argBindings["cate"] = initialArgs.Category;
            _argBindings["region"] = initialArgs.Region;
            _argBindings["rdate"] = initialArgs.RDate;
            _argBindings["udate"] = initialArgs.UDate;
            _argBindings["karma"] = initialArgs.Karma;
            _argBindings["hotrank"] = initialArgs.HotRank;
            _argBindings["clarity"] = initialArgs.Clarity;
            _argBindings["order"] = initialArgs.OrderBy;
            _argBindings["date"] = initialArgs.Date;
        }

        private MediaListRequestArgs FinalizeArgBindings()
        {
            // Cloning leaves the template intact for later confirmations. Page is reset to 1
            // because a new filter starts a new list.
            MediaListRequestArgs finalArgs = (MediaListRequestArgs)this._argTemplate.Clone();

            finalArgs.Page = 1;
            finalArgs.MediaType = PageParameters.Channel;
            finalArgs.Category = _argBindings["cate"];
            finalArgs.Region = _argBindings["region"];
            finalArgs.RDate = _argBindings["rdate"];
            finalArgs.UDate = _argBindings["udate"];
            finalArgs.Karma = _argBindings["karma"];
            finalArgs.HotRank = _argBindings["hotrank"];
            finalArgs.Clarity = _argBindings["clarity"];
            finalArgs.OrderBy = _argBindings["order"];
            finalArgs.Date = _argBindings["date"];

            return finalArgs;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Passing true shows the group list and app bar; passing false shows the tag list and
        /// hides the app bar. isReset scrolls the tag list to the top. PageTitle is always
        /// re-notified because it depends on tagList visibility.
        /// </summary>
        private void ShowTagDirectory(bool show, bool isReset = false)
        {
            if (show)
            {
                this.ApplicationBar.IsVisible = true;
                this.tagList.Visibility = System.Windows.Visibility.Collapsed;
                this.indexList.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.ApplicationBar.IsVisible = false;
                this.indexList.Visibility = System.Windows.Visibility.Collapsed;
                this.tagList.Visibility = System.Windows.Visibility.Visible;
                if (isReset)
                {
                    tagList.ScrollToVerticalOffset(0);
                }
            }
            NotifyPropertyChanged("PageTitle");
        }

        private string BuildIndexDescription()
        {
            // Groups still on their first tag are left out. For example, changed groups titled A
            // and B build "/A/B"; the leading slash is dropped to give "A/B". With no changes the
            // result is "全部".
            string overview = "全部";
            StringBuilder sb = new StringBuilder();
            foreach (TagDirectory td in TagDirectories)
            {
                if (td.SelectedKey != td.Tags[0].key)
                {
                    sb.Append("/");
                    sb.Append(td.SelectedTitle);
                }
            }

            if (sb.Length > 1)
            {
                sb.Remove(0, 1);
                overview = sb.ToString();
            }

            return overview;
        }
        #endregion

        #region Event handlers
        private void OnTagFetchCompleted(GalriniaClient client, MediaTagRequestResult result)
        {
            // A failed tag fetch is reported and the page navigates back, leaving the earlier
            // state in place.
            if (RequestResult.IsBadRequestResult(result))
            {
                UIHelper.HandleFetchFailure(client, result, this);
                UIHelper.SafeGoBack(this);

                return;
            }

            // Refresh is cleared only after a good reply, so a failed fetch will be retried on the
            // next navigation.
            PageParameters.Refresh = false;

            // 如果未初始化过, 请求精选(推荐)页面
            if (PageParameters.InitialArgs == null)
            {
                // A missing initial request is replaced by the factory default for the channel.
                // Because it is stored on PageParameters, later visits reuse it.
                PageParameters.InitialArgs = RequestFactory.CreateMeidaListRequest(PageParameters.Channel);
            }

            this._result = result;
            this.InitializeArgBindings(PageParameters.InitialArgs);

            Dictionary<string, TagList> raw = _result.data.Content;

            // 标签集列表清空
            TagDirectories.Clear();

            // Groups appear in the server's sort order. Keys that map to a null TagList are
            // skipped.
            foreach (string key in _result.data.sort)
            {
                TagList tl = raw[key];
                if (tl != null)
                {
                    TagDirectories.Add(new TagDirectory(key, tl, _argBindings, _result));
                }
            }

            // The app bar appears only once the groups are built; OnNavigatedTo hides it while the
            // fetch runs.
            this.ApplicationBar.IsVisible = true;
        }
        #endregion

        #region Override methods

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            IsForegroundPage = true;

            // 首次进入或需要刷新时请求标签数据
            if (_result == null || PageParameters.Refresh)
            {
                // The app bar stays hidden until OnTagFetchCompleted, so the check button can't be
                // pressed before groups exist.
                this.ApplicationBar.IsVisible = false;
                _client.FetchMediaTag(RequestFactory.CreateMediaTagRequest(PageParameters.Channel));
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            IsForegroundPage = false;
            base.OnNavigatedFrom(e);
        }

        #endregion

        private void OnAppBarCheckClicked(object sender, EventArgs e)
        {
            // The request, the confirmed flag and the description are all written to the shared
            // PageResult before navigation.
            PageResult.IndexArgs = FinalizeArgBindings();
            PageResult.IndexConfirmed = true;
            PageResult.IndexDescription = BuildIndexDescription();
            
            // 统计用户过滤条件
            AppStat.ReportUserFilter(PageParameters.Channel, PageResult.IndexArgs.RequestUrl);

            // 发现频道结果列表的页面比较特殊: 
            // 它需要将自身生成, 重定向到频道结果列表再销毁, 唯一的作用就是
            // 处理频道筛选导航栏的特殊逻辑, 为了避免UI上的卡顿, 需要为重定向
            // 和处理自身销毁工作重载导航的栈处理逻辑
            // 注: ChannelIndexPage不会生成静态对象，所以将此段代码放在OnNavigatedFrom()
            //     实际上是没有实际意义的。
            if (this.NavigationService.CanGoBack)
            {
                IEnumerator<JournalEntry> enumerator = this.NavigationService.BackStack.GetEnumerator();
                // Only the first back-stack entry the enumerator yields is checked. If its URI is
                // this page's, the page goes back; otherwise it navigates forward to
                // ChannelIndexResultPage.
                if (enumerator.MoveNext() && enumerator.Current.Source.OriginalString == ChannelIndexPage.Uri.OriginalString)
                {
                    if (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
                    }
                }
                else
                {
                    this.NavigationService.Navigate(ChannelIndexResultPage.Uri);
                }
            }
            else
            {
                this.NavigationService.Navigate(ChannelIndexResultPage.Uri);
            }
        }

        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            // In the tag list, Back returns to the group list and cancels the navigation.
            // Otherwise the page is left with IndexConfirmed cleared.
            if (tagList.Visibility == System.Windows.Visibility.Visible)
            {
                ShowTagDirectory(true, false);
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
                PageResult.IndexConfirmed = false;
            }
        }
        private void OnTagDirectoryTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            TagDirectory td = (sender as Grid).DataContext as TagDirectory;

            // 如果进行的是相同选择, 则不更新列表
            bool isReset = this.CurrentTagDirectory != null && this.CurrentTagDirectory.Key != td.Key;
            this.CurrentTagDirectory = td;
            ShowTagDirectory(false, isReset);
        }

        private void OnTagTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // CurrentTagDirectory has been set by OnTagDirectoryTap before the tag list becomes
            // visible, so it is not null here.
            CurrentTagDirectory.Selected = (sender as Grid).DataContext as KeyTitle;
            ShowTagDirectory(true);
        }
        private void OnListItemPressed(object sender, ManipulationStartedEventArgs e)
        {
            Grid grid = sender as Grid;
            // The pressed and normal brushes come from the page's resources and are swapped on
            // manipulation start and end.
            grid.Background = Resources["ListItemPressedBackground"] as SolidColorBrush;
        }

        private void OnListItemReleased(object sender, ManipulationCompletedEventArgs e)
        {
            Grid grid = sender as Grid;
            grid.Background = Resources["ListItemNormalBackground"] as SolidColorBrush;
        }
    }
}
