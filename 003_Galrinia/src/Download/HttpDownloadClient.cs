/*
 * Downloads one HTTP object, or a byte range of it, at a time into memory and reports the outcome
 * through an event. HttpClient.Download records the request in a shared HttpDownloadState, then
 * sets or clears the Range header through HttpHelper. It opens the URL asynchronously on one
 * reused WebClient. The completion handler copies the response into a HttpDownloadCompletedResult,
 * raises DownloadCompleted, and only then clears the recorded request so the next Download may
 * start. HttpDownloadCompletedResult derives object size, final-block status and bytes per second
 * from the stored stream, the elapsed time and the parsed Content-Range, while TransferProgress is
 * a separate bindable total/transferred pair that raises change events for every property derived
 * from those two values.
 */
using System;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Galrinia.Download
{
    /** Technical Notes */
    /*  1). Only serial IO is supported, asynchronous IO supported is disallowed;               */
    /*  2). Cancel an uncompleted(busy) IO, call <HttpClient>.CancelLastAsyncOperation(void);   */

    /// <summary>
    /// 记录本次Http请求信息
    /// </summary>
    public class HttpDownloadState
    {
        public HttpDownloadRequest Request { set; get; }
        /// <summary>
        /// Taken right after OpenReadAsync returns. The completion handler subtracts it from the
        /// current time before copying the body, so TransferTime covers the wait for the response
        /// but not the copy into memory.
        /// </summary>
        public DateTime StartupTime { set; get; }
    }

    /// <summary>
    /// Http下载请求的数据和结果描述类
    /// </summary>
    public class HttpDownloadCompletedResult
    {
        /// <summary>
        /// Filled by CopyTo in the completion handler, which leaves the position at the end; a
        /// reader has to rewind to the start before reading the body.
        /// </summary>
        public MemoryStream Stream { set; get; }

        /// <summary>
        /// 读取数据花费的总时间
        /// </summary>
        public TimeSpan TransferTime { set; get; }

        /// <summary>
        /// 实际读到的数据段
        /// </summary>
        public HttpContentRangeSpecifier ContentRange { set; get; }

        /// <summary>
        /// 期望从Http服务器读到的总数
        /// </summary>
        public long ObjectSize 
        { 
            get 
            {
                // A missing Content-Range gives -1, so callers can tell an unknown size from a
                // real one.
                if (ContentRange == null)
                    return -1;
                return ContentRange.InstanceLength;
            }
        }

        /// <summary>
        /// 是否读完了整个对象
        /// </summary>
        public bool IsFinalBlock
        {
            get 
            { 
                // True when the received range ends on the object's last byte: for bytes 500-999
                // of a 1000-byte object, LastByte 999 equals 1000 - 1. Without a Content-Range it
                // is false.
                return ContentRange != null 
                    && ContentRange.Range.LastByte == ContentRange.InstanceLength - 1; 
            }
        }

        /// <summary>
        /// 实际转储容量
        /// </summary>
        public long TransferredLength
        {
            get { return Stream != null ? Stream.Length : 0; }
        }

        /// <summary>
        /// 计算转储带宽
        /// </summary>
        public double TransferRate
        {
            get 
            { 
                if (TransferredLength > 0)
                {
                    double span = TransferTime.TotalMilliseconds;

                    // A zero elapsed time is replaced by 0.1 ms so the division below cannot
                    // produce infinity.
                    if (span == 0)
                        span = 0.1;

                    // Bytes per second: 5000 bytes in 250 ms gives 5000 * 1000 / 250 = 20000.
                    return (TransferredLength * 1000) / span;
                }
                return 0; 
            }
        }
    }

    /// <summary>
    /// Http下载进度状态描述信息
    /// </summary>
    [System.Runtime.Serialization.DataContract()]
    public class TransferProgress : INotifyPropertyChanged
    {
        /// <summary>
        /// 进度更新事件的代理函数
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 期望总量
        /// </summary>
        private long _total;

        /// <summary>
        /// Only Total and Transferred are data members; IsIndeterminate, Percentage and IsCompleted
        /// are recomputed from them and carry no state of their own.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long Total
        {
            get { return _total; }
            set
            {
                // Assigning the same value raises nothing; a change also raises every property
                // computed from the total so bound views refresh them.
                if (_total != value)
                {
                    _total = value;
                    NotifyPropertyChanged("Total");
                    NotifyPropertyChanged("IsIndeterminate");
                    NotifyPropertyChanged("Percentage");
                    NotifyPropertyChanged("IsCompleted");
                }
            }
        }

        /// <summary>
        /// 实际已经转储的容量
        /// </summary>
        private long _transferred;

        [System.Runtime.Serialization.DataMember]
        public long Transferred
        {
            get { return _transferred; }
            set
            {
                // Transferred does not feed IsIndeterminate, so besides itself only the two
                // properties that read it are raised.
                if (_transferred != value)
                {
                    _transferred = value;
                    NotifyPropertyChanged("Transferred");
                    NotifyPropertyChanged("Percentage");
                    NotifyPropertyChanged("IsCompleted");
                }
            }
        }

        /// <summary>
        /// 是否是有效的进度状态
        /// </summary>
        public bool IsIndeterminate
        {
            // A total of zero or less means the size is unknown.
            get { return _total <= 0; }
        }


        /// <summary>
        /// 当前进度
        /// </summary>
        public int Percentage
        {
            get
            {
                // Truncates toward zero: 250 of 1000 gives 25, 999 of 1000 gives 99; an unknown
                // total gives 0.
                return _total <= 0 ? 0 : (int)((double)(_transferred) / _total * 100);
            }
        }

        /// <summary>
        /// 是否完成下载
        /// </summary>
        public bool IsCompleted
        {
            // Never true while the total is unknown, even if bytes have arrived; with a known
            // total it becomes true once Transferred reaches or exceeds it.
            get { return IsIndeterminate ? false : _transferred >= _total; }
        }

        public TransferProgress()
        {
            //  期望总量为负值时为非法数据
            _total = -1;
            _transferred = 0;
        }

        /// <summary>
        /// Sets the fields directly, so no change events are raised for the initial values.
        /// </summary>
        public TransferProgress(long total, long transferred)
        {
            _total = total;
            _transferred = transferred;
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Renders as transferred/total, e.g. 250/1000, or 0/-1 for a default instance.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}/{1}", _transferred, _total);
        }
    }

    public class HttpHelper
    {
        public static readonly char[] Whitespaces = new char[] { ' ', '\r', '\n', '\t' };

        /// <summary>
        /// 设置HTTP请求头中的请求范围
        /// </summary>
        /// <param name="headers"></param>
        /// <param name="range"></param>
        public static void SetHttpRequestRange(WebHeaderCollection headers, HttpRangeSpecifier range)
        {
            // Assigning through the indexer replaces any earlier Range value instead of adding a
            // second one.
            if (range != null)
                headers["Range"] = range.ToString();
            else
                headers.Remove("Range");
        }

        /// <summary>
        /// 从Http响应中读取请求范围
        /// </summary>
        /// <param name="headers"></param>
        public static HttpContentRangeSpecifier GetHttpContentRange(WebHeaderCollection headers)
        {
            // Returns whatever HttpContentRangeSpecifier.Parse makes of the Content-Range header
            // text; ObjectSize and IsFinalBlock depend on this value.
            return HttpContentRangeSpecifier.Parse(headers["Content-Range"]);
        }

    }

    /// <summary>
    /// 表示一个标准的Http通信客户端
    /// </summary>
    public class HttpClient
    {
        private HttpDownloadState _state;
        /// <summary>
        /// One WebClient serves every request, so its Headers and ResponseHeaders carry over from
        /// one download to the next.
        /// </summary>
        private WebClient _client;

        // 读取HTTP服务器数据完毕时的通知函数
        public event HttpDownloadCompletedHandler DownloadCompleted;

        /// <summary>
        /// 默认的构造函数
        /// </summary>
        public HttpClient()
        {
            _state = new HttpDownloadState();

            _client = new WebClient();
            _client.OpenReadCompleted += OnOpenReadCompletedStub;
        }

        /// <summary>
        /// 取消之前尚未执行的I/O操作
        /// </summary>
        public void CancelLastAsyncOperation()
        {
            // WebClient still raises OpenReadCompleted with Cancelled set, so the completion
            // handler runs, reports a null Result and clears the pending request.
            if (_client.IsBusy)
            {
                // Cancel download...
                _client.CancelAsync();
            }
        }

        /// <summary>
        /// Cancel the pending operation of a client that may be null.
        /// </summary>
        /// <param name="client"></param>
        public static void SafeIoCancel(HttpClient client)
        {
            if (client != null)
                client.CancelLastAsyncOperation();
        }

        /// <summary>
        /// 表示客户端是否正在进行数据传输
        /// </summary>
        public bool IsBusy
        {
            // Also true from the moment Download records a request until the completion handler
            // has finished raising DownloadCompleted.
            get { return _client.IsBusy || _state.Request != null; }
        }

        /// <summary>
        /// 下载http服务器数据
        /// </summary>
        /// <param name="request"></param>
        public bool Download(HttpDownloadRequest request)
        {
            // A second call while a request is recorded throws instead of queuing.
            if (_state.Request != null)
                throw new Galrinia.Utilities.AppDiagnostic.Exception("HttpClient.Download Overlapped IO not allowed!");

            _state.Request = request;

            try
            {
                // Headers are set on the shared client before each open; a null range removes any
                // Range header left from an earlier request.
                HttpHelper.SetHttpRequestRange(_client.Headers, request.Range);

                // The Uri constructor throws for a relative or malformed URL. That exception lands
                // in the catch below, and Download returns false.
                _client.OpenReadAsync(new Uri(request.ObjectUrl, UriKind.Absolute));

                _state.StartupTime = DateTime.Now;
            }
            catch (System.Exception)
            {
                // Clearing the request here lets the caller try again at once; DownloadCompleted
                // is not raised on this path.
                EndDownload();
                return false;
            }

            return true;
        }

        private void OnOpenReadCompletedStub(Object sender, OpenReadCompletedEventArgs e)
        {
            HttpDownloadCompletedEventArgs eventArg = new HttpDownloadCompletedEventArgs();

            // Captured before EndDownload clears the shared state, so handlers still see which
            // request finished.
            eventArg.Request = _state.Request;
            eventArg.Result = null;
            

            try
            {
                eventArg.Error = e.Error;

                // Cancelled and Error are tested before Result because reading Result on a
                // cancelled or failed operation throws.
                if (e.Cancelled == false &&
                    e.Error == null && e.Result != null && e.Result.CanRead)
                {
                    HttpDownloadCompletedResult result = new HttpDownloadCompletedResult();

                    result.TransferTime = DateTime.Now - _state.StartupTime;
                    result.ContentRange = HttpHelper.GetHttpContentRange(_client.ResponseHeaders);
                    result.Stream = new MemoryStream();
                    // If reading the body fails, the catch replaces Error, and Result stays null
                    // because it is assigned only after the copy.
                    e.Result.CopyTo(result.Stream);
                    eventArg.Result = result;
                }
            }
            catch (System.Exception ex)
            {
                eventArg.Error = ex;
            }

            // Handlers run before EndDownload, so a call to Download from inside DownloadCompleted
            // throws; the next request has to start after the event returns.
            if (DownloadCompleted != null)
                DownloadCompleted(this, eventArg);

            EndDownload();
        }

        private void EndDownload()
        {
            _state.Request = null;
        }
    }
}
