using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.IO;
using System.IO.IsolatedStorage;
using Galrinia;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Threading;
using Galrinia.Caches;
using Galrinia.Report;
using static Galrinia.Report.FirstBuffering;
using Galrinia.Controls;
using Galrinia.Utilities;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using Galrinia.WebInterface;
using System.Windows.Threading;
using System.ComponentModel;
using MediaUtilities.Mp4Utilities.Mp4Process;
using Microsoft.Phone.Net.NetworkInformation;

namespace Galrinia.UI
{
    public partial class PlaybackPage : PhoneApplicationPage, IExceptionHandlePage
    {
        #region members

        /// <summary>
        /// Set when an existing page instance is shown again; OnMediaBufferingEnded then skips
        /// reporting the next stuck buffering round and clears the flag.
        /// </summary>
        private bool _isReactived = false;
        /// <summary>
        /// True while a new episode is loading; the first completed download then disposes any
        /// earlier stream source, so header collection starts from an empty state.
        /// </summary>
        private bool _IsNewProgStart = true;
        /// <summary>
        /// True only while OnRendering runs, so slider changes made by the timeline update are not
        /// taken as user seeks in OnSlidTimeChanged.
        /// </summary>
        private bool _bUpdatingTimeline = false;
        /// <summary>
        /// True from construction until the first ResetPropertys. It separates the first visit from
        /// a return, turns AutoPlay on, and keeps the control bars hidden after buffering ends.
        /// </summary>
        private bool _bNewPage = false;
        /// <summary>
        /// Becomes true once the first buffering of the current episode has been reported, whether
        /// it succeeded or failed. It decides between first and later buffering reports and between
        /// first-buffering and playback-failure reports; OnMediaEnded clears it for each new
        /// episode.
        /// </summary>
        private bool _bFirstBuffered = false;
        /// <summary>
        /// Makes OnBuffering call OnMediaBufferingStarted once per buffering round;
        /// OnMediaBufferingEnded clears it.
        /// </summary>
        private bool _bEachTimeStartBuffered = false;
        /// <summary>
        /// Set by StartDraging so that the next finished buffering round is reported as drag
        /// buffering; it is cleared after each reported round.
        /// </summary>
        private bool _bIsDragBuf = false;
        /// <summary>
        /// Lets the back-key timing report run once per visit; SetSleepBackParam clears it on
        /// return.
        /// </summary>
        private bool _hasTapPressKey = false;
        /// <summary>
        /// Tracks whether a tap has shown the title, button and volume panels, so the next tap
        /// hides them.
        /// </summary>
        private bool _bPlayBarsVisiable = false;
        /// <summary>
        /// Limits the load-timeout prompt to once per LoadVideo call.
        /// </summary>
        private bool _timeOutPoped = false;

        /// <summary>
        /// Records how the page was reached. A history page with no URL falls back to a detail
        /// lookup, and a wake-up turns the timeout check on at load.
        /// </summary>
        private PageType _pageType;

        /// <summary>
        /// Holds the last touch as seconds within the hour (minute * 60 + second, range 0..3599).
        /// The start value 3660 lies outside that range and marks "not touched yet", which
        /// OnRendering tests.
        /// </summary>
        private int _lastTapTime = 60 * 61;
        /// <summary>
        /// Index of the playing episode in _mediaList. It stays -1 until set, and OnMediaEnded
        /// advances it by Step.
        /// </summary>
        private int _iCurrentEps = -1;
        /// <summary>
        /// Counts rendered frames in which the position did not change since the previous frame.
        /// When it passes 100, the stream source is flagged as stuck and the count restarts.
        /// </summary>
        private int stuckTimes = 0;
        /// <summary>
        /// Number of bytes the movie header needs, learned from the first downloaded chunk; 0 means
        /// not known yet.
        /// </summary>
        private long headerLength = 0;
        /// <summary>
        /// Added to the download fraction after a seek past the downloaded region, so the download
        /// bar starts at the seek point.
        /// </summary>
        private double _offsetDownloadPosition = 0d;
        /// <summary>
        /// Downloaded fraction of the file, recomputed on each frame; it is 1 once the download is
        /// complete.
        /// </summary>
        private double _downloadProgress;

        /// <summary>
        /// Time the page instance was first shown; it is stored as the play date in history
        /// records.
        /// </summary>
        private string _strDate;
        /// <summary>
        /// Resume position text in the PlayPosition format, from a history record or saved state.
        /// Null means playback starts from zero.
        /// </summary>
        private string _strSeekPosition = null;

        /// <summary>
        /// Gathers the first bytes of the file until the whole movie header is present.
        /// </summary>
        private MemoryStream _headerStream = null;
        /// <summary>
        /// Local file stream handed to the MediaElement; it is kept open while the element reads
        /// from it.
        /// </summary>
        private IsolatedStorageFileStream _localStream = null;

        /// <summary>
        /// Timing and position numbers for buffering and play reports. It is replaced for each new
        /// episode and re-initialised after each buffering report.
        /// </summary>
        private BufferingArgus _bufArgus = new BufferingArgus();
        private MediaEpisode _mediaEpisode = null;
        /// <summary>
        /// Runs the ranged HTTP downloads; its completion and timeout events are hooked in the
        /// constructor.
        /// </summary>
        private ReqWebMediaData _mediaRequest = new ReqWebMediaData();

        /// <summary>
        /// Set at the end of OnNavigatedTo and reset in ResetPropertys. The back-key handler waits
        /// on it, and NavBackFun only tests it without waiting.
        /// </summary>
        private ManualResetEvent NavToFinishiedEvent = new ManualResetEvent(false);

        //for history fallback playing
        private bool _needGetMpurl = false;
        /// <summary>
        /// _needGetMpurl is set when a history record has no usable URL and a detail fetch must
        /// supply mpurl. _hadGottenMpurl marks that the detail fetch has returned, so a later
        /// missing URL fails instead of waiting.
        /// </summary>
        private bool _hadGottenMpurl = false;

        /// <summary>
        /// Resume position parsed from _strSeekPosition and applied in OnMediaOpened.
        /// </summary>
        private TimeSpan _seekSpan;
        /// <summary>
        /// Media duration taken in OnMediaOpened. While it is zero, OnRendering skips all timeline
        /// work.
        /// </summary>
        private TimeSpan _totalSpan;

        /// <summary>
        /// View model saved into the page State when leaving forward and read back on return; it
        /// carries PlayerPosition and IsLocalMedia.
        /// </summary>
        private ContractState _viewModel;

        /// <summary>
        /// Episodes available for auto-advance. When it is null, the end of the media simply
        /// navigates back.
        /// </summary>
        private List<MediaEpisode> _mediaList = null;
        
        /// <summary>
        /// Comes from AppGlobalData on a fresh launch and is a new object for history playback; it
        /// supplies Step and IsLocalMedia.
        /// </summary>
        private PlayPageParameters _playParameters;

        private BufferingType _bufferType = BufferingType.FIRSTBUFFERING;

        /// <summary>
        /// Stays null until the header is complete. On leave it is put to sleep if first buffering
        /// was done, and on return it is replaced by a copy.
        /// </summary>
        private Mp4MediaStreamSource _mediaStreamSource = null;

        #endregion

        #region constructor

        /// <summary>
        /// Restores volume and mute from AppSettings, picks the matching sound icon, and hooks the
        /// per-frame rendering and download events.
        /// </summary>
        public PlaybackPage()
        {
            InitializeComponent();
            FsSliderV.PlayValue = AppSettings.SoundVolume; 
            // Maps the slider value v in 0..1 to a volume of log10(v * 9 + 1): v = 0 gives 0, v =
            // 0.5 gives about 0.74 and v = 1 gives 1, so the volume rises fastest at the low end.
            this.mediaPlayer.Volume = Math.Log10 (FsSliderV.PlayValue*9+1);
            mediaPlayer.IsMuted = AppSettings.SoundMute;
            if (mediaPlayer.IsMuted)
            {
                ImgSound.Source = new BitmapImage(new Uri("../Images/Player/nosound.png", UriKind.Relative));
            }
            else
            {
                ImgSound.Source = new BitmapImage(new Uri("../Images/Player/sound.png", UriKind.Relative));
            }
            // Stays true until ResetPropertys, so only the first OnNavigatedTo takes the new-page
            // path.
            _bNewPage = true;
            _mediaEpisode = new MediaEpisode();

            //prepare the location updates and UI refresh.
            CompositionTarget.Rendering += OnRendering;

            // Each completed ranged download is handled by OnMediaRequestComplete, and load
            // timeouts are handled by OnPopTimeOutWindow.
            _mediaRequest.MediaRequestComplete += OnMediaRequestComplete;
            _mediaRequest.PopTimeOutWindow += OnPopTimeOutWindow;
        }

        #endregion

        #region public sector

        /// <summary>
        /// On the first visit it restores the view model and chooses between a history entry and
        /// the launch parameters. On later visits it restores the saved state as a wake-up. Every
        /// path then calls LoadVideo.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (_bNewPage)
            {
                RestoreDataContext();
                // Captured once per page instance, so every history write from this instance
                // carries the same play date.
                _strDate = PublicFuns.GetCurrentTimeEx();

                if (NavigationContext.QueryString.ContainsKey("index"))
                {
                    _pageType = PageType.HistoryPage;
                    this.SetHistoryPlayParam();
                }
                else
                {
                    _pageType = PageType.NewPage;
                    this.SetPlayParam();
                }
            }
            else
            {
                // Makes OnMediaBufferingEnded skip the first stuck-buffering report after the page
                // returns.
                _isReactived = true; 
                _pageType = PageType.WakeupPage;
                this.SetSleepBackParam();
            }

            this.LoadVideo(_mediaEpisode);
            base.OnNavigatedTo(e);

            // This releases the back-key handler's wait and lets NavBackFun leave the page.
            NavToFinishiedEvent.Set();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Leaving forward (to another page or out of the app) saves the view model for a later
            // return. Leaving back before first buffering has finished on streamed media is
            // reported as an exit during first buffering.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                // If no player position was recorded, the pending resume position is saved
                // instead, so a return still resumes there.
                if (string.IsNullOrEmpty(_viewModel.PlayerPosition) && !string.IsNullOrEmpty(_strSeekPosition))
                {
                    _viewModel.PlayerPosition = _strSeekPosition;
                }

                State["ViewModel"] = _viewModel;
            }
            else if(!_bFirstBuffered && !_playParameters.IsLocalMedia)
            {
                this.ReportFirstBuffingError(BufferStatusCode.ExitPlayBack);
            }
            if (_mediaStreamSource != null)
                _mediaStreamSource.MediaStoped = true;
            // History is written only when the global KeepHistoryRecord is set. Local media go to
            // the local record file and streamed media go to the history file.
            if (AppGlobalData.Instance.PlayPageParameters.KeepHistoryRecord
                && _playParameters != null)
            {
                if(_playParameters.IsLocalMedia)
                {
                    this.WriteToIsolatedStorage(AppSettings.PlaybackLocalFile);

                    // Stores the local flag in the view model; SetSleepBackParam reads it back on
                    // return.
                    _viewModel.IsLocalMedia = _playParameters.IsLocalMedia;
                }
                else
                {
                    this.WriteToIsolatedStorage(AppSettings.PlaybackHistoryFile);
                }
            }
            
            // A back navigation disposes the stream source; other navigations let ResetPropertys
            // keep it asleep if first buffering is done.
            ResetPropertys(e.NavigationMode == System.Windows.Navigation.NavigationMode.Back); 
        }

        /// <summary>
        /// Closes the first-buffering interval with the given code, position 0 and the current
        /// download speed, and sends the report. Setting _bFirstBuffered afterwards makes later
        /// failures be reported as playback failures.
        /// </summary>
        private void ReportFirstBuffingError(BufferStatusCode code)
        {
            _bufArgus.FirstBuffingStatusCode = code;
            _bufArgus.EndStuckDateTime = PublicFuns.GetMilliSecond(DateTime.Now);
            _bufArgus.BufferingDuration = _bufArgus.EndStuckDateTime - _bufArgus.StartStuckDateTime;
            _bufArgus.CurrentBufPosition = 0;

            // The speed is -1 when no request object exists.
            _bufArgus.DownloadRate = (_mediaRequest == null) ? -1 : _mediaRequest.GetDownloadSpeed();

            StatData.AppStat.ReportFirstBuffering(_mediaEpisode.hashid, _bufArgus.svrAddress,
                            _bufArgus.FirstBuffingStatusCode,
                            _bufArgus.CurrentBufPosition,
                            _bufArgus.BufferingDuration,
                            _bufArgus.DownloadRate);
            _bFirstBuffered = true;
        }

        /// <summary>
        /// Reports any exception as a first-buffering failure with the default code, even when
        /// first buffering already succeeded, and returns false.
        /// </summary>
        public bool HandleException(Exception e)
        {
            this.ReportFirstBuffingError(BufferStatusCode.DefaultError);

            return false;
        }

        #endregion

        #region event handle

        /// <summary>
        /// value is a fraction of the duration; for example, 0.25 of a 600 s video gives 150 s. The
        /// handler ignores changes made by OnRendering and media that cannot seek.
        /// </summary>
        private void OnSlidTimeChanged(object sender, double value)
        {
            if (false == _bUpdatingTimeline && mediaPlayer.CanSeek)
            {
                TimeSpan span = mediaPlayer.NaturalDuration.TimeSpan;
                int newPosition = (int)(span.TotalSeconds * value);

                //为了play到rendering 回调里面的drop逻辑，设置dropThedata
                if (newPosition == (int)span.TotalSeconds && span.TotalSeconds > 0)
                {
                    _mediaRequest.DropTheData = true;
                }
                // Streamed media are repositioned through the stream source, and the download bar
                // is shifted to the seek point.
                if (!_playParameters.IsLocalMedia)
                {
                    StartDraging(newPosition);

                    // The offset is the gap between the seek point and the real download fraction.
                    // For example, with downloaded 0.3 and seek 0.5 the offset is 0.2, so the bar
                    // shows 0.5 until more data arrives; a seek inside the downloaded part gives
                    // offset 0.
                    value = value > FsSlider.downValue ? value : FsSlider.downValue;
                    if (value - _downloadProgress > 0)
                    {
                        _offsetDownloadPosition = value - _downloadProgress;
                    }
                    else
                    {
                        _offsetDownloadPosition = 0d;
                    }
                }
                else
                {
                    // Local files seek directly on the element.
                    mediaPlayer.Position = TimeSpan.FromSeconds(newPosition);
                }
            }
        }

        /// <summary>
        /// Uses the same logarithmic mapping as the constructor.
        /// </summary>
        private void OnSlidVolumeChanged(object sender, double value)
        {
            this.mediaPlayer.Volume = Math.Log10(FsSliderV.PlayValue * 9 + 1);
        }

        private void OnMediaPlayerTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if(!_bPlayBarsVisiable)
            {
                Titlecanvas.Visibility = Visibility.Visible;    
                canvasButton.Visibility = Visibility.Visible;                
                VolumeCanvas.Visibility = Visibility.Visible;
                _bPlayBarsVisiable = true;
            }
            else
            {
                Titlecanvas.Visibility = Visibility.Collapsed;
                VolumeCanvas.Visibility = Visibility.Collapsed;
                canvasButton.Visibility = Visibility.Collapsed;
                _bPlayBarsVisiable = false;
            }
        }
                
        /// <summary>
        /// For local media it first sends a local-play report with a second argument of 0, where
        /// OnMediaOpened passes 1. All failures then go through mediaFailedResponse.
        /// </summary>
        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (this._playParameters.IsLocalMedia)
            {
                StatData.AppStat.ReportLocalPlay(100, 0);
            }

            mediaFailedResponse(e.ErrorException.Message);
        }

        /// <summary>
        /// Toggles between playing and paused; the icon shows the action the next press will take.
        /// </summary>
        private void OnImgPlayButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (mediaPlayer.CurrentState.Equals(System.Windows.Media.MediaElementState.Playing))
            {
                mediaPlayer.Pause();
                ImgPlay.Source = new BitmapImage(new Uri("../Images/Player/play.png", UriKind.Relative));
            }
            else
            {
                this.mediaPlayer.Play();
                ImgPlay.Source = new BitmapImage(new Uri("../Images/Player/stop.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Builds the target from the hours, the minutes and the seconds component minus 10, and
        /// TimeSpan carries a negative seconds value backward. For example, 01:02:05 becomes new
        /// TimeSpan(1, 2, -5) = 01:01:55. At 10 s or less the target is 00:00:00, and fractions of
        /// a second are dropped.
        /// </summary>
        private void OnImgBackButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int secBack = 0;

            if (mediaPlayer.Position.TotalSeconds > 10)
            {
                secBack = mediaPlayer.Position.Seconds - 10;
            }
            // When a stream source exists, the seek goes through StartDraging so the source and
            // the drag-buffering report follow it.
            if (_mediaStreamSource != null)
            {
                TimeSpan span = new TimeSpan(mediaPlayer.Position.Hours,
                                    mediaPlayer.Position.Minutes,
                                    secBack);
                this.StartDraging((int)span.TotalSeconds);
            }
            else
            {
                this.mediaPlayer.Position = new TimeSpan(mediaPlayer.Position.Hours,
                                                    mediaPlayer.Position.Minutes,
                                                    secBack);
            }
        }

        /// <summary>
        /// Adds 10 to the seconds component and lets TimeSpan carry the overflow; for example,
        /// 00:05:55 becomes new TimeSpan(0, 5, 65) = 00:06:05. Nothing here limits the target to
        /// the duration.
        /// </summary>
        private void OnImgFastButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int secFast = 0;

            secFast = mediaPlayer.Position.Seconds + 10;
            if (_mediaStreamSource != null)
            {
                TimeSpan span = new TimeSpan(mediaPlayer.Position.Hours,
                                    mediaPlayer.Position.Minutes,
                                    secFast);
                this.StartDraging((int)span.TotalSeconds);
            }
            else
            {
                this.mediaPlayer.Position = new TimeSpan(mediaPlayer.Position.Hours,
                                                    mediaPlayer.Position.Minutes,
                                                    secFast);
            }
        }

        private void OnImgSoundButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (mediaPlayer.IsMuted.Equals(false))
            {
                mediaPlayer.IsMuted = true;
                ImgSound.Source = new BitmapImage(new Uri("../Images/Player/nosound.png", UriKind.Relative));
            }
            else
            {
                mediaPlayer.IsMuted = false;
                ImgSound.Source = new BitmapImage(new Uri("../Images/Player/sound.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Records the last touch in seconds within the hour; OnRendering hides the control bars
        /// more than 5 s after it.
        /// </summary>
        private void OnApplicationPageMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DateTime now = DateTime.Now;
            _lastTapTime = now.Minute * 60 + now.Second;
        }

        private void OnApplicationTap(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            _lastTapTime = now.Minute * 60 + now.Second;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Creates the view model only once per instance. When the State holds any entry, it is
        /// expected to contain "ViewModel".
        /// </summary>
        private void RestoreDataContext()
        {
            if (_viewModel == null)
            {
                if (State.Count > 0)
                {
                    _viewModel = (ContractState)State["ViewModel"];
                }
                else
                {
                    _viewModel = new ContractState();
                }
            }

            DataContext = _viewModel;
        }
        
        /// <summary>
        /// Records the download position and the drag start in ms for the drag-buffering report. It
        /// then moves the stream source before the element, so both agree on the new position.
        /// </summary>
        private void StartDraging(int newPosition)
        {
            _bIsDragBuf = true;
            if (_mediaStreamSource != null)
                _bufArgus.CurrentDownPosition = (int)_mediaStreamSource.GetCurrentDownloadPosition().TotalMilliseconds;
            _bufArgus.DragStartPosition = Convert.ToInt32(mediaPlayer.Position.TotalMilliseconds);
            _mediaStreamSource.CurrentPosition = TimeSpan.FromSeconds(newPosition);
            this.mediaPlayer.Position = _mediaStreamSource.CurrentPosition;
        }

        /// <summary>
        /// Loads the history record at the query index into _mediaEpisode and starts a detail fetch
        /// on a background thread, which may later supply _mediaList and mpurl.
        /// </summary>
        private void SetHistoryPlayParam()
        {
            tbWait.Text = "跳转至上次观看位置…";

            if (_mediaList != null)
            {
                // Drops any list from an earlier launch, so that only the detail fetch can supply
                // the episode list.
                _mediaList.Clear();
                _mediaList = null;
            }

            int index = Int32.Parse(NavigationContext.QueryString["index"]);
            PlayRecord recordList = AppGlobalData.GetPlayBackList();
            SetPlayerParam(recordList.RecordList[index], index);
            _playParameters = new PlayPageParameters();
            _playParameters.Step = recordList.RecordList[index].EpsStep;
            // update default title here, in case playback history page forwarding maybe failed
            ProgName.Text = _mediaEpisode.medianame;
            // local history file
            if (recordList.RecordList[index].mediaType == RecordFileType.LOCAL)
            {
                // check if this file existed
                string localFile = AppGlobalData.GetLocalMediaFilePath(recordList.RecordList[index].hashid);
  
                // If the local file no longer exists, purl is cleared so GetPurl falls through to
                // the detail-fetch path.
                if (!string.IsNullOrEmpty(localFile))
                    _playParameters.IsLocalMedia = true;
                else
                    _mediaEpisode.purl = null;                
            }

            // do detail query here
            String mid = recordList.RecordList[index].mid;

            Thread HistoryPageThread = new Thread(new ParameterizedThreadStart(GetEpiDataThreadFun));
            HistoryPageThread.IsBackground = true;
            HistoryPageThread.Start(mid);
                        
            // Sets the current episode from the record itself, overriding the index that
            // SetPlayerParam may have used.
            _iCurrentEps = recordList.RecordList[index].EpsIndex;
        }

        /// <summary>
        /// Restores a returning page in a paused look and turns AutoPlay off, so OnMediaOpened
        /// pauses on open. The value 3660 marks "not touched". It also re-hooks the rendering and
        /// timeout handlers that ResetPropertys removed.
        /// </summary>
        private void SetSleepBackParam()
        {
            tbWait.Visibility = Visibility.Collapsed;
            progressBar.Visibility = Visibility.Visible;
            canvasButton.Visibility = Visibility.Collapsed;
            Titlecanvas.Visibility = Visibility.Visible;
            VolumeCanvas.Visibility = Visibility.Collapsed;

            ImgPlay.Source = new BitmapImage(new Uri("../Images/Player/play.png", UriKind.Relative));

            ContractState contract = (ContractState)State["ViewModel"];
            this.mediaPlayer.AutoPlay = false;
            _hasTapPressKey = false;
            _lastTapTime = 3660;
            _strSeekPosition = contract.PlayerPosition;
            // Takes the local flag from the saved state, because ResetPropertys cleared it when
            // the page was left.
            _playParameters.IsLocalMedia = contract.IsLocalMedia;

            CompositionTarget.Rendering += OnRendering;

            WebTimeOut.TimeOutCall += _mediaRequest.TimeoutChecK;
        }
         
        /// <summary>
        /// Runs on a background thread. It issues the detail request through the cache client, and
        /// the result arrives in OnDetailFetchCompleted.
        /// </summary>
        private void GetEpiDataThreadFun(object obj)
        {
            String mid = (String)obj;
            MediaDetailRequestArgs detail_mediaDetailRequest = new MediaDetailRequestArgs(mid);
            Galrinia.WebInterface.Interfaces.IMediaDetailFetch mediaDetailClient =
                new MediaDetailCacheClient();
            mediaDetailClient.MediaDetailFetchCompleted += OnDetailFetchCompleted;
            mediaDetailClient.FetchMediaDetail(detail_mediaDetailRequest);

            return;
        }

        /// <summary>
        /// Fresh launch: takes the episode list and the start index from AppGlobalData. Local media
        /// first try to resume from a matching record in the local record file; streamed media
        /// always start at the chosen episode from zero.
        /// </summary>
        private void SetPlayParam()
        {
            tbWait.Text = "视频加载中……";

            _playParameters = AppGlobalData.Instance.PlayPageParameters;

            _mediaList = AppGlobalData.Instance.PlayPageParameters.EpisodeList.fsps;
            int index = AppGlobalData.Instance.PlayPageParameters.InitialEpisode;

            if (_playParameters.IsLocalMedia)
            {
                if (FindRecordInIsoFile(AppSettings.PlaybackLocalFile) == false)
                {
                    // With no matching record, the first list item is loaded, but the current
                    // episode index is still the launch index.
                    RecordElement recEle = new RecordElement();
                    CopyMediaEpisodeData(_mediaList[0], recEle);
                    SetPlayerParam(recEle, 0);
                    _iCurrentEps = index;
                }
            }
            else
            {
                RecordElement recEle = new RecordElement();
                CopyMediaEpisodeData(_mediaList[index], recEle);
                SetPlayerParam(recEle, index);
            }
        }

        /// <summary>
        /// Copies the fields that SetPlayerParam reads. Position stays null, so playback does not
        /// resume.
        /// </summary>
        private void CopyMediaEpisodeData(MediaEpisode Episode, RecordElement recEle)
        {
            recEle.purl = Episode.purl;
            recEle.medianame = Episode.medianame;
            recEle.mid = Episode.mid;
            recEle.hashid = Episode.hashid;
            recEle.fsp = Episode.fsp;
            recEle.mpurl = Episode.mpurl;
            recEle.taskname = Episode.taskname;
        }

        /// <summary>
        /// Copies a record into _mediaEpisode and sets the title and the resume state. A record
        /// with a Position resumes at that position with its own episode index; otherwise the given
        /// index is used.
        /// </summary>
        private void SetPlayerParam(RecordElement  record, int index )
        {
            _mediaEpisode.purl = record.purl;
            //binding TitleBar'Text
            if (!string.IsNullOrEmpty(record.taskname)
                        && record.medianame != record.taskname)
            {
                // The title joins media and task names only when they differ.
                _mediaEpisode.taskname = record.medianame + " - " + record.taskname;
            }
            else
            {
                _mediaEpisode.taskname = record.medianame;
            }
            
            // Long titles are cut to 30 characters plus "..."; for example, a 35-character title
            // becomes 33 characters.
            if(_mediaEpisode.taskname.Length > 30)
            {
                _mediaEpisode.taskname = _mediaEpisode.taskname.Substring(0, 30) + "...";
            }

            _mediaEpisode.medianame = record.medianame;

            _mediaEpisode.mid = record.mid;
            _mediaEpisode.hashid = record.hashid;
            _mediaEpisode.fsp = record.fsp;
            _mediaEpisode.mpurl = record.mpurl;
            if (record.Position != null)
            {
                _iCurrentEps = record.EpsIndex;
                ProgName.Text = _mediaEpisode.taskname;
                _strSeekPosition = record.Position;
            }
            else
            {
                _iCurrentEps = index;
                ProgName.Text = _mediaEpisode.taskname;
            }
        }

        /// <summary>
        /// Resolves a playable URL in this order: FSP dispatch of mpurl, then a redirect trace of
        /// purl, then the history fallback. It returns false only when it has already failed
        /// playback; in the fallback case it returns true and OnDetailFetchCompleted continues.
        /// </summary>
        private bool GetPurl(MediaEpisode episode)
        {
            GalriniaClient fsClient = new GalriniaClient();

            //fsp
            if(!String.IsNullOrEmpty(episode.mpurl))
            {
                FspDispatchRequestArgs fspRequestArgs = new FspDispatchRequestArgs(episode.mpurl);
                fsClient.FspMp4PlayingDispatchCompleted += FspMp4PlayingDispatchCompleted;
                fsClient.FspMp4PlayingDispatch(fspRequestArgs);
            }
            //tracePurl
            else if(!String.IsNullOrEmpty(episode.purl))
            {
                HttpRedirectTracer redirectTracer = new HttpRedirectTracer();
                redirectTracer.TraceCompleted += TraceCompleted;
                redirectTracer.Begin(episode.purl); 
            }
            else
            {
                // Waiting for the detail fetch is allowed only on a history page whose fetch has
                // not yet returned; otherwise the missing URL ends playback.
                if (_pageType == PageType.HistoryPage
                   && !this._hadGottenMpurl)
                {//history = null -> request detail page
                    _needGetMpurl = true;
                }
                else
                {
                    this.mediaFailedResponse("Have no valid media URL!");

                    return false;
                }
            }
            return true;
        }

        private void FspMp4PlayingDispatchCompleted(GalriniaClient client, FspMp4PlayingDispatchResult result)
        {
            StatData.AppStat.ReportResponseJobsfeService(client, result, ResponseJobsfeServiceReport.RequestType.mpurl);

            if (RequestResult.IsBadRequestResult(result))
            {
                mediaFailedResponse("FSP Dispatch failed");
                return;
            }
            // Takes the second playlist entry and the second URL when more than one exists, and
            // otherwise the first. For example, 3 playlist entries with 1 URL each give index 1
            // and URL 0.
            int i = result.playlist.Count > 1 ? 1 : 0;
            int j = result.playlist[i].urls.Count > 1 ? 1 : 0;
            _mediaEpisode.purl = result.playlist[i].urls[j];
            
            // here to initial mediaSource
            this.InitialPlayer(_mediaEpisode);
        }
        
        /// <summary>
        /// Takes the episode list from the detail result, then resumes a GetPurl that was waiting
        /// for mpurl.
        /// </summary>
        private void OnDetailFetchCompleted(GalriniaClient client, Galrinia.WebInterface.MediaDetailRequestResult result)
        {
            StatData.AppStat.ReportResponseMediaDetail(client);
            // Set before the result check, so even a bad result makes any later missing URL fail
            // rather than wait.
            _hadGottenMpurl = true;
            if (RequestResult.IsBadRequestResult(result))     
                return;

            if (result.data.IsVariety)
            {
                _mediaList = result.data.pinfos.Variety.fsps;
            }
            else if (result.data.IsMovie)
            {
                _mediaList = new List<MediaEpisode>();
                _mediaList.Add(result.data.pinfos.Movie);
            }
            else
            {
                // For series, a list already present is kept. Otherwise the three language lists
                // are tried in order, and the first one that contains the current hashid is used.
                if (_mediaList == null)
                {
                    if (!GetEpiInfo(result.data.pinfos.content.gylang))
                    {
                        if (!GetEpiInfo(result.data.pinfos.content.yslang))
                        {
                            GetEpiInfo(result.data.pinfos.content.yylang);
                        }
                    }
                }
            }

            //forward && back forward.
            if (_needGetMpurl)
            {
                _needGetMpurl = false;
                if (_mediaList != null)
                {
                    // Finds the playing episode by hashid and takes its mpurl.
                    foreach(MediaEpisode e in _mediaList)
                    {
                        if (_mediaEpisode.hashid == e.hashid)
                        {
                            _mediaEpisode.mpurl = e.mpurl;
                            break;
                        }
                    }
                }
                if(!string.IsNullOrEmpty(_mediaEpisode.mpurl))
                {
                    this.GetPurl(_mediaEpisode);
                }
                else
                    mediaFailedResponse("Get mpurl failed");
            }
        }

        /// <summary>
        /// Returns true and adopts the list only if it contains the current hashid. A null list
        /// returns false.
        /// </summary>
        private bool GetEpiInfo(MediaEpisodeList list)
        {
            if (list == null)
                return false;
            for (int i = 0; i < list.fsps.Count; i++)
            {
                if (_mediaEpisode.hashid.Equals(list.fsps[i].hashid))
                {
                    _mediaList = list.fsps;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts loading an episode. Per-episode counters are reset unless the stream source is
        /// sleeping, because a waking source continues with its download totals, header length and
        /// durations.
        /// </summary>
        private void LoadVideo(MediaEpisode episode)
        {
            if (_mediaStreamSource == null
                || !_mediaStreamSource.IsSleep)
            {
                this._IsNewProgStart = true;
                _downloadProgress = 0d;
                _mediaRequest.TotalDownloadSize = 0;
                headerLength = 0;
                this.currentSpan = TimeSpan.FromSeconds(0d);
                _totalSpan = TimeSpan.FromSeconds(0d);
            }
            _mediaRequest.ResetPropertys();

            if (_pageType == PageType.WakeupPage)
                _mediaRequest.CheckedTimeOut = true;

            WebTimeOut.ResetProperties();

            //eps have changed while play
            canvasButton.Visibility = Visibility.Collapsed;
            VolumeCanvas.Visibility = Visibility.Collapsed;
            FsSlider.RctDownload.Visibility = Visibility.Visible;
            _timeOutPoped = false;

            _headerStream = new MemoryStream();
            // The first-buffering interval starts here, so it includes URL resolution and the
            // header download.
            _bufArgus.StartStuckDateTime = PublicFuns.GetMilliSecond(DateTime.Now);

            if (_mediaStreamSource != null
                && !_mediaStreamSource.IsSleep)
            {
                // An active source from the previous episode is prepared for the next range size,
                // which OnMediaRequestComplete compares against the length of each chunk.
                _mediaStreamSource.SetNextRequestRangeSize();
            }
  
            // first,check local file
            string path = AppGlobalData.GetLocalMediaFilePath(episode.hashid);
            
            // A local copy always wins: its path replaces purl, the media is marked local and the
            // download bar is hidden.
            if (!string.IsNullOrEmpty(path))
            {
                episode.purl = path;
                _playParameters.IsLocalMedia = true;

                this.FsSlider.RctDownload.Visibility = Visibility.Collapsed;
                this.InitialPlayer(episode);
            }
            else// if no local file
            {
                if(!StatData.IsNetworkAvailable)
                {
                    this.mediaFailedResponse("NO Net Link");
                    return;
                }
                // judeg the purl
                GetPurl(episode);
            }
        }

        /// <summary>
        /// Starts playback from the resolved URL. AutoPlay is turned on only for the first visit,
        /// and the resume position becomes the report start position in ms.
        /// </summary>
        private void InitialPlayer(MediaEpisode episode)
        {
            _bUpdatingTimeline = false;

            if (_bNewPage)
            {
                mediaPlayer.AutoPlay = true;
            }
            
            _bufArgus.StartPlayPosition = 0;
            _bufArgus.StartPlayDateTime = PublicFuns.GetMilliSecond(DateTime.Now);
            if(_strSeekPosition != null)
            {
                _seekSpan = PublicFuns.stringTime2Span(_strSeekPosition);
                _bufArgus.StartPlayPosition = Convert.ToInt32(_seekSpan.TotalMilliseconds);
            }
            
            Uri purl = new Uri(episode.purl);
            // The URL host is kept as the server address for every stats report of this episode.
            _bufArgus.svrAddress = purl.Host;


            if (_playParameters.IsLocalMedia)
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The element goes on reading the stream after SetSource returns, so it stays
                    // open until the next local episode or ResetPropertys.
                    if (_localStream != null)
                        _localStream.Dispose();
                    // Opens the file for reading from the application's isolated store.
                    _localStream = new IsolatedStorageFileStream(episode.purl, FileMode.Open, file);
                    mediaPlayer.SetSource(_localStream);
                }
            }
            else
            {
                // download
                _mediaRequest.StopDownload = false;
                _mediaRequest.DropTheData = false;
                
                // sleep back
                if (_mediaStreamSource != null
                    && _mediaStreamSource.IsSleep)
                {
                    // A sleeping source is copied into a new one, the old one is disposed, and the
                    // copy is attached and woken, so the download continues without fetching the
                    // header again.
                    Mp4MediaStreamSource mediaStreamSource = new Mp4MediaStreamSource(_mediaStreamSource);
                    _mediaStreamSource.Dispose();
                    _mediaStreamSource = mediaStreamSource;
                    this.mediaPlayer.SetSource(_mediaStreamSource);
                    _mediaStreamSource.WakeUp();
                }
                else //new MSS, forward, back
                {
                    // New episode: the download starts at offset 0 with FirstRequestSize as the
                    // size argument, and the chunk arrives in OnMediaRequestComplete.
                    _mediaRequest.mediaStreamRequest(0, Mp4MediaStreamSource.FirstRequestSize, episode.purl);
                }
            }
        }

        /// <summary>
        /// Fails playback on a trace error. Playback starts only when the redirect chain has
        /// finished, with the final URL.
        /// </summary>
        private void TraceCompleted(HttpRedirectTracer sender, Exception error)
        {
            if (error != null)
            {
                mediaFailedResponse("Get purl ms address failed");

                return;
            }
            if (sender.RedirectFinish)
            {
                _mediaEpisode.purl = new Uri(sender.FinalRequest).ToString();
                InitialPlayer(_mediaEpisode);
            }
        }

        private void OnMediaDownloadChanged(object sender, double DownloadProgress)
        {
            // The fraction is clamped to 1 before the seek offset is added, so the slider receives
            // the sum.
            if (DownloadProgress > 1)
            {
                DownloadProgress = 1;
            }
            this.FsSlider.downValue = DownloadProgress + _offsetDownloadPosition;
        }

        private void OnMediaBufferingChanged(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The stream source reports buffering progress from 0 to 1.
        /// </summary>
        private void OnMediaBufferingReport(double progress)
        {
            OnBuffering(progress);
        }

        private delegate void BufferingHandler();

        /// <summary>
        /// The first report of a round starts it, and a report of exactly 1 ends it. For example,
        /// reports of 0.2, 0.6 and 1 give one start at 0.2 and one end at 1.
        /// </summary>
        private void OnBuffering(double progress)
        {
            if (_bEachTimeStartBuffered == false)
            {
                OnMediaBufferingStarted();
                _bEachTimeStartBuffered = true;
            }

            if (progress == 1)
            {
                _bufArgus.IsBufferingOk = true;
                OnMediaBufferingEnded();
                progressBar.Visibility = Visibility.Collapsed;
                tbWait.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs NavBackFun on a new foreground thread, which at once posts its work to the UI
        /// thread. If the thread cannot be started, the page goes straight to the main page.
        /// </summary>
        private void mediaFailedResponse(string errorMessage)
        {
            try
            {
                Thread t = new Thread(new ParameterizedThreadStart(NavBackFun));
                t.IsBackground = false;
                t.Start(errorMessage);
            }
            catch (Exception)
            {
                NavigationService.Navigate(new Uri("/UI/MainPage.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// With no network it only shows a message. Otherwise it reports a playback failure if
        /// first buffering is done, or a first-buffering error if not, shows a message, then stops
        /// the media and leaves the page.
        /// </summary>
        private void NavBackFun(object obj)
        {
            string errorMessage = (string)obj;

            Dispatcher.BeginInvoke(() =>
            {
                if(DeviceNetworkInformation.IsNetworkAvailable.Equals(false))
                {
                    MessageBox.Show("没有可用的网络连接, 请检查您的网络设置");
                }
                else 
                {
                    int elapsedTime = Convert.ToInt32(mediaPlayer.Position.TotalMilliseconds);
                    if (_bFirstBuffered)
                    {
                        StatData.AppStat.ReportPlaybackFailure(_mediaEpisode.hashid, _bufArgus.svrAddress, elapsedTime, errorMessage);
                    }
                    else
                    {
                        this.ReportFirstBuffingError(BufferStatusCode.UnknowMediaError);
                    }

                    MessageBox.Show("设备暂时不能播放该视频, 您可以试试其他视频内容!");
                }
                // This runs on the UI thread, so OnNavigatedTo has either finished and set the
                // event, or the page has been left and ResetPropertys has reset it: then there is
                // nothing to leave, and waiting would block the UI thread for good.
                if (!this.NavToFinishiedEvent.WaitOne(0))
                    return;
                Thread.Sleep(50);
                // Clears the source and cancels the download before leaving, so no more chunks are
                // fed to the player.
                mediaPlayer.ClearValue(MediaElement.SourceProperty);
                mediaPlayer.Source = null;
                _mediaRequest.CancelAsync();

                // Goes back when there is history, and otherwise opens the main page.
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    NavigationService.Navigate(new Uri("/UI/MainPage.xaml", UriKind.Relative));
                }
            });
        }

        /// <summary>
        /// Per-frame work: the clock, the download bar, end detection, stuck detection, the
        /// position display and control auto-hide. It does no timeline work until OnMediaOpened has
        /// set the duration.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            this._bUpdatingTimeline = true;
            
            //display the current time
            DateTime now = DateTime.Now;
            CurrentTime.Text = String.Format("{0:00}:{1:00}",
                    now.Hour, now.Minute);

            if((_totalSpan.Ticks) == 0)
            {
                return;
            }
            
            if (_mediaRequest.DownloadComplete)
            {
                _downloadProgress = 1;
            }
            else
                _downloadProgress = _mediaRequest.TotalDownloadSize / Convert.ToDouble(_mediaRequest.FileLength);

            this.OnMediaDownloadChanged(sender, _downloadProgress);
            
            // The duration is cut to whole seconds without days; for example, 00:42:17.6 becomes
            // 00:42:17, so the end is reached when playback passes 42:17 while playing.
            TimeSpan totalTime = new TimeSpan(_totalSpan.Hours,
                                        _totalSpan.Minutes, 
                                        _totalSpan.Seconds);
            
            if(currentSpan >= totalTime
                && mediaPlayer.CurrentState == MediaElementState.Playing)
            {
                // On streamed media the source is pinned to the full duration before OnMediaEnded
                // runs.
                if (!_playParameters.IsLocalMedia)
                {
                    if (_mediaStreamSource == null)
                        return;
                    _mediaStreamSource.CurrentPosition = _totalSpan;
                }
                
                OnMediaEnded(null, null);
                return;
            }
            else if (mediaPlayer.Position.Ticks != 0)
            {
                // A position unchanged since the last frame counts as a stuck frame, including
                // while paused.
                if (currentSpan != mediaPlayer.Position)
                {
                    currentSpan = mediaPlayer.Position;
                }
                else
                {
                    stuckTimes++;
                    if (_mediaStreamSource != null 
                        && stuckTimes > 100)
                    {
                        _mediaStreamSource.IsStucked = true;
                        stuckTimes = 0;
                        // If the stream is stuck and the network is gone, the source is told to
                        // fail.
                        if (!(DeviceNetworkInformation.IsNetworkAvailable) && !_playParameters.IsLocalMedia)
                        {
                            _mediaStreamSource.MediaError("No net work");
                        }
                    }
                }
                if (!_playParameters.IsLocalMedia)
                {
                    if (_mediaStreamSource == null)
                        return;
                    _mediaStreamSource.CurrentPosition = currentSpan;
                }
               
                if (mediaPlayer.CurrentState != MediaElementState.Paused)
                {
                    //playing process
                    PlayPosition.Text = String.Format("{0:00}:{1:00}:{2:00}",
                        currentSpan.Hours, currentSpan.Minutes, currentSpan.Seconds);
                    // The slider fraction is position / duration; for example, 150 s of 600 s
                    // gives 0.25.
                    FsSlider.PlayValue = mediaPlayer.Position.TotalSeconds / _totalSpan.TotalSeconds;
                }
            }
            // && binds tighter than ||, so the wait text is hidden for any local media, or for
            // streamed media that is playing, visible and not yet touched.
            if (_playParameters.IsLocalMedia || 
                _lastTapTime == 60 * 61 && mediaPlayer.CurrentState == MediaElementState.Playing
                && tbWait.Visibility == Visibility.Visible)
            {
                tbWait.Visibility = Visibility.Collapsed;
                progressBar.Visibility = Visibility.Collapsed;
            }
            
            DateTime timeNow = DateTime.Now;
            // Both times are seconds within the hour; a tap at 12:30:30 gives 1830 and 12:30:36
            // gives 1836, a difference of 6 that hides the bars. The untouched value 3660 gives a
            // negative difference, so the bars stay until a touch or a Playing state sets a real
            // time.
            int secondsSinceTap = timeNow.Minute * 60 + DateTime.Now.Second - _lastTapTime;
            
            if (Titlecanvas.Visibility.Equals(Visibility.Visible)
                && secondsSinceTap > 5)
            {
                canvasButton.Visibility = Visibility.Collapsed;
                Titlecanvas.Visibility = Visibility.Collapsed;
                VolumeCanvas.Visibility = Visibility.Collapsed;
                _bPlayBarsVisiable = false;
            }
            this._bUpdatingTimeline = false;
        }
        
        /// <summary>
        /// Runs when the element has opened its source: it pauses a returning page, applies any
        /// resume position, and stores and shows the duration.
        /// </summary>
        private void OnMediaOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            //backed from sleep or back || backed from menu
            if (!_bNewPage && !mediaPlayer.AutoPlay)
            {
                mediaPlayer.Pause();
                canvasButton.Visibility = Visibility.Visible;
                Titlecanvas.Visibility = Visibility.Visible;
                VolumeCanvas.Visibility = Visibility.Visible;
                progressBar.Visibility = Visibility.Collapsed;
            }
            if (_strSeekPosition != null)
            {
                // With a stream source, the source is moved before the element so both agree on
                // the resume point.
                if (_mediaStreamSource != null)
                {
                    _mediaStreamSource.CurrentPosition = _seekSpan;
                    mediaPlayer.Position = _mediaStreamSource.CurrentPosition;
                }
                else
                {
                    mediaPlayer.Position = _seekSpan;
                }
            }
            TimeSpan duration = mediaPlayer.NaturalDuration.TimeSpan;
            _totalSpan = duration;
            videoLen.Text = string.Format("{0:00}:{1:00}:{2:00}",
                        duration.Hours, duration.Minutes, duration.Seconds);

            // local play info report
            if (_playParameters.IsLocalMedia)
            {
                StatData.AppStat.ReportLocalPlay(100, 1);
            }
            
        }
        
        /// <summary>
        /// Sends the play-timing report once per visit when Back is pressed; the back navigation
        /// itself is not cancelled.
        /// </summary>
        private void OnApplicationBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_hasTapPressKey)
            {
                // Blocks until OnNavigatedTo has set the event; ResetPropertys resets it on each
                // leave.
                this.NavToFinishiedEvent.WaitOne();
                string errorMessage;
                int elapsedTime;

                // Leaving during buffering after first buffering counts as a playback failure with
                // elapsed time 0, and the source stops buffering.
                if (mediaPlayer.CurrentState == MediaElementState.Buffering)
                {
                    if (_bFirstBuffered)
                    {
                        errorMessage = "缓冲失败";
                        elapsedTime = 0;
                        StatData.AppStat.ReportPlaybackFailure(_mediaEpisode.hashid, _bufArgus.svrAddress, elapsedTime, errorMessage);
                    }
                    if (_mediaStreamSource != null)
                        _mediaStreamSource.StopBuffering();
                }
                if (mediaPlayer.CurrentState == MediaElementState.Playing
                    || mediaPlayer.CurrentState == MediaElementState.Paused)
                {
                    _bufArgus.EndPlayPosition = Convert.ToInt32(mediaPlayer.Position.TotalMilliseconds);
                }

                _bufArgus.EndPlayDateTime = PublicFuns.GetMilliSecond(DateTime.Now);

                // Wall-clock play time in ms; for example, a start of 1,000,000 and an end of
                // 1,060,000 give 60,000.
                int elapsedPlayTime = _bufArgus.EndPlayDateTime - _bufArgus.StartPlayDateTime;

                StatData.AppStat.ReportPlayTiming(_mediaEpisode.hashid, elapsedPlayTime, _bufArgus.EndPlayPosition, _bufArgus.StartPlayPosition, _bufArgus.StuckTimes, _bufArgus.TotalStuckDuration);
                _hasTapPressKey = true;
            }
        }

        /// <summary>
        /// Builds a record from the current episode and display, taking the position from
        /// PlayPosition and the name from the shown title. Local media are written to the given
        /// file and to the in-memory list; streamed media update only the in-memory list.
        /// </summary>
        private void WriteToIsolatedStorage(string filePath)
        {
            // purl & fsp
            if (_mediaEpisode.fsp == null && _mediaEpisode.purl == null)
                return;
        
            //write to local file
            WRPlayRecord writeRecord = new WRPlayRecord();
            
            RecordElement recEle = new RecordElement();
            recEle.mid = _mediaEpisode.mid;
            recEle.PlayDate = _strDate;
            recEle.Position = PlayPosition.Text;
            recEle.medianame = ProgName.Text;
            recEle.purl = _mediaEpisode.purl;
            recEle.mpurl = _mediaEpisode.mpurl;
            recEle.hashid = _mediaEpisode.hashid;
            recEle.EpsIndex = _iCurrentEps;
            recEle.EpsStep = _playParameters.Step;
            if (_mediaList != null)
            {
                recEle.EpisodeCount = _mediaList.Count;
            }
            if (_playParameters.IsLocalMedia)
            {
                recEle.mediaType = RecordFileType.LOCAL;
                writeRecord.Initial(filePath, RecordFileType.LOCAL);
                writeRecord.WriteRecordFile(recEle);

                // update the fixed length list at memory
                App app = System.Windows.Application.Current as App;
                WRPlayRecord.WriteRecordFile(ref app.PlayBackList, recEle);
            }
            else
            {
                recEle.mediaType = RecordFileType.NET;

                // update the fixed length list at memory
                App app = System.Windows.Application.Current as App;
                WRPlayRecord.WriteRecordFile(ref app.PlayBackList, recEle);
            }
        }

        private void OnMediaCurrentStateChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Compares state names as strings. Playing counts as a touch, so the bars hide 5 s
            // later; it also shows the pause icon and hides the wait text.
            switch (mediaPlayer.CurrentState.ToString())
            {
                case "Playing":
                    {
                        DateTime now = DateTime.Now;
                        _lastTapTime = now.Minute * 60 + now.Second;
                        ImgPlay.Source = new BitmapImage(new Uri("../Images/Player/stop.png", UriKind.Relative));
                        if (tbWait.Visibility == Visibility.Visible)
                        {
                            tbWait.Visibility = Visibility.Collapsed;
                            progressBar.Visibility = Visibility.Collapsed;
                        }
                        break;
                    }
                case "Paused":
                    {
                        ImgPlay.Source = new BitmapImage(new Uri("../Images/Player/play.png", UriKind.Relative));
                        break;
                    }
            }
        }

        /// <summary>
        /// Shows the buffering text and records the position in ms. The stuck start time is reset
        /// only after first buffering, so the first round keeps the start time set in LoadVideo.
        /// </summary>
        private void OnMediaBufferingStarted()
        {
            tbWait.Text = "正在缓冲...";
            tbWait.Visibility = Visibility.Visible;
            progressBar.Visibility = Visibility.Visible;
            _bufArgus.Position = (int)mediaPlayer.Position.TotalMilliseconds;
            if (_bFirstBuffered)
            {
                _bufArgus.StartStuckDateTime = PublicFuns.GetMilliSecond(DateTime.Now);
            }
        }

        /// <summary>
        /// Closes a buffering round and reports it as one of three kinds: first buffering if it was
        /// not done yet, drag buffering if a seek started it, and stuck buffering otherwise.
        /// </summary>
        private void OnMediaBufferingEnded()
        {
            progressBar.Visibility = Visibility.Collapsed;
            _bEachTimeStartBuffered = false;
            _bufArgus.EndStuckDateTime = PublicFuns.GetMilliSecond(DateTime.Now);
            _bufArgus.BufferingDuration = _bufArgus.EndStuckDateTime - _bufArgus.StartStuckDateTime;
            _bufArgus.CurrentBufPosition = Convert.ToInt32(mediaPlayer.Position.TotalMilliseconds);

            _bufArgus.DownloadRate = _mediaRequest.GetDownloadSpeed(); 
            // On a return the control bars come back after buffering; on the first visit they stay
            // hidden.
            if(!_bNewPage)
            {
                Titlecanvas.Visibility = Visibility.Visible;
                canvasButton.Visibility = Visibility.Visible;
                VolumeCanvas.Visibility = Visibility.Visible;
            }

            if (!_bFirstBuffered)
            {
                _bufferType = BufferingType.FIRSTBUFFERING;
                _bufArgus.FirstBuffingStatusCode = BufferStatusCode.Success;
                _bFirstBuffered = true;
            }
            else if (_bIsDragBuf)
            {
                _bufferType = BufferingType.DRAGBUFFERING;
            }
            else
            {
                _bufferType = BufferingType.STUCKBUFFERING;
            }

            switch (_bufferType)
            {
                case BufferingType.FIRSTBUFFERING:
                    {
                        StatData.AppStat.ReportFirstBuffering(_mediaEpisode.hashid, _bufArgus.svrAddress, 
                                        _bufArgus.FirstBuffingStatusCode, 
                                        _bufArgus.CurrentBufPosition, 
                                        _bufArgus.BufferingDuration, 
                                        _bufArgus.DownloadRate);
                        break;
                    }
                case BufferingType.DRAGBUFFERING:
                    {
                        StatData.AppStat.ReportDragBuffering(_mediaEpisode.hashid, _bufArgus.svrAddress, 
                                        _bufArgus.IsBufferingOk, 
                                        _bufArgus.CurrentDownPosition, 
                                        _bufArgus.DragStartPosition, 
                                        _bufArgus.CurrentBufPosition, 
                                        _bufArgus.BufferingDuration, 
                                        _bufArgus.DownloadRate);
                        break;
                    }
                case BufferingType.STUCKBUFFERING:
                    {
                        // The first stuck round after a return is not reported.
                        if (_isReactived == true)
                        {
                            _isReactived = false;
                            return;
                        }
                        
                        // Stuck rounds shorter than 101 ms are not reported. For example, 80 ms is
                        // dropped, while 150 ms is reported and added to the stuck totals used by
                        // the timing report.
                        if (_bufArgus.BufferingDuration < 101)
                        {
                            return;
                        }
                        StatData.AppStat.ReportStuck(_mediaEpisode.hashid, _bufArgus.svrAddress, _bufArgus.IsBufferingOk, _bufArgus.Position, _bufArgus.BufferingDuration, _bufArgus.DownloadRate);
                        _bufArgus.TotalStuckDuration += _bufArgus.BufferingDuration;
                        _bufArgus.StuckTimes++;
                        break;
                    }
            }
            _bIsDragBuf = false;
            _bufArgus.Init();
        }
        #endregion

        #region image buttons on mediaPlayer

        /// <summary>
        /// The press images swap back to the normal images when the manipulation completes.
        /// </summary>
        private void OnImgBackManiPulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            ImgBack.Source = new BitmapImage(new Uri("../Images/Player/backwardpress.png", UriKind.Relative));
        }

        private void OnImgBackManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            ImgBack.Source = new BitmapImage(new Uri("../Images/Player/backward.png", UriKind.Relative));
        }

        private void OnImgFastManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            ImgFast.Source = new BitmapImage(new Uri("../Images/Player/fastpress.png", UriKind.Relative));
        }

        private void OnImgFastManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            ImgFast.Source = new BitmapImage(new Uri("../Images/Player/fast.png", UriKind.Relative));
        }

        #endregion

        #region media_element event hander

        /// <summary>
        /// Runs from the element's ended event or from OnRendering. It stops the media, sends the
        /// timing report, then either loads the next episode by Step or navigates back.
        /// </summary>
        private void OnMediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            mediaPlayer.Stop();
            WebTimeOut.Pause();
            if(_mediaStreamSource != null)
                _mediaStreamSource.MediaStoped = true;

            mediaPlayer.ClearValue(MediaElement.SourceProperty);
            PlayPosition.Text = "00:00:00";
            
            // The end position is the duration in ms, or the source's total time when the element
            // reports 0.
            _bufArgus.EndPlayPosition = Convert.ToInt32(mediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds);
            if (_bufArgus.EndPlayPosition == 0)
            {
                if(_mediaStreamSource != null)
                {
                    _bufArgus.EndPlayPosition = Convert.ToInt32(_mediaStreamSource.TotalTime.TotalMilliseconds);
                }
            }
            _bufArgus.EndPlayDateTime = PublicFuns.GetMilliSecond(DateTime.Now);

            int elapsedTime = _bufArgus.EndPlayDateTime - _bufArgus.StartPlayDateTime;

            StatData.AppStat.ReportPlayTiming(_mediaEpisode.hashid, elapsedTime, _bufArgus.EndPlayPosition, _bufArgus.StartPlayPosition, _bufArgus.StuckTimes, _bufArgus.TotalStuckDuration);
            FsSlider.downValue = 0d;
            _offsetDownloadPosition = 0d;
            //auto play next eps
            if (_mediaList != null)
            {
                // Each new episode starts with fresh timing numbers.
                _bufArgus = new BufferingArgus();
                _iCurrentEps += _playParameters.Step;
                // judeg if it over the eps list, then exit play
                if (_iCurrentEps >= 0
                    && _iCurrentEps < _mediaList.Count)
                {
                    if (!mediaPlayer.AutoPlay)
                    {
                        mediaPlayer.AutoPlay = true;
                    }
                    _mediaEpisode = _mediaList[_iCurrentEps];
                    ProgName.Text = _mediaEpisode.medianame + "-" + _mediaList[_iCurrentEps].taskname;
                    if (ProgName.Text.Length > 30)
                    {
                        ProgName.Text = ProgName.Text.Substring(0, 30) + "...";
                    }

                    _strSeekPosition = null;
                    _bFirstBuffered = false;
                    // The next episode is treated as streamed, but LoadVideo still checks for a
                    // local copy.
                    _playParameters.IsLocalMedia = false;
                    tbWait.Visibility = Visibility.Visible;
                    progressBar.Visibility = Visibility.Visible;
                    Titlecanvas.Visibility = Visibility.Visible;
                    tbWait.Text = "正在缓冲...";
                    this.LoadVideo(_mediaEpisode);
                }
                else
                {
                    _iCurrentEps -= _playParameters.Step;
                    
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
            }
            else if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
        #endregion
        
        #region Media Stream Source event handle

        /// <summary>
        /// Handles each completed download. Chunks are collected into the header stream until the
        /// movie header is complete; after that they are appended to the stream source.
        /// </summary>
        private void OnMediaRequestComplete(object sender, OpenReadCompletedEventArgs e)
        {
            // A chunk whose length differs from the size the current source expects next is
            // discarded, and HasWrite is cleared.
            if (_mediaStreamSource != null
                && _mediaStreamSource.GetNextRequestRangeSize() != e.Result.Length)
            {
                _mediaRequest.HasWrite = false;
                return;
            }
            // The first chunk of a new episode disposes the previous episode's source.
            if (_mediaStreamSource != null && _IsNewProgStart)
            {
                _mediaStreamSource.Dispose();
                _mediaStreamSource = null;
            }
            if (_mediaStreamSource == null)
            {
                this._IsNewProgStart = false;
                e.Result.CopyTo(_headerStream);

                // The moov header length is learned from the first chunk only while headerLength
                // is 0. If the chunk is too short to tell, a larger block is requested:
                // FirstRequestSize * 300 bytes, capped at the file length. Nothing is built from
                // the current data, which is dropped since the block starts again at offset 0.
                if(headerLength == 0 &&
                    !Mp4MediaStreamSource.GetMovieHeadInfoNeedLength(e.Result, out headerLength))
                { 
                    headerLength = 0;
                    _headerStream.SetLength(0);
                    _mediaRequest.mediaStreamRequest(0, Math.Min(Mp4MediaStreamSource.FirstRequestSize * 300, _mediaRequest.FileLength), null);

                    return;
                }

                // Once more bytes than the header needs have arrived, the source is built from
                // them. For example, with a 64 KB first chunk and a 200 KB header, the next
                // request starts at byte 65536, and the source is built after that chunk is
                // appended.
                if (_headerStream.Length > headerLength)
                {
                    _mediaRequest.SetTimeOut(1000, 20);
                    _mediaRequest.CheckedTimeOut = true;

                    _mediaStreamSource = new Mp4MediaStreamSource(_mediaRequest.FileLength);
                    // The header bytes already collected are counted in the source's range
                    // bookkeeping.
                    _mediaStreamSource.PlayRangeList.NextRequestRange.VitualSize = _headerStream.Length;
                    _mediaStreamSource.RequestMoreData += _mediaRequest.OnRequestMoreData;
                    _mediaStreamSource.BufferingReport += OnMediaBufferingReport;
                    _mediaStreamSource.ApendStream(_headerStream);
                    _mediaRequest.HasWrite = true;
                    // SetSource is posted to the UI thread through the Dispatcher.
                    Dispatcher.BeginInvoke(() => mediaPlayer.SetSource(_mediaStreamSource));
                }
                else
                {
                    _mediaRequest.SetTimeOut(1000, 300);
                    _mediaRequest.mediaStreamRequest(_headerStream.Length, headerLength, null);
                }
            }
            else
            {
                // Later chunks go straight to the stream source.
                _mediaStreamSource.ApendStream(e.Result); 
            }
        }

        /// <summary>
        /// Tears down playback on every leave. The stream source is disposed on a back navigation
        /// or before first buffering; otherwise it sleeps so InitialPlayer can wake a copy on
        /// return.
        /// </summary>
        private void ResetPropertys(bool isBack)
        {
            _playParameters.IsLocalMedia = false;

            this.mediaPlayer.Stop();
            mediaPlayer.ClearValue(MediaElement.SourceProperty);
            this.mediaPlayer.Source = null;
            if (_localStream != null)
            {
                _localStream.Dispose();
                _localStream = null;
            }

            if (_mediaStreamSource != null)
            {
                //MediaStreamSource 级联销毁
                if (isBack
                    || !_bFirstBuffered)
                {
                    _mediaStreamSource.Dispose();
                    _mediaStreamSource = null;
                }
                else
                    _mediaStreamSource.Sleep();
            }
            // From here on, the next OnNavigatedTo takes the wake-up path.
            _bNewPage = false;

            currentSpan = TimeSpan.FromSeconds(0d);

            _mediaRequest.ResetPropertys();
            WebTimeOut.Pause();
            WebTimeOut.TimeOutCall -= _mediaRequest.TimeoutChecK;
            // Saves volume and mute, so the next page instance starts with them.
            AppSettings.SoundVolume = FsSliderV.PlayValue;
            AppSettings.SoundMute = this.mediaPlayer.IsMuted;
            // Makes the next back key wait until OnNavigatedTo has run again.
            NavToFinishiedEvent.Reset();
            CompositionTarget.Rendering -= OnRendering;
        }

        #endregion

        #region not used now handle

        private void OnLayoutRootUnloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Searches the record file from the last entry toward the first, matching the first list
        /// item by hashid for local media or by mid otherwise. A match loads the record through
        /// SetPlayerParam and returns true.
        /// </summary>
        private bool FindRecordInIsoFile(string filePath)
        {
            WRPlayRecord reader = new WRPlayRecord();
            if (filePath.Equals(AppSettings.PlaybackLocalFile))
            {
                reader.Initial(filePath, RecordFileType.LOCAL);
                
            }
            else
            {
                reader.Initial(filePath, RecordFileType.NET);
            } 

            PlayRecord rList = reader.ReadRecordFile();
            
            for (int i = rList.RecordList.Count - 1; i >= 0; i--)
            {
                bool same ;
                if (_playParameters.IsLocalMedia)
                {
                    same = rList.RecordList[i].hashid == _mediaList[0].hashid;
                }
                else
                {
                    same = rList.RecordList[i].mid == _mediaList[0].mid;
                }
                if (same )
                {
                    SetPlayerParam(rList.RecordList[i],i);

                    return true;

                }    
            }
            return false;
        }

        /// <summary>
        /// Shows the timeout prompt once per load on the UI thread. OK continues playback; Cancel
        /// stops the media, sends the timing report and navigates back.
        /// </summary>
        private void OnPopTimeOutWindow(double elapsedTime)
        {
            if(_timeOutPoped)
            {
                return;
            }

            _timeOutPoped = true;

            Dispatcher.BeginInvoke(() =>
                {
                    MessageBoxResult result = MessageBox.Show("加载超时,是否继续？", "星影 - 提示", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.Cancel)
                    {
                        this.mediaPlayer.Stop();

                        // The end position falls back to the source's total time when the element
                        // reports a duration of 0.
                        _bufArgus.EndPlayPosition = Convert.ToInt32(mediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds);
                        if (_bufArgus.EndPlayPosition == 0
                            && _mediaStreamSource != null)
                        {
                            _bufArgus.EndPlayPosition = Convert.ToInt32(this._mediaStreamSource.TotalTime.TotalMilliseconds);
                        }
                        _bufArgus.EndPlayDateTime = PublicFuns.GetMilliSecond(DateTime.Now);

                        int elapsedPlayTime = _bufArgus.EndPlayDateTime - _bufArgus.StartPlayDateTime;

                        StatData.AppStat.ReportPlayTiming(_mediaEpisode.hashid, elapsedPlayTime, _bufArgus.EndPlayPosition,
                            _bufArgus.StartPlayPosition, _bufArgus.StuckTimes, _bufArgus.TotalStuckDuration);

                        if (NavigationService.CanGoBack)
                            NavigationService.GoBack();
                    }
                });
        }

        /// <summary>
        /// Last position seen by OnRendering. It is compared with the duration to detect the end
        /// and with the element's position to detect a stall; it is reset to 0 on load and on
        /// leave.
        /// </summary>
        private TimeSpan currentSpan
        {
            get;
            set;
        }
    }
}
