/*
 * Shows the filtered media list for a channel, using arguments and a description taken from
 * AppGlobalData. Each time the page is constructed, it pushes a record into the index history. On
 * arrival it creates a cached channel source if needed and loads the first page, then marks the
 * source active. On leaving, it disposes the source when heading to the channel or index page and
 * only deactivates it otherwise. App bar buttons return to or open the index and history pages.
 * Taps open a detail page or play a micro video, and the back key trims the back stack down to the
 * channel page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Galrinia.Controls;
using Galrinia.Contents;
using Galrinia.WebInterface;
using Galrinia.Utilities;
using Galrinia.Report;

namespace Galrinia.UI
{
    public partial class ChannelIndexResultPage : PhoneApplicationPage, IForegroundPage
    {
        public static Uri Uri
        {
            get
            {
                return new Uri("/UI/ChannelIndexResultPage.xaml", UriKind.Relative);
            }
        }

        public bool IsForegroundPage { get; set; }

        public string Channel
        {
            get
            {
                // Channel comes from ChannelPageParameters, while Args and IndexDescription come
                // from ChannelIndexParameters.
                return AppGlobalData.Instance.ChannelPageParameters.Channel;
            }
        }

        public string PageTitle
        {
            get
            {
                switch (Channel)
                {
                    case "movie":
                        return "电影筛选";

                    case "tv":
                        return "电视剧筛选";

                    case "cartoon":
                        return "动漫筛选";

                    case "variety":
                        return "综艺筛选";

                    case "entertainments":
                        return "娱乐筛选";

                    case "sport":
                        return "体育筛选";

                    // An unknown channel gives an empty title.
                    default:
                        return string.Empty;
                }
            }
        }

        public MediaListRequestArgs Args
        {
            get
            {
                return AppGlobalData.Instance.ChannelIndexParameters.IndexArgs;
            }
        }

        public string IndexDescription
        {
            get
            {
                return AppGlobalData.Instance.ChannelIndexParameters.IndexDescription;
            }
        }

        public IndexHistoryData History
        {
            get
            {
                return AppGlobalData.Instance.IndexHistoryData;
            }
        }

        // Constructor

        public ChannelIndexResultPage()
        {
            // The history record uses whatever Args and description are current, and it is pushed
            // before InitializeComponent.
            History.Push(new IndexHistoryData.IndexRecord(Args, IndexDescription));

            InitializeComponent();
        }

        // ContentControl Events
        private void OnBeginContentRequest(object sender, ContentRequestArgs e)
        {
            this.SetProgressIndicator("数据加载中, 请稍等...");
        }

        private void OnContentRequestCompleted(object sender, ContentRequestCompletedArgs e)
        {
            this.SetProgressIndicator(null);
            this.HandleContentRequestComplete(sender, e);

            // An empty result shows the prompt and leaves the page.
            if (ListView.ContentLength == 0)
            {
                ListView.PromptMessage = "没有找到相关结果!";

                this.SafeGoBack();
            }
        }

        // Executes when the user navigates to this page.
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            IsForegroundPage = true;

            // A source is built only when none exists or its length is still unknown (below zero),
            // so coming back to the page keeps the loaded list. PageSize is copied from the args
            // before the source is assigned and the first page is loaded.
            if (null == ListView.ContentSource || ListView.ContentSource.Length < 0)
            {
                ChannelContentSource contentSource = new ChannelContentSourceWithCache(Args, false);
                ListView.PageSize = contentSource.Args.PageSize;
                ListView.ContentSource = contentSource;
                ListView.LoadHomePage();

                AppGlobalData.Instance.MediaCategoryTrace.RequestUrl = contentSource.Args.RequestUrl;
            }

            var cachedSource = ListView.ContentSource as ChannelContentSourceWithCache;
            if (cachedSource != null)
            {
                // Marked active on every arrival, including arrivals where the source already
                // existed.
                cachedSource.IsActivating = true;
            }

            base.OnNavigatedTo(e);
        }

        // Executes when the user navigates away from this page.
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            IsForegroundPage = false;

            ChannelContentSourceWithCache contentSource = ListView.ContentSource as ChannelContentSourceWithCache;
            if (contentSource != null)
            {
                // Leaving for the channel or index page disposes the source. Any other
                // destination, such as a detail page, keeps the source for the return and only
                // marks it inactive.
                if (e.Uri == ChannelPage.Uri || e.Uri == ChannelIndexPage.Uri)
                {
                    contentSource.Dispose();
                }
                else
                {
                    contentSource.IsActivating = false;
                }
            }

            base.OnNavigatedFrom(e);
        }

        // AppBar Events
        private void OnAppBarIndexClicked(object sender, EventArgs e)
        {
            StatData.AppStat.ReportButtonClick(12);
            ChannelIndexPageParameters args = AppGlobalData.Instance.ChannelIndexPageParameters;

            // Only the newest back entry is checked. If it is the index page, the app goes back to
            // it instead of stacking a second copy. Both branches set Refresh and clear
            // InitialArgs first.
            var enumerator = NavigationService.BackStack.GetEnumerator();
            if (enumerator.MoveNext() && enumerator.Current.Source == ChannelIndexPage.Uri)
            {
                args.Refresh = true;
                args.InitialArgs = null;
                NavigationService.GoBack();
            }
            else
            {
                args.Refresh = true;
                args.InitialArgs = null;
                NavigationService.Navigate(ChannelIndexPage.Uri);
            }
        }

        private void OnAppBarHistoryClicked(object sender, EventArgs e)
        {
            StatData.AppStat.ReportButtonClick(13);

            var enumerator = NavigationService.BackStack.GetEnumerator();
            if (enumerator.MoveNext() && enumerator.Current.Source == IndexHistoryPage.Uri)
            {
                NavigationService.GoBack();
                return;
            }

            // Without any history records, a message is shown instead of opening the history page.
            if (AppGlobalData.Instance.IndexHistoryData.Records.Count > 0)
            {
                NavigationService.Navigate(IndexHistoryPage.Uri);
            }
            else
            {
                MessageBox.Show("还没有任何历史记录!", "风行 - 提示", MessageBoxButton.OK);
            }
        }

        // ListBox events
        private void OnMediaItemTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var itemModel = (MediaListViewItemModel)((FrameworkElement)sender).DataContext;
            var item = (MediaItem)itemModel.Source;
            // Channel types open the detail page by mid, micro video types play directly, and any
            // other channel does nothing.
            if (RequestFactory.ChannelType.Test(Channel))
            {
                MediaDetailPage.Navigate(this, item.mid);
            }
            else if (RequestFactory.MicroVideoType.Test(Channel))
            {
                this.PlayMicroVideo(item);
            }
        }

        private void OnBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int count = 0;
            bool find = false;
            var enumerator = NavigationService.BackStack.GetEnumerator();
            // BackStack lists the newest entry first, so count is the number of entries above the
            // channel page. Example: [index, result, channel, ...] gives count 2. Those two are
            // removed and the back key lands on the channel page. If no channel page is found,
            // nothing is removed.
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Source.OriginalString != ChannelPage.Uri.OriginalString)
                {
                    ++count;
                    continue;
                }

                find = true;
                break;
            }
            if (find)
            {
                for (int i = 0; i < count; ++i)
                {
                    NavigationService.RemoveBackEntry();
                }
            }
        }
    }
}
