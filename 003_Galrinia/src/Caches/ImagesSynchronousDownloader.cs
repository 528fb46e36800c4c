using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Galrinia.Caches
{
    public class ImagesSynchronousDownloader
    {
        public Dictionary<string, Stream> ImagesStream { get; private set; }
        private int _count;
        private readonly ManualResetEvent _manualResetEvent;
        private bool _isInWaiting;
        private readonly object _lock = new object();

        private readonly ImageDownload _imageDownloader;
        private ImagesSynchronousDownloader(ICollection<string> list)
        {
            ImagesStream = new Dictionary<string, Stream>();
            _manualResetEvent = new ManualResetEvent(false);

            _imageDownloader = new ImageDownload();
            _imageDownloader.DownloadCompleted += OnImageDownloadCompleted;
            _imageDownloader.AddAllTasks(list, false);
            // Counts the URLs queued, so a URL listed twice is waited for once.
            _count = _imageDownloader.GetWaitStartTaskCount();
        }

        /// <summary>
        /// 开始同步下载
        /// </summary>
        /// <param name="collections"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static ImagesSynchronousDownloader StartDownload(ICollection<string> collections, TimeSpan duration)
        {
            if (collections == null) throw new ArgumentNullException("collections");
            var downloader = new ImagesSynchronousDownloader(collections);
            downloader.StartDownload(duration);
            return downloader;
        }

        /// <summary>
        /// Destroy this Object.
        /// </summary>
        ~ImagesSynchronousDownloader()
        {
            WaitDone();
        }

        /// <summary>
        /// 同步下载
        /// </summary>
        /// <param name="timesSpan"></param>
        private void StartDownload(TimeSpan timesSpan)
        {
            // With nothing queued the wait is skipped, so ImagesStream stays empty and the
            // finalizer still runs.
            if (_imageDownloader.GetWaitStartTaskCount() <= 0) return;
            _isInWaiting = true;
            _imageDownloader.Start();
            // Blocks the calling thread until every URL has reported or the timeout passes; on
            // timeout ImagesStream holds only the images that arrived.
            _manualResetEvent.WaitOne(timesSpan);
            WaitDone();
        }

        /// <summary>
        /// 图片下载完成回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnImageDownloadCompleted(object sender, ImageDownload.DownloadArgs e)
        {
            lock (_lock)
            {
                // Completions arriving after WaitDone are dropped, so ImagesStream stops changing
                // once the caller has it.
                if (!_isInWaiting) return;
                // A repeated URL is stored once and counted once.
                if (!ImagesStream.ContainsKey(e.Url))
                {
                    ImagesStream.Add(e.Url, e.Stream);
                }

                // _count is the number of distinct URLs queued at construction, so the event is set
                // once all of them have completed.
                if (ImagesStream.Count >= _count)
                {
                    _manualResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// 停止同步的内容
        /// </summary>
        private void WaitDone()
        {
            lock (_lock)
            {
                // Guards against a second run from the finalizer once the event is disposed;
                // GC.SuppressFinalize keeps the finalizer from calling this again.
                if (_isInWaiting)
                {
                    _manualResetEvent.Dispose();
                    _isInWaiting = false;
                    GC.SuppressFinalize(this);
                }
            }
        }
    }
}
