/*
 * Prefetches the next page of a channel's media list. RequestCache advances the request arguments
 * by one page and hands them to one of two fetch clients. When the fetch completes, the handler
 * switches to the other client, stores the result, flags a network error and raises
 * CacheCompleted. RequestCache does nothing while the current client is busy. It throws while
 * IsNetError is set, so ResetCache must run after a failed fetch before another request can start.
 */
using System;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Galrinia.WebInterface.Interfaces;

namespace Galrinia.Caches
{
    public class ChannelContentCache : IDisposable
    {
        public bool IsNetError
        {
            get { return _isNetError; }
            private set { _isNetError = value; }
        }

        public event Action<ChannelContentCache> CacheCompleted;

        public MediaListRequestArgs RequestArgs
        {
            get { return _requestArgs; }
        }

        /// <summary>
        /// web访问相关
        /// </summary>
        private IMediaListFetch AvailableClient
        {
            // Indexes the two-slot client array by _clientIndex, which UpdateAvailableClient keeps
            // at 0 or 1.
            get { return _clients[_clientIndex]; }
        }
        public IMediaListFetch LastRequestClient { get; private set; }

        public MediaListRequestResult Result
        {
            get { return _result; }
            private set { _result = value; }
        }

        private string Channel
        {
            get { return _requestArgs == null ? null : _requestArgs.MediaType; }
        }

        /// <summary>
        /// 标志是否在等待缓存数据
        /// </summary>
        public bool IsWaitingCacheData { get; private set; }

        public bool HaveCacheData
        {
            // True only when a result has arrived and its list has at least one item. A non-null
            // Result is assumed to carry non-null data and lists.
            get { return Result != null && Result.data.lists.Count > 0; }
        }

        public ChannelContentCache(MediaListRequestArgs args, bool needCache)
        {
            _clients = new IMediaListFetch[2];
            _requestArgs = (MediaListRequestArgs)args.Clone();
            for (var i = 0; i < _clients.Length; ++i)
            {
                // needCache picks the client type for both slots. Both clients report to the same
                // completion handler.
                if (needCache)
                {
                    _clients[i] = new MediaListCacheClient();
                }
                else
                {
                    _clients[i] = new GalriniaClient();
                }
                _clients[i].MediaListFetchCompleted += OnMediaListFetchCompleted;
            }
            IsWaitingCacheData = false;
        }

        public void Dispose()
        {
            // Sets the flag only once and suppresses the finalizer, so the finalizer's own call is
            // skipped after an explicit Dispose.
            if (!_isDisposed)
            {
                _isDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        ~ChannelContentCache()
        {
            Dispose();
        }

        // Event Handler
        private void OnMediaListFetchCompleted(GalriniaClient client, MediaListRequestResult result)
        {
            IsWaitingCacheData = false;

            // The client switch and LastRequestClient are updated before listeners run, so a
            // CacheCompleted handler already sees the client that produced this result.
            UpdateAvailableClient();
            ClearCaches();
            Result = result;
            // A bad result sets IsNetError, which makes every later RequestCache throw until
            // ResetCache clears it.
            IsNetError = RequestResult.IsBadRequestResult(Result);

            if (CacheCompleted != null)
            {
                CacheCompleted(this);
            }
        }

        // API
        public void RequestCache()
        {
            //当前页不支持分页或者请求失败
            if (AvailableClient.IsBusy) return;
            if (IsNetError)
            {
                throw new InvalidOperationException("网络错误");
            }

            IsWaitingCacheData = true;
            //重置缓存
            ClearCaches();
            // Page is incremented before the fetch, so args that start at page 1 fetch page 2 on
            // the first call. The increment stays even if that fetch fails.
            _requestArgs.Page += 1;
            AvailableClient.FetchMediaList(_requestArgs);
        }

        public void ResetCache()
        {
            ClearCaches();
            _isNetError = false;
        }

        public void ClearCaches()
        {
            Result = null;
        }

        void UpdateAvailableClient()
        {
            LastRequestClient = AvailableClient;
            // Example: index 1 becomes (1 + 1) % 2 = 0, so successive fetches alternate between
            // slot 0 and slot 1.
            _clientIndex = (_clientIndex += 1) % _clients.Length;
        }

        private bool _isNetError;
        private MediaListRequestArgs _requestArgs;
        private IMediaListFetch[] _clients;
        private int _clientIndex;
        private MediaListRequestResult _result;

        private bool _isDisposed;
    }
}
