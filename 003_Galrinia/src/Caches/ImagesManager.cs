/*
 * Keeps one shared cache of image data keyed by URL, backed by ImageDataBase for storage and an
 * ImageDownload instance for network fetches. GetImage never waits: it builds a BitmapImage from a
 * cached stream, returns the placeholder already being filled for that URL, or registers a new
 * empty placeholder and fills it later on a thread-pool work item, either from the database or by
 * queuing a download whose completion event fills it. Both dictionaries are guarded by _lockObject
 * because the work items and the download callback run off the caller's thread, while every
 * SetSource call goes through the deployment dispatcher. Each added stream may trigger
 * ClearMemory, which trims the in-memory set once it reaches its limit. SyncLoadingAllImages is
 * the blocking alternative that prefetches a batch of URLs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Threading;
using System.IO;

namespace Galrinia.Caches
{
    public class ImagesManager
    {
        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static ImagesManager _instance = null;

        /// <summary>
        /// One stream per URL is shared by every BitmapImage built from it, so its position must be
        /// rewound before each read.
        /// </summary>
        private readonly Dictionary<string, Stream> _inMemoryImages = new Dictionary<string, Stream>();
        /// <summary>
        /// Placeholders already handed to callers whose data is still being fetched; an entry
        /// leaves when its data arrives or its download fails.
        /// </summary>
        private readonly Dictionary<string, BitmapImage> _loadingImages = new Dictionary<string, BitmapImage>();
        private readonly ImageDownload _imageDownloader = new ImageDownload();
        private readonly object _lockObject = new object();

        /// <summary>
        /// When the in-memory count reaches 60, 60 - 20 = 40 entries are evicted, leaving 20.
        /// </summary>
        private static int _maxImageCountInMemory = 60;
        private static int _needRemoveCount = _maxImageCountInMemory - 20;

        private ImagesManager()
        {
            // Completed downloads reach HandleDownloadImageCompleted only through this
            // subscription.
            _imageDownloader.DownloadCompleted += OnImageDownloadCompleted;
        }

        public static ImagesManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ImagesManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A placeholder removed here is never filled later, because both fill paths only act on
        /// URLs still present in _loadingImages.
        /// </summary>
        public void ClearCaches()
        {
            lock (_lockObject)
            {
                _inMemoryImages.Clear();
                _loadingImages.Clear();
                ImageDataBase.ClearDataBase();
            }
        }

        /// <summary>
        /// Blocks the caller until the batch download returns or its 30-second limit passes, then
        /// stores every returned stream in memory and in the database.
        /// </summary>
        public void SyncLoadingAllImages(ICollection<string> urls)
        {
            if (urls == null || urls.Count <= 0)
            {
                return;
            }

            List<string> needLoadingUrls = GetNeedDownloadImages(urls);
            if (needLoadingUrls.Count <= 0)
            {
                return;
            }

            // A null downloader leaves the cache unchanged.
            ImagesSynchronousDownloader downloader =
                ImagesSynchronousDownloader.StartDownload(needLoadingUrls, TimeSpan.FromSeconds(30));
            if (downloader != null)
            {
                lock (_lockObject)
                {
                    foreach (KeyValuePair<string, Stream> pair in downloader.ImagesStream)
                    {
                        AddImageToMemory(pair.Key, pair.Value, true);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty URLs and those already cached or pending are skipped, and the lock is held
        /// for the whole scan, including database reads.
        /// </summary>
        private List<string> GetNeedDownloadImages(ICollection<string> urls)
        {
            List<string> needLoadingUrls = new List<string>(urls.Count);
            lock (_lockObject)
            {
                foreach (string url in urls)
                {
                    if (string.IsNullOrEmpty(url) || _inMemoryImages.ContainsKey(url) || _loadingImages.ContainsKey(url))
                    {
                        continue;
                    }
                    
                    ImageTable table = ImageDataBase.ThreadSafeGetImageTableFromDataBase(url);
                    if (table != null)
                    {
                        // The URL is still queued for download after this, and AddImageToMemory
                        // later skips the database write and keeps this first stream.
                        AddImageToMemory(url, table.GetImageStream(), false);
                    }
                    needLoadingUrls.Add(url);
                }
            }
            return needLoadingUrls;
        }
     

        /// <summary>
        /// Returns null for an empty URL, a null in-memory entry, or a URL that is not a
        /// well-formed absolute URI; otherwise the returned image may still be empty.
        /// </summary>
        public BitmapImage GetImage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            BitmapImage image;
            lock (_lockObject)
            {
                image = ChoiceOrCreateNewImage(url);
            }
            return image;
        }

        private BitmapImage ChoiceOrCreateNewImage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            BitmapImage image = null;
            if (_inMemoryImages.ContainsKey(url))
            {
                //已经在内存中图片流
                if (_inMemoryImages[url]==null)
                {
                    return null;
                }
                // A new BitmapImage is made per call, and the rewind is needed because an earlier
                // SetSource left the shared stream at its end.
                image = new BitmapImage();
                _inMemoryImages[url].Seek(0, SeekOrigin.Begin);
                image.SetSource(_inMemoryImages[url]);
            }
            else if (_loadingImages.ContainsKey(url))
            {
                //正在加载中，返回BitmapImage
                image = _loadingImages[url];
            }
            else if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                //还没有加载，需要从数据库读取或下载
                image = new BitmapImage();
                // Registering the placeholder before queuing means concurrent calls for the same
                // URL get this same instance and queue no second work item.
                _loadingImages.Add(url, image);
                ThreadPool.QueueUserWorkItem((obj) => GetImageFromDataBaseOrCreateNew(url));
            }
            return image;
        }

        /// <summary>
        /// Runs on the thread pool, and on a database hit it only fills the placeholder if it is
        /// still pending, since a delete or clear in the meantime makes it return early.
        /// </summary>
        private void GetImageFromDataBaseOrCreateNew(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            ImageTable image = ImageDataBase.ThreadSafeGetImageTableFromDataBase(url);
            if (image != null)
            {
              //已经入过数据库，直接取
                BitmapImage img = null;
                lock (_lockObject)
                {
                    if (_loadingImages.ContainsKey(url))
                    {
                        img = _loadingImages[url];
                        _loadingImages.Remove(url);
                    }
                }

                if (img == null)
                {
                    return;
                }

                Stream stream = image.GetImageStream();
                if (stream != null)
                {
                    // SetSource is marshalled to the dispatcher thread instead of being called
                    // from this pool thread.
                    System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        img.SetSource(stream);
                    });
                }

                lock (_lockObject)
                {
                    if (!_inMemoryImages.ContainsKey(url))
                    {
                        // Passing false skips the database write because the data came from there;
                        // a null stream is ignored by AddImageToMemory.
                        AddImageToMemory(url, stream, false);
                    }
                }
                return;
            }

            // On a database miss the placeholder stays in _loadingImages until the download
            // callback fires.
            CreateNewImage(url);
        }

        private void CreateNewImage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            _imageDownloader.AddTask(url, true);
        }

        /// <summary>
        /// A failed download drops the placeholder, so the next GetImage for that URL starts a
        /// fresh attempt; states other than Failed and Success are ignored and leave it pending.
        /// </summary>
        private void OnImageDownloadCompleted(object sender, ImageDownload.DownloadArgs e)
        {
            if (e.State == ImageDownload.DownloadSate.Failed)
            {
                lock (_lockObject)
                {
                    if (_loadingImages.ContainsKey(e.Url))
                    {
                        _loadingImages.Remove(e.Url);
                    }
                }
                return;
            }

            if (e.State != ImageDownload.DownloadSate.Success)
            {
                return;
            }

            HandleDownloadImageCompleted(e.Url, e.Stream);
        }


        /// <summary>
        /// The whole batch is removed under one lock from the database, memory and the pending set.
        /// </summary>
        public void DeleteImages(ICollection<string> list)
        {
            if (list == null || list.Count <= 0)
            {
                return;
            }

            lock (_lockObject)
            {
                foreach (string url in list)
                {
                    DeleteImage(url);
                }
            }
        }

        /// <summary>
        /// Expects the caller to hold _lockObject.
        /// </summary>
        private void DeleteImage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            ImageTable item = ImageDataBase.ThreadSafeGetImageTableFromDataBase(url);
            if (item != null)
            {
                ImageDataBase.DeleteItemFromDatabase(url);
            }

            if (_inMemoryImages.ContainsKey(url))
            {
                _inMemoryImages.Remove(url);
            }
            if (_loadingImages.ContainsKey(url))
            {
                _loadingImages.Remove(url);
            }
        }

        /// <summary>
        /// Empty streams are ignored, leaving the placeholder pending, and a URL no longer pending
        /// is dropped without caching.
        /// </summary>
        private void HandleDownloadImageCompleted(string url, Stream stream)
        {
            if (string.IsNullOrEmpty(url) || stream == null || stream.Length <= 0)
            {
                return;
            }
                
            lock (_lockObject)
            {
                if (!_loadingImages.ContainsKey(url))
                {
                    return;
                }

                BitmapImage img = _loadingImages[url];
                _loadingImages.Remove(url);
                AddImageToMemory(url, stream, true);

                // The rewind happens inside the dispatched call because storing the stream may
                // have moved its position, and the call runs after the lock is released.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    img.SetSource(stream);
                });
            }
        }

        /// <summary>
        /// With needStoreToDataBase set, a row is written only if none exists; if CreateImageTable
        /// returns null the stream is not kept in memory either, and an existing key keeps its
        /// earlier stream.
        /// </summary>
        private void AddImageToMemory(string url, Stream stream, bool needStoreToDataBase)
        {
            if (string.IsNullOrEmpty(url) || stream == null || stream.Length <= 0)
            {
                return;
            }

            if (needStoreToDataBase && ImageDataBase.ThreadSafeGetImageTableFromDataBase(url) == null)
            {
                ImageTable item = ImageTable.CreateImageTable(url, stream);
                if (item == null)
                {
                    return;
                }
                ImageDataBase.AddItemToDataBase(item);
            }

            if (!_inMemoryImages.ContainsKey(url))
            {
                _inMemoryImages.Add(url, stream);
            }

            ClearMemory();
        }

        /// <summary>
        /// Example: at 60 entries the first 40 in dictionary enumeration order, not necessarily the
        /// oldest, are removed, leaving 20.
        /// </summary>
        private void ClearMemory()
        {
            if (_inMemoryImages.Count < _maxImageCountInMemory)
            {
                return;
            }

            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            Dictionary<string, Stream> list = new Dictionary<string, Stream>();
            int count = 0;
            foreach (KeyValuePair<string, Stream> pair in _inMemoryImages)
            {
                list.Add(pair.Key, pair.Value);
                if (++count >= _needRemoveCount)
                {
                    break;
                }
            }

            if (list.Count == _inMemoryImages.Count)
            {
                _inMemoryImages.Clear();
                return;
            }

            foreach (KeyValuePair<string, Stream> pair in list)
            {
                _inMemoryImages.Remove(pair.Key);
            }
        }
    }
}
