/*
 * Shows one media item's details on a pivot page and starts playback or downloads from it.
 * Navigate stores the media id in the shared AppGlobalData parameters and resets the report flags.
 * OnNavigatedTo fetches the detail unless the model is already ready, and OnDetailFetchCompleted
 * loads the result into the model, adjusts headers, reports the browse once and refreshes the
 * application bar. For a movie, play and download act at once; for other media they switch to the
 * episode item, where EpisodeTapHandler does the work. Comment and picture lists are built when
 * their items are first shown, and episode lists grow on flicks near their end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Galrinia.WebInterface;
using Galrinia.WebInterface.Interfaces;
using Galrinia.Caches;
using Galrinia.Contents;
using Galrinia.Controls;
using Galrinia.Download;
using Galrinia.Report;
using Galrinia.Utilities;


namespace Galrinia.UI
{
    public partial class MediaDetailPage : PhoneApplicationPage, IForegroundPage
    {
        /// <summary>
        /// Last pivot index the movie layout settled on, 0 or 2; OnPivotSelectionChanged reads it
        /// to tell which way the user moved across the episode item.
        /// </summary>
        private int pivotItemSelected = 0;

        /// <summary>
        /// Copied from the fetched result; until a detail arrives it stays false and no pivot item
        /// is skipped.
        /// </summary>
        private bool isMovie = false;

        private MediaDetailPageModel _model;

        private CommentModel _commentModel;

        private PictureModel _pictureModel;

        /// <summary>
        /// Created once in the constructor with its completion handler attached, used by
        /// OnNavigatedTo to fetch and passed to SafeIoCancel in OnNavigatedFrom.
        /// </summary>
        private IMediaDetailFetch _client;

         /// <summary>
         /// Lock object held by LoadNextEpisodes while it measures the scroll viewer and asks the
         /// pickers for more items.
         /// </summary>
         private object syncObject = new object();

        /// <summary>            
        /// Is current page foreground page.  
        /// </summary>            
        public bool IsForegroundPage { get; set; }

        /// <summary>
        /// current parameters.
        /// </summary>
        public MediaDetailPageParameters Parameters
        {
            get
            {
                // Held by the app-wide AppGlobalData instance rather than by the page, so whatever
                // Navigate stored is what this page reads.
                return AppGlobalData.Instance.MediaDetailPageParameters;
            }
        }

        /// <summary>
        /// Accessor to MediaId property of parameters.
        /// </summary>
        public string MediaId
        {
            get { return Parameters.MediaId; }
            set { Parameters.MediaId = value; }
        }

        /// <summary>
        /// Enter this page via navigate mode.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="mid"></param>
        public static void Navigate(PhoneApplicationPage page, string mid)
        {
            // Both report flags are reset here, so each Navigate call allows one browse report and
            // one playback report for the new media id.
            var parameters    = AppGlobalData.Instance.MediaDetailPageParameters;
            parameters.MediaId           = string.Copy(mid);
            parameters.VodBrowseReported = false;
            parameters.VodPlaybackReported = false;

            page.NavigationService.Navigate(new Uri(@"/UI/MediaDetailPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Accessor to Model property of UI.
        /// </summary>
        public MediaDetailPageModel Model
        {
            get
            {
                // Created on first access, so Model returns an object even before any detail
                // arrives; its Ready property tells whether data has loaded.
                if (_model == null)
                {
                    _model = new MediaDetailPageModel();
                }

                return _model;
            }
        }

        /// <summary>
        /// Accessor to CommentModel property of UI.
        /// </summary>
        public CommentModel CommentModel
        {
            get
            {
                if (_commentModel == null)
                {
                    _commentModel = new CommentModel();
                }

                return _commentModel;
            }
        }

        /// <summary>
        /// Accessor to PictureModel property of UI.
        /// </summary>
        public PictureModel PictureModel
        {
            get
            {
                if (_pictureModel == null)
                {
                    _pictureModel = new PictureModel();
                }

                return _pictureModel;
            }
        }

        /// <summary>
        /// Playing information.
        /// </summary>
        public MediaPlayingInfo Playing { get { return _model.Data.pinfos; } }

        /// <summary>
        /// Constructor of MediaDetailPage.
        /// </summary>
        public MediaDetailPage()
        {
            InitializeComponent();

            // The handler is attached once here; every later FetchMediaDetail on this client
            // completes through OnDetailFetchCompleted.
            _client = new MediaDetailCacheClient();
            _client.MediaDetailFetchCompleted += OnDetailFetchCompleted;
        }

        /// <summary>
        /// Data fetch complete handler.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="result"></param>
        private void OnDetailFetchCompleted(GalriniaClient client, MediaDetailRequestResult result)
        {
            // Report
            StatData.AppStat.ReportResponseMediaDetail(client);

            // Error handle
            if (RequestResult.IsBadRequestResult(result))
            {
                // On a bad result the indicator is cleared, the failure handled and the page left;
                // the return keeps the model and application bar untouched.
                UIHelper.SetProgressIndicator(this, null);
                UIHelper.HandleFetchFailure(client, result, this);
                UIHelper.SafeGoBack(this);

                return;
            }
            else
            {
                // A good result replaces the model data, and the model raises change notifications
                // for its bound properties.
                Model.Update(result);
            }

            // Shows the bar only when the detail item is current; UpdateApplicationBar below sets
            // visibility again from Model.Ready.
            if (Pivot.SelectedIndex == 0)
            {
                ApplicationBar.IsVisible = true;
            }

            // Update UI.
            this.isMovie = result.data.IsMovie;
            // Movies have no episode section, so the episode header margin is zeroed and the
            // detail header gets a top margin of 3.
            if (this.isMovie)
            {
                //change "Text Margin" as we don't need to know "剧集" area.
                this.episodeItemHeader.Margin = new Thickness(0,0,0,0);
                this.detailItemHeader.Margin = new Thickness(0,3,0,0);
            }
            // Browse is reported at most once per Navigate call, even if the detail is fetched
            // again, because the flag lives in the shared parameters until Navigate resets it.
            if (!Parameters.VodBrowseReported)
            {
                App.Instance.Stat.ReportVod(
                    AppGlobalData.Instance.ChannelPageParameters.Channel,
                    MediaId,
                    0
                );
                Parameters.VodBrowseReported = true;
            }

            UpdateApplicationBar();

            this.UpdateLayout();

            // Clears the indicator set in OnNavigatedTo only after the layout has been updated.
            UIHelper.SetProgressIndicator(this, null);
        }

        /// <summary>
        /// Called when page is navigated.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            IsForegroundPage = true;
            // A ready model means this page instance already holds a detail, so a later navigation
            // to it sends no new request and leaves the bar as it was.
            if (!Model.Ready)
            {
                // The bar is hidden while loading so play and download cannot be pressed before
                // data exists; OnDetailFetchCompleted shows it again.
                ApplicationBar.IsVisible = false;
                UIHelper.SetProgressIndicator(this, "数据加载中, 请稍等...");

                // MediaId comes from the shared parameters that Navigate filled in.
                this._client.FetchMediaDetail(new MediaDetailRequestArgs(MediaId));
            }

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Initialize comemnts.
        /// </summary>
        /// <param name="id"></param>
        private void InitializeComments(string id)
        {
            // Builds a fresh source for this media id; the view's source is set to null and
            // scrolled to the top before the new one is assigned, so the new source starts from
            // the top.
            var args = new MediaCommentsRequestArgs(id, 1, 10);

            var commentModel = new CommentModel();
            commentModel.Id = args.Id;
            commentModel.PageSize = args.PageSize;
            commentModel.ContentSource = new CommentContentSource(args);

            this.commentContentView.ContentSource = null;
            this.commentContentView.ScrollViewer.ScrollToVerticalOffset(0);
            this.commentContentView.ContentSource = commentModel.ContentSource;
        }

        /// <summary>
        /// Initialize pictures.
        /// </summary>
        /// <param name="id"></param>
        private void InitializePictures(string id)
        {
            // Same sequence as InitializeComments, but the picture view is reset to its left edge
            // with a horizontal offset.
            var args = new MediaPictureRequestArgs(id, 1, 10);

            var pictureModel = new PictureModel();
            pictureModel.Id = id;
            pictureModel.PageSize = args.PageSize;
            pictureModel.ContentSource = new PictureContentSource(args);

            this.pictureContentView.ContentSource = null;
            this.pictureContentView.ScrollViewer.ScrollToHorizontalOffset(0);
            this.pictureContentView.ContentSource = pictureModel.ContentSource;
        }

        /// <summary>
        /// Called when page is navigated from.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // IsForegroundPage mirrors navigation: true from OnNavigatedTo, false here.
            IsForegroundPage = false;

            // Done on every navigation away; OnNavigatedTo requests again only if the model is
            // still not ready.
            GalriniaClient.SafeIoCancel(_client);

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Called when play button is clicked.
        /// </summary>
        private void PlayCommandHandler()
        {
            // Until the detail has loaded, play only shows a wait message.
            if (Model == null || Model.Ready == false)
            {
                MessageBox.Show("数据读取中, 请稍等...", "星影 - 提示", MessageBoxButton.OK);
                return;
            }

            if (Model.Data.IsMovie)
            {
                // A movie is played as a one-item episode list: index 0, the movie entry from the
                // play info, its title as uinfo, step +1, not local, with history kept.
                var parameters              = AppGlobalData.Instance.PlayPageParameters;
                parameters.EpisodeList      = new MediaEpisodeList();
                parameters.EpisodeList.fsps = new List<MediaEpisode>();
                parameters.EpisodeList.fsps.Add(Playing.Movie);
                parameters.EpisodeList.uinfo = Model.TextTitle;    // set video title.
                parameters.InitialEpisode   = 0;
                parameters.IsLocalMedia     = false;
                parameters.KeepHistoryRecord = true;
                parameters.Step             = +1;
                // Playback is reported at most once per Navigate call; EpisodeTapHandler checks
                // and sets the same flag.
                if (!Parameters.VodPlaybackReported)
                {
                    App.Instance.Stat.ReportVod("movie", Playing.Movie.mid, 1);
                    Parameters.VodPlaybackReported = true;
                }

                StatData.AppStat.ReportMediaCategory(Playing.Movie.mid, Playing.Movie.hashid, 
                                                     MediaCategoryReport.ActionType.Play, string.Empty);
            }
            else
            {
                // Non-movie media switch to the episode item in PlayMode and return without
                // navigating; the later episode tap starts playback.
                GotoEpisodePanel(EpisodePickerMode.PlayMode);
                return;
            }

            // Reached only on the movie path; the episode path does the same in EpisodeTapHandler.
            MediaHubHelper.GetInstance().UpdateRecentPlay(Model.PosterPicture, MediaId);
            NavigationService.Navigate(new Uri(@"/UI/PlaybackPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Play button click handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAppBarPlayClicked(object sender, EventArgs e)
        {
            PlayCommandHandler();
        }

        /// <summary>
        /// Download button click handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAppBarDownloadClicked(object sender, EventArgs e)
        {
            StatData.AppStat.ReportButtonClick(16);
            if (Model == null || Model.Ready == false)
            {
                MessageBox.Show("数据读取中, 请稍等...", "星影 - 提示", MessageBoxButton.OK);
                return;
            }

            if (Model.Data.IsMovie)
            {
                // For a movie the download is queued directly; a false result leaves stats and the
                // bar unchanged.
                var result = false;
                var args = UIHelper.PrepareDownload(Playing.Movie);
                args.mtype = Model.Data.mtype;
                result = DownloadManager.Instance.NewDownload(args);

                if (result)
                {
                    App.Instance.Stat.ReportDownload(args.mid, args.hash);
                    StatData.AppStat.ReportMediaCategory(args.mid, args.hash, MediaCategoryReport.ActionType.Download, string.Empty);
                    // Re-reads IsDownloadButtonAvailable, which checks the download manager for
                    // the movie's hash.
                    UpdateApplicationBar();
                }
            }
            else
            {
                GotoEpisodePanel(EpisodePickerMode.DownloadMode);
            }
        }

        /// <summary>
        /// Event handler for TV episode button clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTVEpisodeTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // TV episodes are played with step +1.
            EpisodeTapHandler(sender, +1);
        }

        /// <summary>
        /// Event handler for Variety episode button clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVarietyEpisodeTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Variety episodes are played with step -1, the opposite direction to TV.
            EpisodeTapHandler(sender, -1);
        }

        /// <summary>
        /// Event handler for back button pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Back from the episode, comment or picture item returns to the detail item and
            // cancels the page navigation; only from the detail item does Back leave the page.
            if (Pivot.SelectedIndex != 0)
            {
                Pivot.SelectedIndex = 0;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Episode click handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="nextEpisodeStep"></param>
        private void EpisodeTapHandler(object sender, int nextEpisodeStep)
        {
            // The tapped element's DataContext must be an EpisodePickerItemModel; a null or
            // unavailable item is ignored, which also blocks a second download of an item already
            // queued.
            var data = (sender as FrameworkElement).DataContext as EpisodePickerItemModel;
            if (data == null || !data.IsAvailable)
            {
                return;
            }

            PlayPageParameters parameters;
            switch (Model.EpisodePickerMode)
            {
                case EpisodePickerMode.PlayMode:
                    parameters = AppGlobalData.Instance.PlayPageParameters;

                    parameters.EpisodeList      = data.List;
                    // Item Index is one-based and InitialEpisode zero-based: tapping episode 3
                    // starts playback at index 2.
                    parameters.InitialEpisode   = data.Index - 1;
                    parameters.Step             = nextEpisodeStep;
                    parameters.IsLocalMedia     = false;
                    parameters.KeepHistoryRecord = true;
                    if (!Parameters.VodPlaybackReported)
                    {
                        App.Instance.Stat.ReportVod(
                            AppGlobalData.Instance.ChannelPageParameters.Channel,
                            data.EpisodeData.mid, 1
                        );
                        Parameters.VodPlaybackReported = true;
                    }

                    StatData.AppStat.ReportMediaCategory(data.EpisodeData.mid, data.EpisodeData.hashid,
                                MediaCategoryReport.ActionType.Play, string.Empty);
                    MediaHubHelper.GetInstance().UpdateRecentPlay(Model.PosterPicture, MediaId);
                    NavigationService.Navigate(new Uri(@"/UI/PlaybackPage.xaml", UriKind.Relative));
                    break;

                // Any mode other than PlayMode downloads. The one-based index goes into
                // currentEpisode, and on success the item is marked unavailable and InitialEpisode
                // is set to index - 1 in the shared play parameters.
                default:
                    var args = UIHelper.PrepareDownload(data.EpisodeData);
                    args.currentEpisode = data.Index; //add for indexing.
                    args.mtype = Model.Data.mtype;
                    var result = DownloadManager.Instance.NewDownload(args);
                    if (result)
                    {
                        data.IsAvailable = false;

                        parameters = AppGlobalData.Instance.PlayPageParameters;
                        parameters.InitialEpisode = data.Index - 1;
                        App.Instance.Stat.ReportDownload(args.mid, args.hash);
                        StatData.AppStat.ReportMediaCategory(args.mid, args.hash,
                                     MediaCategoryReport.ActionType.Download, string.Empty);
                    }

                    break;
            }
        }


        /// <summary>
        /// Handler that listen to "touch down" event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnElementPressed(object sender, ManipulationStartedEventArgs e)
        {
            UIHelper.ElementPressedEffect(sender, e);
        }

        /// <summary>
        /// Handler that listen to "touch up" event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnElementReleased(object sender, ManipulationCompletedEventArgs e)
        {
            UIHelper.ElementReleasedEffect(sender, e);
        }

        /// <summary>
        /// Event handler for pivot "selection changed" event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPivotSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the detail is not loaded, the pivot is held on the detail item whenever the
            // title text is non-empty.
            if (!Model.Ready               &&
                this.TextTitle.Text != string.Empty)
            {
                this.Pivot.SelectedIndex = 0;
                return;
            }

            // For a movie the episode item is skipped: moving onto it from detail (0) jumps to
            // comments (2), and from comments (2) jumps back to detail (0); landing on detail or
            // comments directly just records the index.
            if (this.isMovie)
            {
                if (this.Pivot.SelectedItem == this.episodeItem && pivotItemSelected == 0)
                {
                    this.Pivot.SelectedIndex = 2;
                    pivotItemSelected = 2;
                }
                else if (this.Pivot.SelectedItem == this.episodeItem && pivotItemSelected == 2)
                {
                    this.Pivot.SelectedIndex = 0;
                    pivotItemSelected = 0;
                }
                if (this.Pivot.SelectedItem == this.detailItem)
                {
                    pivotItemSelected = 0;
                }
                if (this.Pivot.SelectedItem == this.commentItem)
                {
                    pivotItemSelected = 2;
                }
            }
            // The bar shows only on the detail item.
            ApplicationBar.IsVisible = (Pivot.SelectedIndex == 0);

            // Comments load when their item is shown and the view holds no items. The source is
            // built once, with page size 10, and the click report runs on the thread pool;
            // LoadHomePage runs on every visit that finds the view empty.
            if (Pivot.SelectedItem == commentItem)
            {
                if (commentContentView.ItemCount == 0)
                {
                    if (commentContentView.ContentSource == null)
                    {
                        commentContentView.PageSize = 10;
                        InitializeComments(MediaId);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(state => 
                        { StatData.AppStat.ReportContentClick("3", MediaId); }));
                    }
                    commentContentView.LoadHomePage();
                }
            }

            // Pictures follow the same pattern as comments, with a page size of 24.
            if (Pivot.SelectedItem == pictureItem)
            {
                if (pictureContentView.ItemCount == 0)
                {
                    if (pictureContentView.ContentSource == null)
                    {
                        pictureContentView.PageSize = 24;
                        InitializePictures(MediaId);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(state => 
                        { StatData.AppStat.ReportContentClick("4", MediaId); }));
                    }
                    pictureContentView.LoadHomePage();
                }
            }
        }

        /// <summary>
        /// Update application bar buttons' states.
        /// </summary>
        private void UpdateApplicationBar()
        {
            // Hidden until a detail has loaded.
            ApplicationBar.IsVisible = Model.Ready;

            // Index 1 of the bar's buttons is treated as the download button, so the bar's button
            // order must keep it there; a movie already in the download manager disables it, while
            // non-movie media always leave it enabled.
            var dlbtn = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
            dlbtn.IsEnabled = Model.IsDownloadButtonAvailable;      // Download button available if Ready.
        }

        /// <summary>
        /// Enter episode pivot item panel for playing (or downloading).
        /// </summary>
        /// <param name="mode"></param>
        private void GotoEpisodePanel(EpisodePickerMode mode)
        {
            // The mode is stored first so EpisodeTapHandler reads it on the next tap; if the
            // episode item is already shown, only the mode changes and the bar visibility is left
            // alone.
            Model.EpisodePickerMode = mode;
            if (Pivot.SelectedIndex != 1)
            {
                Pivot.SelectedIndex     = 1;
                ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Event handler for tapping picture.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPictureTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Passes the tapped picture's large source, the view's whole collection, the source
            // length and the media id through shared parameters, then navigates with the root
            // frame.
            var vm = (sender as FrameworkElement).DataContext as MediaPictureViewModel;
            AppGlobalData.Instance.PictureBrowserPageParameters.CurrentSource = vm.LargePic;
            AppGlobalData.Instance.PictureBrowserPageParameters.CurrentCollection = pictureContentView.Collection;
            AppGlobalData.Instance.PictureBrowserPageParameters.CollectionLength = pictureContentView.ContentSource.Length;
            AppGlobalData.Instance.PictureBrowserPageParameters.Id = MediaId;

            (Application.Current as App).RootFrame.Navigate(new Uri(@"/UI/PictureBrowserPage.xaml", UriKind.Relative));
        }

        private void OnContentRequestCompleted(object sender, ContentRequestCompletedArgs e)
        {
            // Clears the indicator when a content view request finishes, then lets UIHelper handle
            // the outcome.
            UIHelper.SetProgressIndicator(this, null);
            UIHelper.HandleContentRequestComplete(this, sender, e);
        }

        private void OnBeginContentRequest(object sender, ContentRequestArgs e)
        {
            // Shown while a content view request runs.
            UIHelper.SetProgressIndicator(this, "数据加载中, 请稍等...");
        }

        private void LoadNextEpisodes()
        {
            lock (this.syncObject)
            {
                // Loads more when less than three viewport heights of content remain below the
                // offset: extent 3000, offset 1500 and viewport 600 give 1500 < 1800, so all four
                // pickers load their next items.
                double height = this.episodesScrollViewer.ExtentHeight;
                double offset = this.episodesScrollViewer.VerticalOffset;
                double viewport = this.episodesScrollViewer.ViewportHeight * 3;
                if ((height - offset) < viewport)
                {
                    this.tv_NeutralEpisodePicker.LoadNextItemsSource();
                    this.tv_ZhCNEpisodePicker.LoadNextItemsSource();
                    this.tv_ZhHKEpisodePicker.LoadNextItemsSource();
                    this.VarietyEpisodePicker.LoadNextItemsSource();
                }
            }
        }

        private void OnEpisodeScrollViewerFlick(object sender, FlickGestureEventArgs e)
        {
            // Only flicks with an angle strictly between 225 and 315 degrees, a 90-degree cone
            // around 270, trigger loading.
            if (e.Angle > (180 + 45) && e.Angle < (360 - 45))
            {
                LoadNextEpisodes();
            }
        }

        private void PictureItemOpened(object sender, RoutedEventArgs e)
        {
            // Fades the opened image to full opacity over half a second.
            PlayOpacityAnimation(sender as Image);
        }

        /// <summary>
        /// Create animation.
        /// </summary>
        /// <param name="obj">Opacity of target object will change.</param>
        /// <param name="timespan"></param>
        /// <param name="to">Opacity value we will set.</param>
        /// <returns></returns>
        private static DoubleAnimation Create(DependencyObject obj, double timespan, 
                                       double to, PropertyPath property)
        {
            // Animates the given property from its current value to the target over timespan
            // seconds; if any step throws, an untargeted empty animation is returned instead.
            try
            {
                DoubleAnimation animation = new DoubleAnimation();
                animation.Duration = TimeSpan.FromSeconds(timespan);
                Storyboard.SetTarget(animation, obj);
                Storyboard.SetTargetProperty(animation, property);
                animation.To = to;
                return animation;
            }
            catch (Exception)
            {
                return new DoubleAnimation();
            }
        }
        private void CommentGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Replays the fade-in each time the comment grid's size changes.
            PlayOpacityAnimation(sender as Grid);
        }

        private static void PlayOpacityAnimation(UIElement element)
        {
            // A new storyboard is made and started on each call, always with a 0.5 second duration
            // and a target opacity of 1.0.
            Storyboard storyBoard = new Storyboard();
            storyBoard.Children.Add(Create(element, 0.5, 1.0, new PropertyPath(UIElement.OpacityProperty)));
            storyBoard.Begin();
        }
    }
}
