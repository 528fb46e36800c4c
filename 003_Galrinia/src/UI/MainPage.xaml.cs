/*
 * Drives the app's home panorama. On first load it either offers to switch to the download section
 * when offline, or runs one-time startup work: a boot report, an update check, a focus-image fetch
 * and log uploads. Each navigation to the page rebuilds the play-history rows from the shared
 * play-back record, resumes the image player and starts a timer that shakes the navigation tiles
 * one by one. Tile taps store a channel or image index in shared AppGlobalData parameters before
 * navigating. Context menus pin channel tiles to Start or delete history rows. The back-key
 * handler and the context menus share a flag, so a back press that closes an open menu does not
 * trigger the exit prompt.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using Galrinia.WebInterface;
using Microsoft.Phone.Tasks;
using Galrinia.Report;
using Galrinia.Utilities;
using System.IO.IsolatedStorage;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Input;
using System.Threading;
using Galrinia.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Galrinia.Download;

namespace Galrinia.UI
{
    public partial class MainPage : PhoneApplicationPage, Galrinia.Utilities.IForegroundPage
    {
        /// <summary>
        /// Created on first use by the Model property; read it through that property so it is never
        /// null.
        /// </summary>
        private MainPageModel _model;

        /// <summary>
        /// Set after the first StartupInitialize call, so the boot report, update check, image
        /// fetch and log uploads run at most once per page instance.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// True while the exit prompt is showing or after the user confirmed exit; OnBackKeyPress
        /// cancels any other back press while it is set.
        /// </summary>
        private bool _exiting;

        /// <summary>
        /// Ticks every three seconds, but only between OnNavigatedTo, which starts it, and
        /// OnNavigatedFrom, which stops it.
        /// </summary>
        private DispatcherTimer _shakeTimer;
        /// <summary>
        /// Slot in _tileElements to shake next. After the last tile it is one past the end and is
        /// wrapped to zero at the start of the following tick.
        /// </summary>
        private int _shakeIndex;
        /// <summary>
        /// The seven navigation tile grids from the XAML, in the order they are shaken.
        /// </summary>
        private Grid[] _tileElements;

        /// <summary>
        /// Limits OnMainPageLoaded's network check to the first Loaded event; later Loaded events,
        /// such as on returning to the page, do nothing there.
        /// </summary>
        private bool _firstLoaded = true;

        private static String ChannelTileExisted = string.Empty;

        /// <summary>
        /// Set true in OnNavigatedTo and false in OnNavigatedFrom.
        /// </summary>
        public bool IsForegroundPage { get; set; }
        /// <summary>
        /// Set when a context menu opens and cleared by a menu item click or the back key;
        /// OnBackKeyPress reads it to tell closing a menu apart from leaving the app.
        /// </summary>
        public bool IsContextMenuOpened { get; set; }

        /// <summary>
        /// Relative address other pages use to navigate here; each read builds a new Uri.
        /// </summary>
        public static Uri Uri
        {
            get { return new Uri("/UI/MainPage.xaml", UriKind.Relative); }
        }

        public MainPageModel Model
        {
            get { return _model ?? (_model = new MainPageModel()); }
        }

        public MainPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because it reads the tile grids that the XAML
            // creates.
            InitializeShakeAnimation();
        }

        /// <summary>
        /// Sets up the timer and the tile order only; the timer is started later by OnNavigatedTo.
        /// </summary>
        private void InitializeShakeAnimation()
        {
            _shakeTimer = new DispatcherTimer();
            _shakeTimer.Interval = TimeSpan.FromSeconds(3);
            _shakeTimer.Tick += OnShakeTimerTick;

            _shakeIndex = 0;
            _tileElements = new Grid[7];
            _tileElements[0] = mvGrid;
            _tileElements[1] = tvGrid;
            _tileElements[2] = cmGrid;
            _tileElements[3] = vaGrid;
            _tileElements[4] = ntGrid;
            _tileElements[5] = spGrid;
            _tileElements[6] = rnGrid;

        }
        
        // 启动后进行初始化
        private void StartupInitialize()
        {
            if (!_initialized)
            {
                App.Instance.ReportBoot();

                // 检查更新
                CheckForUpdate();

                // 请求首页轮换图片
                RequestFocusImage();

                // 日志上传
                ServiceLogReport slr = new ServiceLogReport(LogType.crash);
                // Crash logs are uploaded right away, while for the ub log type only the upload
                // flag is requested here.
                slr.UploadLog("CrashLogs");

                slr = new ServiceLogReport(LogType.ub);
                slr.GetUploadFlag();        
            }

            _initialized = true;
        }

        private void CheckForUpdate()
        {
            GalriniaClient fsclient = new GalriniaClient();
            // The result is handled by AboutPage's static handler, so this check is processed the
            // same way as one started from that page.
            fsclient.CheckForUpdateCompleted += AboutPage.OnCheckForUpdateCompleted;
            // Sends the user identifier and OS version from the shared stats, with an empty third
            // argument.
            fsclient.CheckForUpdate(new AppUpdateRequestArgs(StatData.AppStat.UserIdentifier, StatData.AppStat.OSVersion, string.Empty));
        }

        private void RequestFocusImage()
        {
            GalriniaClient fc = new GalriniaClient();
            fc.FocusImagesFetchCompleted += OnFocusImageFetchCompleted;
            // The result arrives in OnFocusImageFetchCompleted. The recommended tile also calls
            // this method when no images are cached yet.
            fc.FetchFocusImages(new MediaFocusImageRequestArgs());
        }
        
        /// <summary>
        /// Shakes one tile per tick in a round. With 7 tiles, ticks use slots 0 to 6 and leave the
        /// index at 7. The next tick resets it to 0, so each tile shakes once every 21 seconds.
        /// </summary>
        private void OnShakeTimerTick(object sender, EventArgs e)
        {
            if (_shakeIndex >= _tileElements.Length)
            {
                _shakeIndex = 0;
            }

            // The shared storyboard is stopped before it is retargeted, so only one tile moves at
            // a time.
            shakeAnimation.Stop();
            Storyboard.SetTarget(shakeAnimation, _tileElements[_shakeIndex]);
            shakeAnimation.Begin();

            _shakeIndex++;
        }

        /// <summary>
        /// A bad result changes nothing, so any images fetched earlier stay in place. Otherwise the
        /// same list goes into the page model and into the global recommended-page parameters that
        /// the recommended tile tap checks.
        /// </summary>
        private void OnFocusImageFetchCompleted(GalriniaClient client, MediaFocusImageRequestResult result)
        {
            if (RequestResult.IsBadRequestResult(result))
            {
                return;
            }
            Model.FocusImages = result.data;
            AppGlobalData.Instance.RecommendedPageParameters.Images = result.data;
        }

        #region event handlers

        /// <summary>
        /// Only the first Loaded event does anything. Offline, the user may choose to open the
        /// download item. Online, the one-time startup work runs.
        /// </summary>
        private void OnMainPageLoaded(object sender, RoutedEventArgs e)
        {
            if (_firstLoaded)
            {
                _firstLoaded = false;
                if (!StatData.IsNetworkAvailable)
                {
                    // _backKeyPressed is set in OnBackKeyPress. Once back has been pressed, the
                    // offline prompt is skipped so it doesn't show up while the page is leaving.
                    if (_backKeyPressed)
                    {
                        return;
                    }
                    MessageBoxResult result = MessageBox.Show("网络断开，是否进入下载管理观看本地视频？", "星影", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        // Only chooses the panorama item to show. Startup work is skipped here,
                        // and no later load runs it either, because _firstLoaded is already false.
                        MainPanorama.DefaultItem = DownloadItem;
                    }
                }
                else
                {
                    StartupInitialize();
                }
            }
        }

        /// <summary>
        /// The history rows are cleared here and rebuilt by OnNavigatedTo from the stored play
        /// list.
        /// </summary>
        private void OnMainPageUnloaded(object sender, RoutedEventArgs e)
        {
            if (hsList.Items.Count > 0)
            {
                hsList.Items.Clear();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // 如果是点击小电视卡片进入的MainPage,跳转到相应播放界面
            if (NavigationContext.QueryString.ContainsKey("id") && NavigationContext.QueryString["isMicroV"] == "False")
            {
                String id = NavigationContext.QueryString["id"];
                MediaDetailPage.Navigate(this, id);
                // Clearing the query keeps a later OnNavigatedTo on this page instance from
                // opening the detail page again.
                NavigationContext.QueryString.Clear();
            }
            
            // Each tile flag that is true disables the matching pin menu item; without a TileMsg
            // the menu items keep their current state.
            TileMsg tileMsg = App.Instance.OpenTileMsg();
            if (tileMsg != null)
            {
                itemMovie.IsEnabled = !tileMsg.MovieTile;
                itemTV.IsEnabled = !tileMsg.TVTile;
                itemCartoon.IsEnabled = !tileMsg.CartoonTile;
                itemVariety.IsEnabled = !tileMsg.VarietyTile;
                itemEntertainment.IsEnabled = !tileMsg.EntertainmentTile;
                itemSport.IsEnabled = !tileMsg.SportTile;
                itemTopRaking.IsEnabled = !tileMsg.RankingTile;
            }

            IsForegroundPage = true;

            // Drops the previous page from the back stack, so this page sits at the root and the
            // back key here leads to the exit prompt.
            this.NavigationService.RemoveBackEntry();

            PlayRecord PlayList = AppGlobalData.GetPlayBackList();
            // When there is no play list (its file could not be read), no history rows are
            // loaded; the banner resume, the shake timer start and the parameter resets below
            // still run.
            if (PlayList != null)
            {
                hsList.Items.Clear();
                // Rows are added newest last-record first. With three records, i runs 3, 2, 1,
                // adding RecordList[2], [1], [0]. So list row r maps to record count - 1 - r,
                // which item_Click and OnHsListTap rely on.
                for (int i = PlayList.RecordList.Count; i > 0; i--)
                {
                    LoadPlayHistory(PlayList.RecordList[i - 1].medianame, PlayList.RecordList[i - 1].PlayDate);
                }
            }
            // The tip shows exactly when there are no rows in the list.
            NoPlayHistoryTip.Visibility = (hsList.Items.Count > 0) ? Visibility.Collapsed : Visibility.Visible;
            
            // Resumed here and paused in OnNavigatedFrom, together with the shake timer.
            ImagePlayer.Resume();
            _shakeTimer.Start();

            // 初始化页面导航参数
            AppGlobalData.Instance.ChannelPageParameters.Channel = string.Empty;

            // 从其他页面返回时，清空媒体分类列表
            AppGlobalData.Instance.MediaCategoryTrace.Reset();

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Undoes what OnNavigatedTo started, so the image player and tile shaking stop while
        /// another page is in front.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            IsForegroundPage = false;

            ImagePlayer.Pause();
            _shakeTimer.Stop();

            base.OnNavigatedFrom(e);
        }
        #endregion event handlers

        #region Menu Click
        private void OnMenuItemAboutClicked(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/UI/AboutPage.xaml", UriKind.Relative));
        }

        private void OnMenuItemFeedbackClicked(object sender, EventArgs args)
        {
            this.NavigationService.Navigate(new Uri("/UI/FeedbackPage.xaml", UriKind.Relative));
        }

        private void OnMenuItemSettingClicked(object sender, EventArgs e)
        {
            StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.SettingsPage);
            this.NavigationService.Navigate(new Uri("/UI/SettingPage.xaml", UriKind.Relative));
        }

        private void OnMenuItemGradeClicked(object sender, EventArgs e)
        {
            // Any exception while showing the review task is answered with a message box instead
            // of reaching the caller.
            try
            {
                MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                marketplaceReviewTask.Show();
            }
            catch (Exception)
            {
                MessageBox.Show("找不到应用程序！");
            }
        }
        #endregion Menu Click

        #region touch effects

        private void OnElementPressed(object sender, ManipulationStartedEventArgs e)
        {
            UIHelper.ElementPressedEffect(sender, e);
        }

        private void OnElementReleased(object sender, ManipulationCompletedEventArgs e)
        {
            UIHelper.ElementReleasedEffect(sender, e);
        }

        #endregion

        /// <summary>
        /// The sender's Tag, set in the XAML for each tile, picks the branch, so the sender must be
        /// a FrameworkElement with a non-null Tag. Unknown tags do nothing.
        /// </summary>
        private void OnNavigationTileTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            String channel;
            FrameworkElement fe = sender as FrameworkElement;
            switch (fe.Tag.ToString())
            {
                case "recommended":
                    if (StatData.IsNetworkAvailable)
                    {
                        // With no cached focus images, a fetch is started and the method returns
                        // without navigating; the user has to tap again after the fetch completes.
                        if (AppGlobalData.Instance.RecommendedPageParameters.Images == null || AppGlobalData.Instance.RecommendedPageParameters.Images.Count <= 0)
                        {
                            RequestFocusImage();
                            return;
                        }
                        else  // 推荐焦点图的初始索引
                        {
                            // The recommended page starts on the image currently shown by the home
                            // image player.
                            AppGlobalData.Instance.RecommendedPageParameters.InitialImage = ImagePlayer.SelectedIndex;
                        }
                        StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.RecommendPage);
                        this.NavigationService.Navigate(RecommendedPage.Uri);
                    }
                    else
                    {
                        MessageBox.Show("没有可用的网络连接, 请检查您的网络设置", "星影 - 提示", MessageBoxButton.OK);
                    }
                    break;
                case "movie":
                case "tv":
                case "cartoon":
                case "variety":
                case "entertainments":
                case "sport":
                    // The tag string itself is the channel value handed to ChannelPage;
                    // OnNavigatedTo resets it to empty when this page is shown again.
                    channel = fe.Tag.ToString();
                    AppGlobalData.Instance.ChannelPageParameters.Channel = channel; //fe.Tag is set in xaml for each tile
                    switch (channel)
                    {
                        case "movie":
                            StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.Tag2);
                            break;
                        case "tv":
                            StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.Tag3);
                            break;
                        case "cartoon":
                            StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.Tag5);
                            break;
                        case "variety":
                            StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.Tag4);
                            break;
                        case "entertainments":
                            StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.Tag7);
                            break;
                        case "sport":
                            StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.Tag14);
                            break;
                        default:
                            break;
                    }
                    // Channel tiles navigate even when offline, unlike the recommended and ranking
                    // tiles.
                    this.NavigationService.Navigate(ChannelPage.Uri);
                    break;
                case "ranking":
                    if (StatData.IsNetworkAvailable)
                    {
                        StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.Tag6);
                        this.NavigationService.Navigate(RankListPage.Uri);
                    }
                    else
                    {
                        MessageBox.Show("没有可用的网络连接, 请检查您的网络设置", "星影 - 提示", MessageBoxButton.OK);
                    }
                    break;
                default:
                    break;
            }
        }

        #region backkey

        private bool _backKeyPressed = false;
        /// <summary>
        /// An open context menu takes the back press first. A second press while the prompt is
        /// pending, or after exit was confirmed, is cancelled. Cancelling the prompt cancels the
        /// navigation and re-arms the prompt.
        /// </summary>
        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            _backKeyPressed = true;
            // Returns without cancelling or prompting, so this back press only closes the menu.
            // The download control's own flag is read but not reset here.
            if (IsContextMenuOpened || dmc.IsContextMenuOpened)
            {
                IsContextMenuOpened = false;
                return;
            }

            if (_exiting)
            {
                e.Cancel = true;
                return;
            }

            _exiting = true;
            // 弹出确认退出对话框
            MessageBoxResult result =
                MessageBox.Show("确定退出星影电影吗?", "星影", MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.Cancel)
            {
                // 如果用户选取取消，则取消退出导航
                e.Cancel = true;
                _exiting = false;
                return;
            }
            // Reached only when the user confirmed exit; the navigation is not cancelled, so the
            // app leaves.
            StatData.AppStat.ReportAppExit();
        }
        #endregion backkey

        #region play history
        /// <summary>
        /// Appends one history row, with the media name above its play time, and attaches the
        /// delete menu to it.
        /// </summary>
        private void LoadPlayHistory(String fileName,String playDate)
        {
            Grid grid = new Grid();
            TextBlock tbFileName = new TextBlock();
            TextBlock tbDate = new TextBlock();
            AddGrid(ref grid, ref tbFileName, ref tbDate, fileName, playDate);
            hsList.Items.Add(grid);

            AddMenu(ref grid);
        }

        /// <summary>
        /// The grid and text blocks are filled in place. The name's margin gets 12 added to the
        /// left of a new TextBlock's zero margin, giving (12,0,0,0). The date line copies that
        /// margin with 4 added on top and 19 at the bottom, giving (12,4,0,19).
        /// </summary>
        private void AddGrid(ref Grid grid, ref TextBlock tbFileName, ref TextBlock tbDate, String fileName,String playDate)
        {
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            tbFileName.Text = fileName;
            tbFileName.FontSize = 28;
            tbFileName.Foreground = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
            tbFileName.Margin = new Thickness(tbFileName.Margin.Left + 12, tbFileName.Margin.Top, tbFileName.Margin.Right, tbFileName.Margin.Bottom);
            Grid.SetRow(tbFileName, 0);

            tbDate.Text = "播放时间：" + playDate;
            tbDate.FontSize = 18;
            tbDate.Foreground = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153));
            tbDate.Margin = new Thickness(tbFileName.Margin.Left, tbFileName.Margin.Top + 4, tbFileName.Margin.Right, tbFileName.Margin.Bottom+19);
            Grid.SetRow(tbDate, 1);

            grid.Children.Add(tbFileName);
            grid.Children.Add(tbDate);
        }

        private void AddMenu(ref Grid grid)
        {
            ContextMenu contextMenu = new ContextMenu();
            // The flag lets OnBackKeyPress treat the next back press as closing this menu.
            contextMenu.Opened += (sender, e) => IsContextMenuOpened = true;
            contextMenu.IsZoomEnabled = false;

            MenuItem itemDelete = new MenuItem();
            itemDelete.Header = "删除";
            // Both items share item_Click, which tells them apart by their Header text, so the
            // header strings here and there must match.
            itemDelete.Click += item_Click;
            contextMenu.Items.Add(itemDelete);

            MenuItem deleteAll = new MenuItem();
            deleteAll.Header = "全部删除";
            deleteAll.Click += item_Click;
            contextMenu.Items.Add(deleteAll);

            Microsoft.Phone.Controls.ContextMenuService.SetContextMenu(grid, contextMenu);

            // Gives history rows the same press and release effect as other touch elements on the
            // page.
            grid.ManipulationStarted += OnElementPressed;
            grid.ManipulationCompleted += OnElementReleased;
        }

        /// <summary>
        /// Deletes one history row or all of them, in both the list and the shared play list, then
        /// updates the empty-list tip and clears the menu flag.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            PlayRecord PlayList = AppGlobalData.GetPlayBackList();
            String header = (sender as MenuItem).Header.ToString();

            if ("删除" == header)
            {
                ContextMenu menu = (sender as MenuItem).Parent as ContextMenu;
                // The row to delete is found as the grid that owns the menu whose item was
                // clicked.
                Grid deleteGrid = menu.Owner as Grid;

                int index = -1;
                int count = hsList.Items.Count;
                for (int i = 0; i < count; i++)
                {
                    if (hsList.Items[i] == deleteGrid)
                    {
                        index = i;
                    }
                }
                hsList.Items.Remove(deleteGrid);
                hsList.UpdateLayout();
                
                // Uses the reverse mapping from OnNavigatedTo, with count taken before the
                // removal. With 3 rows, deleting row 0 removes RecordList[2], and deleting row 2
                // removes RecordList[0].
                PlayList.RecordList.RemoveAt(count - 1 - index);
                
            }
            else
            {
                StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.ClearPlayHistory);
                hsList.Items.Clear();
                PlayList.RecordList.Clear();
            }

            NoPlayHistoryTip.Visibility = (hsList.Items.Count > 0) ? Visibility.Collapsed : Visibility.Visible;

            IsContextMenuOpened = false;
        }

        /// <summary>
        /// Plays the tapped history entry. Nothing happens when no row is selected, because
        /// SelectedIndex is then -1, or when the list is empty.
        /// </summary>
        private void OnHsListTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            int index = hsList.SelectedIndex ; //当前按下的index
            int itemsCount = hsList.Items.Count;

            if (index < 0 || itemsCount <= 0)
            {
                return;
            }

            // Row index is turned into record index. With 3 rows, tapping row 0 gives "2" and
            // tapping row 2 gives "0"; PlayBackPage receives this record index.
            string indexStr = (itemsCount - 1 - index).ToString();

            //使用新的回放列表
            PlayRecord PlayList = AppGlobalData.GetPlayBackList();
            string localPath = AppGlobalData.GetLocalMediaFilePath(PlayList.RecordList[Convert.ToInt32(indexStr)].hashid);
            // Offline playback is allowed only when the record's media has a local file path.
            if (StatData.IsNetworkAvailable == false && string.IsNullOrEmpty(localPath))
            {
               MessageBox.Show("没有可用的网络连接, 请检查您的网络设置", "星影 - 提示", MessageBoxButton.OK);
               return;
            }

            // Tells the playback page that this is not local media and that the history record
            // should be kept.
            AppGlobalData.Instance.PlayPageParameters.IsLocalMedia = false;
            AppGlobalData.Instance.PlayPageParameters.KeepHistoryRecord = true;

            this.NavigationService.Navigate(new Uri("/UI/PlayBackPage.xaml?index=" + indexStr, UriKind.Relative));
        }
        #endregion play history

        /// <summary>
        /// Pins a Start tile for the channel named by the clicked item's Tag; each channel has its
        /// own title and image. Unknown tags do nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

            MenuItem menuItem = sender as MenuItem;
            switch (menuItem.Tag.ToString())
            {
                case "movie":
                    PinToStart("星影电影", "/Images/movie.png", "星影", "/Images/Background.png", "/UI/TileToChannelPage.xaml?channel=movie");
                    break;
                case "tv":
                    PinToStart("星影电视剧", "/Images/tv.png", "星影", "/Images/Background.png", "/UI/TileToChannelPage.xaml?channel=tv");
                    break;
                case "cartoon":
                    PinToStart("星影动漫", "/Images/cartoon.png", "星影", "/Images/Background.png", "/UI/TileToChannelPage.xaml?channel=cartoon");
                    break;
                case "variety":
                    PinToStart("星影综艺", "/Images/variety.png", "星影", "/Images/Background.png", "/UI/TileToChannelPage.xaml?channel=variety");
                    break;
                case "entertainments":
                    PinToStart("星影娱乐", "/Images/entertainment.png", "星影", "/Images/Background.png", "/UI/TileToChannelPage.xaml?channel=entertainments");
                    break;
                case "sport":
                    PinToStart("星影五星体育", "/Images/sport.png", "星影", "/Images/Background.png", "/UI/TileToChannelPage.xaml?channel=sport");
                    break;
                case "ranking":
                    // Unlike the channel tiles, the ranking tile passes a ranking key instead of a
                    // channel key.
                    PinToStart("星影榜", "/Images/ranking.png", "星影", "/Images/Background.png", "/UI/TileToChannelPage.xaml?ranking=ranking");
                    break;
                default:
                    break;
            }
        }

        private void OnDownloadManagementControlLoaded(object sender, RoutedEventArgs e)
        {
            DownloadManagementControl dmc = (DownloadManagementControl)sender;
            // The control receives this page, which gives it access to page members such as
            // IsContextMenuOpened.
            dmc.Initialize(this);
        }

        /// <summary>
        /// Builds a standard tile with the given front and back titles and images, a zero count and
        /// empty back content, and creates it pointing at the given relative page URI.
        /// </summary>
        public static void PinToStart(string title, string image, string backTitle, string backImage, string uri)
        {
            var data = new StandardTileData
            {
                BackgroundImage = new Uri(image, UriKind.Relative),
                Title = title,
                Count = 0,
                BackTitle = backTitle,
                BackContent = string.Empty,
                BackBackgroundImage = new Uri(backImage, UriKind.Relative)
            };

            ShellTile.Create(new Uri(uri, UriKind.Relative), data);
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Context menus declared in the XAML use this handler to set the same flag as the
            // history-row menus.
            IsContextMenuOpened = true;
        }

        private void OnPanoramaSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PanoramaItem pi = MainPanorama.SelectedItem as PanoramaItem;
            // The item's name is read on the UI thread before queuing, so the pool thread only
            // works with a string and never touches the panorama.
            String panaName = pi.Name;
            // Reporting runs on a thread-pool thread, so it does not hold up the selection change.
            // Panorama items other than the three named here are not reported.
            ThreadPool.QueueUserWorkItem(state => 
            {
                if (panaName == "SearchItem")
                {
                    StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.SearchPage);

                }
                else if (panaName == "DownloadItem")
                {
                    StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.DownloadPage);
                }
                else if (panaName == "HistoryItem")
                {
                    StatData.AppStat.ReportButtonClick((int)UserBehaviorButton.PlayHistory);
                }
            });
        }
    }

}
