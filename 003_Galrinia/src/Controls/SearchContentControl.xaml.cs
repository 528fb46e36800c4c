/*
 * A search box with a suggestion panel and a result list, used both on the main page and on other
 * pages. On load it walks up the visual tree to its page. On the main page only the box is shown,
 * and a search navigates to the result page; elsewhere the control runs the search itself and
 * binds a new content source to ContentView. Keywords, key type and SearchPageData live in one
 * static SearchPageParameters shared by every instance, which is how keywords typed on the main
 * page reach the result page. When empty, the box shows a hint text in a hint style, and
 * SearchBoxIsEmpty treats that hint as empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Galrinia.Contents;
using Galrinia.Report;
using Galrinia.UI;
using Galrinia.Utilities;
using Galrinia.WebInterface;

namespace Galrinia.Controls
{
    /// <summary>
    /// 搜索内容控件
    /// </summary>
    public partial class SearchContentControl : UserControl
    {
        private const string SearchBoxHint = "输入片名、主演或导演";
        private const string LoadingMessage = "数据加载中, 请稍等...";

        private PhoneApplicationPage _parentPage;
        private bool _showSearchResult = true;
        private string _lastText = string.Empty;

        public SearchContentControl()
        {
            InitializeComponent();
        }

        public SearchPageData Data
        {
            get { return _searchPageParemeters.Data; }
        }

        private string KeyWords
        {
            get { return _searchPageParemeters.SearchKeyWords; }
            set { _searchPageParemeters.SearchKeyWords = value; }
        }

        private string KeyType
        {
            get { return _searchPageParemeters.SearchKeyType; }
            set { _searchPageParemeters.SearchKeyType = value; }
        }

        private bool SearchBoxIsEmpty
        {
            // Text equal to the hint counts as empty, even if the user typed it.
            get { return SearchBox.Text.Length == 0 || SearchBox.Text == SearchBoxHint; }
        }

        /// <summary>
        /// InitSearchContent must run first, because it sets _showSearchResult and the box text
        /// that the later checks read. A search starts automatically only off the main page, with
        /// keywords present and no loaded results, for example right after navigating from the main
        /// page.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            InitSearchContent();
            if(!_showSearchResult)
            {
                SearchTitle.Visibility = Visibility.Collapsed;
            }

            if(SearchBoxIsEmpty)
            {
                SearchBox.Text = SearchBoxHint;
                Style hintStyle = (Style)Resources["SearchBoxHintStyle"];
                if(SearchBox.Style != hintStyle)
                {
                    SearchBox.Style = hintStyle;
                }
            }

            if(_showSearchResult && !SearchBoxIsEmpty)
            {
                if(Data.ContentSource == null || ContentView.ItemCount <= 0)
                {
                    DoSearch();
                }
            }
        }

        private void InitSearchContent()
        {
            GetParantPage();
            //主页中只显示搜索框, 不显示搜索结果
            _showSearchResult = !(_parentPage is MainPage);
            // On the main page the box starts empty, so the hint is then applied in OnLoaded.
            SearchBox.Text = _showSearchResult ? KeyWords : string.Empty;
        }

        private void GetParantPage()
        {
            // Loops until a PhoneApplicationPage ancestor is found, so the control must already be
            // in a page's visual tree.
            DependencyObject parent = this;
            do
            {
                parent = VisualTreeHelper.GetParent(parent);
            } while(!(parent is PhoneApplicationPage));
            _parentPage = parent as PhoneApplicationPage;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Data is static and outlives this control, so its update is cancelled when the
            // control leaves the tree.
            Data.CancelUpdate();
        }

        public void ClearSearchResult()
        {
            Data.ContentSource = null;
            KeyWords = string.Empty;
            // Resets the shared state to no keywords and the "all" key type.
            KeyType = "all";
        }

        private void OnBeginContentRequest(object sender, ContentRequestArgs e)
        {
            UIHelper.SetProgressIndicator(_parentPage, LoadingMessage);
        }

        private void OnContentRequestCompleted(object sender, ContentRequestCompletedArgs e)
        {
            UIHelper.SetProgressIndicator(_parentPage, null);
            // _parentPage as IForegroundPage is null if the page does not implement that
            // interface.
            UIHelper.HandleContentRequestComplete(_parentPage as IForegroundPage, sender, e);
        }

        private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Typed searches always use the "all" key type; suggestion taps use the suggestion's
            // own type instead.
            if(e.Key == Key.Enter && SearchBox.Text.Length != 0)
            {
                KeyType = "all";
                DoSearch();
                e.Handled = true;
            }
        }

        /// <summary>
        /// On the main page an empty box brings back TopSearchView in place of the results.
        /// Suggestions are requested only when the text differs from the last seen value held in
        /// _lastText.
        /// </summary>
        private void OnSearchBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if(SearchBoxIsEmpty)
            {
                if(!_showSearchResult)
                {
                    ContentView.Visibility = Visibility.Collapsed;
                    TopSearchView.Visibility = Visibility.Visible;
                }
                Data.Suggestions.Clear();
            }
            else
            {
                TopSearchView.Visibility = Visibility.Collapsed;
                ContentView.Visibility = Visibility.Visible;
                if(SearchBox.Style == Resources["SearchBoxHintStyle"])
                {
                    SearchBox.Style = (Style)Resources["SearchBoxStyle"];
                }
                if(Data != null && _lastText != SearchBox.Text)
                {
                    Data.UpdateSuggestion(SearchBox.Text);
                }
            }
            _lastText = string.Copy(SearchBox.Text);
        }

        private void OnSearchBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the hint on focus and selects real text. The ApplicationBar stays hidden
            // while the box has focus and is restored in OnSearchBoxLostFocus.
            SearchBox.Style = (Style)Resources["SearchBoxFocusedStyle"];
            if(SearchBoxIsEmpty)
            {
                SearchBox.Text = string.Empty;
            }
            else
            {
                SearchBox.SelectAll();
            }
            SuggestionPanel.Visibility = Visibility.Visible;
            if(_parentPage.ApplicationBar != null)
            {
                _parentPage.ApplicationBar.IsVisible = false;
            }
        }

        private void OnSearchBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if(SearchBoxIsEmpty)
            {
                SearchBox.Text = SearchBoxHint;
                SearchBox.Style = (Style)Resources["SearchBoxHintStyle"];
            }
            else
            {
                SearchBox.Style = (Style)Resources["SearchBoxStyle"];
            }
            SuggestionPanel.Visibility = Visibility.Collapsed;
            if(_parentPage.ApplicationBar != null)
            {
                _parentPage.ApplicationBar.IsVisible = true;
            }
        }

        private void OnSearchResultItemTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The tapped element's DataContext must be a MediaSearchResultItem, or the cast
            // throws.
            MediaSearchResultItem item = (MediaSearchResultItem)((FrameworkElement)sender).DataContext;
            MediaDetailPage.Navigate(_parentPage, item.mid);
        }

        private void OnSuggestionTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            SearchTipData tip = (SearchTipData)element.DataContext;
            // Puts the tip's text in the box and searches with the tip's type.
            SearchBox.Text = tip.ToString();
            KeyType = tip.type;
            DoSearch();
        }

        private void DoSearch()
        {
            // Without a network the search is abandoned. On the main page the hint text is put
            // back, but the style is left unchanged.
            if(!StatData.IsNetworkAvailable)
            {
                MessageBox.Show("没有可用的网络连接, 请检查您的网络设置", "Vidora - 提示", MessageBoxButton.OK);
                if(!_showSearchResult)
                {
                    SearchBox.Text = SearchBoxHint;
                }
                return;
            }

            // Keywords go into the shared static state before navigating, so the result page's own
            // OnLoaded reads them and starts the search.
            KeyWords = SearchBox.Text;
            if(!_showSearchResult)
            {//跳转到搜索结果页
                _parentPage.NavigationService.Navigate(SearchResultPage.Uri);
                return;
            }

            UIHelper.SetProgressIndicator(_parentPage, LoadingMessage);
            // Builds a new content source from the current keywords and key type.
            MediaSearchArgs args = new MediaSearchArgs(KeyWords, 12, 1, KeyType);
            Data.ContentSource = new SearchContentSource(args);
            // Clearing the source, the prompt and the scroll offset before rebinding makes the
            // view start fresh at the top with the new source.
            ContentView.ContentSource = null;
            ContentView.PromptMessage = null;
            ContentView.PromptBox.Visibility = Visibility.Collapsed;
            ContentView.ScrollViewer.ScrollToVerticalOffset(0d);
            ContentView.ContentSource = Data.ContentSource;
            // Moving focus to the page takes it off the box. This runs OnSearchBoxLostFocus, which
            // hides the suggestion panel.
            _parentPage.Focus();
        }

        /// <summary>
        /// Static, so every instance and every page share one set of keywords, key type and data.
        /// </summary>
        private static SearchPageParameters _searchPageParemeters = new SearchPageParameters();

        /// <summary>
        /// 搜索页面参数
        /// </summary>
        private class SearchPageParameters
        {
            public SearchPageData Data
            {
                get;
                private set;
            }

            public string SearchKeyWords
            {
                get;
                set;
            }

            public string SearchKeyType
            {
                get;
                set;
            }

            /// <summary>
            /// The first suggestion update, with empty text, runs when this static object is
            /// created, before any control loads.
            /// </summary>
            public SearchPageParameters()
            {
                Data = new SearchPageData();
                Data.UpdateSuggestion(string.Empty);
                SearchKeyWords = string.Empty;
                SearchKeyType = string.Empty;
            }
        }
    }
}
