/*
 * Downloads images over HTTP from a FIFO queue of absolute URLs, at most three at a time, and
 * hands each body to DownloadCompleted as an in-memory stream. AddTask and AddAllTasks enqueue
 * under _lock and may call StartTask, which starts asynchronous requests until the limit is
 * reached or the queue is empty. Each request has a 30-second one-shot timer that aborts it. The
 * completion callback disposes that timer, buffers the body and raises the event, then under the
 * lock frees the slot and calls StartTask again, so the queue drains as requests finish. Every
 * caller of StartTask holds _lock, which guards _tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.IO;
using System.IO.IsolatedStorage;

namespace Galrinia.Caches
{
    /// <summary>
    /// Http图片下载
    /// </summary>
    public class ImageDownload
    {
        public enum DownloadSate
        {
            Success = 0,
            Failed
        }

        /// <summary>下载成功后的事件参数</summary>
        public class DownloadArgs : EventArgs
        {
            public DownloadSate State
            {
                get;
                private set;
            }

            public Stream Stream
            {
                get;
                private set;
            }

            public string Url
            {
                get;
                private set;
            }

            /// <summary>
            /// State is Failed for a null or zero-length stream. Reading Length requires a seekable
            /// stream, which the MemoryStream built by HandleEndGetResponse is.
            /// </summary>
            public DownloadArgs(string url, Stream stream)
            {
                Url = url;
                Stream = stream;
                //根据结果初始化状态
                State = (Stream == null || Stream.Length <= 0) ? DownloadSate.Failed : DownloadSate.Success;
            }
        }

        /// <summary>内部状态信息</summary>
        private class WebRequestState
        {
            public WebRequest WebRequest
            {
                get;
                set;
            }

            public string Url
            {
                get;
                set;
            }

            /// <summary>下载超时定时器</summary>
            public Timer Timer
            {
                get;
                set;
            }
        }

        private class SyncGetResponseState : WebRequestState
        {
            public Stream Stream
            {
                get;
                set;
            }

            public ManualResetEvent ManualResetEvent
            {
                get;
                set;
            }
        }

        /// <summary>最大同时下载数量</summary>
        private const int _maxRequestCount = 3;

        /// <summary>下载完成事件</summary>
        public event EventHandler<DownloadArgs> DownloadCompleted;

        /// <summary>
        /// Number of requests in flight, between 0 and _maxRequestCount. It is incremented in
        /// StartTask and decremented when each completion callback runs, or when the request
        /// fails to start.
        /// </summary>
        private int _currentRequestCount = 0;

        private readonly object _lock = new object();
        private readonly Queue<string> _tasks = new Queue<string>();

        public ImageDownload()
        {
        }

        /// <summary>设置下载任务 FiFO机制</summary>
        /// <param name="startImmediately">是否立即开始下载</param>
        public bool AddTask(string url, bool startImmediately)
        {
            // A URL already waiting in the queue is not added again, but the call still returns
            // true. A URL that has already been dequeued and is downloading can be queued again.
            if(string.IsNullOrEmpty(url) ||
                !Uri.IsWellFormedUriString(url, UriKind.Absolute)) return false;
            
            Monitor.Enter(_lock);
            if(_tasks.Contains(url))
            {
                Monitor.Exit(_lock);
                return true;
            }
            _tasks.Enqueue(url);
            if(startImmediately) StartTask();
            Monitor.Exit(_lock);
            return true;
        }

        /// <summary>同 AddTask</summary>
        public bool AddAllTasks(ICollection<string> urls, bool startImmediately)
        {
            // Returns false only for a null or empty collection. Invalid or duplicate URLs are
            // skipped silently, and the result is true even if none were added.
            if(urls == null || urls.Count <= 0) return false;
            Monitor.Enter(_lock);
            foreach(var url in urls)
            {
                if(!string.IsNullOrEmpty(url) &&
                    Uri.IsWellFormedUriString(url, UriKind.Absolute) && 
                    !_tasks.Contains(url)) _tasks.Enqueue(url);
            }
            if(startImmediately) StartTask();
            Monitor.Exit(_lock);
            return true;
        }

        /// <summary>
        /// 获取等待开始的下载任务数
        /// </summary>
        public int GetWaitStartTaskCount()
        {
            int ret = 0;
            lock(_lock)
            {
                ret = _tasks.Count;
            }
            return ret;
        }

        /// <summary>开始任务</summary>
        public void Start()
        {
            lock(_lock)
            {
                StartTask();
            }
        }

        private void StartTask()
        {
            if(_tasks.Count <= 0)
            {//不存在任务返回
                return;
            }

            //for循环控制 同时请求的数量最大为_maxRequestCount个
            for(int i = Interlocked.CompareExchange(ref _currentRequestCount, 0, 0); 
                i < _maxRequestCount;
                i = Interlocked.CompareExchange(ref _currentRequestCount, 0, 0))
            {//如果当前请求数小于最大请求数,则执行
                // Each loop pass re-reads the counter atomically with CompareExchange(…, 0, 0).
                // Example: with 1 request in flight and 5 queued, two more start, the count
                // reaches 3 and the loop exits with 3 still queued.
                string url;
                bool counted = false;
                try
                {
                    // The URL is dequeued before anything that can throw, so a URL whose request
                    // fails to start is dropped, not retried.
                    url = _tasks.Dequeue();
                    WebRequestState state = new WebRequestState
                    {
                        WebRequest = WebRequest.Create(url),
                        Url = url
                    };

                    state.Timer = new Timer(obj => OnTimerCallBack(state));
                    //下载超时定时器
                    state.Timer.Change(30000, Timeout.Infinite);
                    // The count rises only after the timer is set up. The counted flag lets the
                    // catch undo the increment only when BeginGetResponse itself threw.
                    Interlocked.Increment(ref _currentRequestCount);
                    counted = true;
                    //异步Http请求
                    state.WebRequest.BeginGetResponse(OnWebRequestCompleted, state);
                }
                catch(Exception)
                {//未能开始的请求交还名额
                    if(counted) Interlocked.Decrement(ref _currentRequestCount);
                }

                if(_tasks.Count <= 0)
                {//没有新任务则返回
                    break;
                }
            }
        }

        /// <summary>
        /// Also runs for requests aborted by the timer. EndGetResponse then throws,
        /// HandleEndGetResponse returns null, and the event reports Failed. The event is raised
        /// before the slot is freed, so the slot stays taken while handlers run.
        /// </summary>
        private void OnWebRequestCompleted(IAsyncResult ar)
        {
            WebRequestState webState = ar.AsyncState as WebRequestState;

            if(webState == null) return;
            if(webState.Timer != null)
            {
                webState.Timer.Dispose();
                webState.Timer = null;
            }

            Stream stream = HandleEndGetResponse(webState.WebRequest, ar);
            OnDownloadCompleted(webState.Url, stream);

            Monitor.Enter(_lock);
            //减少请求数量
            Interlocked.Decrement(ref _currentRequestCount);
            StartTask();
            Monitor.Exit(_lock);
        }

        /// <summary>
        /// Copies the whole body into a MemoryStream in 4096-byte chunks and rewinds it, so the
        /// network stream and response can be disposed in finally. memoryStream is assigned only
        /// after the full copy, so any exception, including one partway through reading, returns
        /// null. The caller owns the returned stream.
        /// </summary>
        private static Stream HandleEndGetResponse(WebRequest request, IAsyncResult ar)
        {
            if(request == null || ar == null) return null;
            
            WebResponse response = null;
            Stream targetStream = null;
            Stream memoryStream = null;

            try
            {
                response = request.EndGetResponse(ar);
                targetStream = response.GetResponseStream();
                if(targetStream != null && targetStream.CanRead)
                {
                    MemoryStream buffered = new MemoryStream();
                    byte[] buffer = new byte[4096];
                    int currentRead = 0;
                    while((currentRead = targetStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        buffered.Write(buffer, 0, currentRead);
                    }

                    memoryStream = buffered;
                    memoryStream.Seek(0, SeekOrigin.Begin);
                }
            }
            catch(Exception) { }
            finally
            {
                if(targetStream != null) targetStream.Dispose();
                if(response != null) response.Dispose();
            }
            return memoryStream;
        }

        // 下载超时回调函数
        // 如果下载超时，则取消此请求
        private void OnTimerCallBack(WebRequestState state)
        {
            if(state != null && state.WebRequest != null) state.WebRequest.Abort();
        }

        /// <summary>
        /// Handlers receive this instance as the sender.
        /// </summary>
        private void OnDownloadCompleted(string url, Stream stream)
        {
            DownloadArgs args = new DownloadArgs(url, stream);
            var trigger = Interlocked.CompareExchange(ref DownloadCompleted, null, null);
            if(trigger != null) trigger(this, args);
        }
    }
}
