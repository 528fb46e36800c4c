/*
 * Fetches a remote media file in byte ranges over HTTP to feed an MP4 stream source. Each
 * mediaStreamRequest call sends one Range request through a single WebClient, and a successful
 * completion is passed on a thread-pool thread to the MediaRequestComplete subscribers. A failed,
 * empty or timed-out response leads to a new request for the same range after 100 ms. The static
 * WebTimeOut clock starts with each request and pauses on completion; its tick cancels a request
 * that runs too long and raises PopTimeOutWindow once the session passes 60 seconds. When HasWrite
 * is set, completed bytes and response times add up into the download speed and the completion
 * flag.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using MediaUtilities.Mp4Utilities.Mp4Process;


namespace Galrinia.Utilities
{
    public class ReqWebMediaData
    {
        public string PUrl { get; set; }

     
        public bool CanCalculateDownloadProgress;
        public bool DownloadComplete;
        public bool StopDownload;//stop download now
        public bool ReqFinished;//stop download future, request can be called
        /// <summary>
        /// When set, a finished response is dropped without a retry and without notifying
        /// subscribers.
        /// </summary>
        public bool DropTheData = false;

        /// <summary>
        /// Not set in this class; completed responses count toward TotalDownloadSize and the speed
        /// only while it is true.
        /// </summary>
        public bool HasWrite;
        public long LastRequestLength;
        public event OpenReadCompletedEventHandler MediaRequestComplete;
        public event PopTimeOutWindowHandler PopTimeOutWindow;



        /// <summary>
        /// Limits PopTimeOutWindow to a single raise until ResetPropertys clears this flag.
        /// </summary>
        public bool CheckedTimeOut = false;

        /// <summary>
        /// Bytes of the counted responses; it is updated under _speedLock.
        /// </summary>
        public long TotalDownloadSize = 0;
        
        /// <summary>
        /// Start of the last range requested; every retry reuses it together with
        /// LastRequestLength.
        /// </summary>
        private long _lastStartPosition;

        /// <summary>
        /// Total file size parsed from Content-Range; 0 means unknown, and the next response reads
        /// it again.
        /// </summary>
        private long _fileLength;
       
        /// <summary>
        /// Sum of the response times of counted responses; _timeSpan holds the latest one.
        /// </summary>
        TimeSpan _totalTimeSpan;
        TimeSpan _timeSpan;
        object _speedLock = new object();

        public long FileLength
        {
            get { return _fileLength; }
        }

        WebClient webClient = new WebClient();
        /// <summary>
        /// Measures the time from sending a request to its completion.
        /// </summary>
        System.Diagnostics.Stopwatch _responseStopwatch = new System.Diagnostics.Stopwatch();

        //构造
        public ReqWebMediaData()
        {
            webClient.OpenReadCompleted += OnMediaStreamRequestComplete;
            // WebTimeOut is static, so each instance re-creates the shared timer (1 s period, 20 s
            // limit per request) and adds its handler to the shared event.
            WebTimeOut.Init(1000, 20);
            WebTimeOut.TimeOutCall += new TimeoutCaller(TimeoutChecK);


        }

        /// <summary>
        /// Changes the shared period and limit without re-creating the timer; the new period takes
        /// effect the next time start or Pause calls Change on the timer.
        /// </summary>
        public void SetTimeOut(int periodTime, int outTime)
        {
            WebTimeOut.PeriodTime = periodTime;
            WebTimeOut._timeout = System.TimeSpan.FromSeconds(outTime);
        }



        //request方法
        public void mediaStreamRequest(long startPosition, long length,string strURL=null)
        {
            ReqFinished = false;

            // While StopDownload is set (ResetPropertys sets it), no request goes out, retries
            // included.
            if (StopDownload)
            {
                return;
            }
            WebTimeOut.start();
            _lastStartPosition = startPosition;
            LastRequestLength = length;

            // A new URL clears the completion flag and the file length, so the next response
            // supplies the length again.
            if (strURL != null)
            {//new url, re-un-initiali
                PUrl = strURL;
                DownloadComplete = false;
                _fileLength = 0;

            }
            try
            {
               
               
                // The end of an HTTP range is inclusive: start 1000 with length 500 asks for
                // bytes=1000-1499.
                webClient.Headers["Range"] = string.Format("bytes={0}-{1}", startPosition, length + startPosition - 1);
             
                webClient.OpenReadAsync(new Uri(PUrl));



                // Started after the send, so the time covers the wait until
                // OnMediaStreamRequestComplete runs.
                _responseStopwatch.Reset();
                _responseStopwatch.Start();
            }
            catch (Exception)
            {
                // If the client is busy, the pending call is cancelled and no retry is made here;
                // a missing or invalid URL would fail the same way again, so it is not retried
                // either; otherwise a retry follows after 100 ms.
                if (webClient.IsBusy)
                {
                    webClient.CancelAsync();
                }
                else if (Uri.TryCreate(PUrl, UriKind.Absolute, out _))
                {
                    Thread.Sleep(100);
                    mediaStreamRequest(startPosition, length, null);
                }
            }
        }


        private void OnMediaStreamRequestComplete(object sender, OpenReadCompletedEventArgs e)
        {

            // Marked finished first, so the timeout tick no longer cancels the client.
            ReqFinished = true;


            WebTimeOut.Pause();

            // 提示正在请求需要关闭
            if (DropTheData)
            {
                return;
            }


            // e.Error is tested before e.Result, because reading Result after a failure throws;
            // such responses are retried for the same range after a 100 ms pause on the completing
            // thread.
            if (WebTimeOut.HasTimeOut 
                || e.Error != null || e.Result == null)
            {
                Thread.Sleep(100);
                mediaStreamRequest(_lastStartPosition, LastRequestLength);
                return;
            }

            _timeSpan = _responseStopwatch.Elapsed;
            _responseStopwatch.Stop();
        
            // 获取文件长度
            try
            {
                // The length is read only from the first successful response after a reset or a
                // new URL.
                if (_fileLength == 0)
                {
                    _fileLength = GetFileLength(webClient);
                }
                // Subscribers run on a thread-pool thread, not on the thread that completed the
                // request.
                ThreadPool.QueueUserWorkItem(DownLoadFinishFun,e);
            }
            catch( Exception e1 )
            {
                Thread.Sleep(100);
                mediaStreamRequest(_lastStartPosition, LastRequestLength);
                return;
            }
        }

        /// <summary>
        /// Handler for the stream source's data requests; a null range means the first request,
        /// which fetches FirstRequestSize bytes from offset 0.
        /// </summary>
        public void OnRequestMoreData(object sender, Mp4MediaStreamSource.RequestMoreDataEventArgs e)
        {
            RangeInfo info = e.RequesRange;

            if (info == null)
            {
                info = new RangeInfo(0, Mp4MediaStreamSource.FirstRequestSize);
            }


            mediaStreamRequest(info.VitualOffset, info.VitualSize);

          
        }


        private void DownLoadFinishFun(Object obj)
        {
            OpenReadCompletedEventArgs e = (OpenReadCompletedEventArgs) obj;
            #region
            try
            {
                // If a subscriber throws, or none is attached and the event is null, the range is
                // requested again and nothing is counted.
                MediaRequestComplete(null, e);
            }
            catch
            {
                Thread.Sleep(100);
                mediaStreamRequest(_lastStartPosition, LastRequestLength);
                return;
            }
            // 计算下载进度

            if(HasWrite)
            {
                // Locked because GetDownloadSpeed reads the same two totals from another thread.
                lock (_speedLock)
                {
                    _totalTimeSpan += _timeSpan;
                    TotalDownloadSize += e.Result.Length;
                }

                // While _fileLength is still 0 (unknown), the first counted response already marks
                // the download complete.
                if (TotalDownloadSize >= _fileLength)
                {
                    DownloadComplete = true;
                }
            }
            #endregion
        }


        // 从response header里解析文件长度
        private long GetFileLength(WebClient responseObj)
        {
            try
            {
                // Content-Range looks like "bytes 0-499/123456", and the part after the slash is
                // the total; a missing header, a "*" total or a parse error returns 0.
                string contentRange = responseObj.ResponseHeaders["Content-Range"];
                int index = contentRange.IndexOf("/");
                return (long.Parse(contentRange.Substring(index + 1)));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// After a cancel the pending completion arrives with an error and is retried, unless
        /// DropTheData or StopDownload stops it.
        /// </summary>
        public void CancelAsync()
        {
            if (webClient.IsBusy)
            {
                webClient.CancelAsync();
            }
        }

        public bool CheckWebBusy()
        {
            return webClient.IsBusy;
        }

        /// <summary>
        /// Runs on a thread-pool thread at every WebTimeOut tick.
        /// </summary>
        public void TimeoutChecK(Object obj)
        {
            
            double seconds = WebTimeOut.GetElapsedTime();
          
            // The session time counts from the first start; PopTimeOutWindow needs a subscriber
            // here, or the call throws.
            if (seconds > 60 && !CheckedTimeOut)
            {
                CheckedTimeOut = true;
                PopTimeOutWindow(seconds);
            }

            // A request still pending past the limit is cancelled and the timer is paused; its
            // completion then sees HasTimeOut and retries.
            if (WebTimeOut.CheckTimeOut() && !ReqFinished)
            {
                WebTimeOut.Pause();
                CancelAsync();
            }
        }

        /// <summary>
        /// Ends the session: it blocks further requests, cancels the pending one and pauses the
        /// timer, and clearing CheckedTimeOut lets the prompt appear again later.
        /// </summary>
        public void ResetPropertys()
        {
            //always start init property when begin start
            CheckedTimeOut = false;
            StopDownload = true;
            CancelAsync();
            WebTimeOut.Pause();
        }

        
        /// <summary>
        /// Average KB per second over the counted responses: 2,097,152 bytes in 4 s gives 512;
        /// returns -1 while no time has been counted.
        /// </summary>
        public int GetDownloadSpeed()
        {
            lock (_speedLock)
            {
                if (_totalTimeSpan.TotalSeconds <= 0)
                    return -1;// unknow
                return (int)(TotalDownloadSize / _totalTimeSpan.TotalSeconds / SizeFormatter.KB);
            }
        }
        

    }
}
