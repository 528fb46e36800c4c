/*
 * Adds page prefetching to ChannelContentSource through a ChannelContentCache. After each
 * successful forward load, the cache is reset and aligned to the current page by SyncPage.
 * TryCacheNextPage then starts a cache request, but only while the source is active, the network
 * is Wi-Fi, more pages exist, the cache is idle and empty, and the live client is not busy.
 * RequestContent serves a request from the cache when its page equals the cache's page:
 * immediately if data is ready, or through OnCacheCompleted if loading is still under way. Cached
 * replies go through the same OnListFetchCompleted path with a null client. Once disposed, every
 * entry point returns early.
 */
using System;
using Galrinia.Caches;
using Galrinia.Controls;
using Galrinia.UI;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Galrinia.WebInterface.Interfaces;
using Microsoft.Phone.Net.NetworkInformation;

namespace Galrinia.Contents
{
    public class ChannelContentSourceWithCache : ChannelContentSource, IDisposable
    {
        #region Properties

        /// <summary>
        /// This property is setter-only. Setting it true tries a prefetch at once; setting it false
        /// only blocks future prefetches.
        /// </summary>
        public bool IsActivating
        {
            set
            {
                if (_isDisposed)
                {
                    return;
                }
            
                _isActivating = value;
                if (_isActivating)
                {
                    TryCacheNextPage();
                }
            }
        }
        #endregion

        #region Fields

        private ChannelContentCache _cache = null;
        /// <summary>
        /// Set when the latest network request was for a page before the current one. Its
        /// completion then leaves the cache's page and data untouched.
        /// </summary>
        private bool _isRequestPreviousPage = false;
        /// <summary>
        /// Set when a request for the cache's page arrives while the cache is still loading.
        /// OnCacheCompleted clears it and replays the data.
        /// </summary>
        private bool _isWaitingCache = false;
        private bool _isActivating = false;
        private bool _isDisposed = false;

        // 由于网络消息的异步性，需要对网络条件的变化进行同步
        private bool _isNetworkAllowCacheNextPage = true;
        #endregion

        #region Constructors

        public ChannelContentSourceWithCache(MediaListRequestArgs args, bool needCache)
            : base(args, needCache)
        {
            _cache = new ChannelContentCache(args, needCache);
            _cache.CacheCompleted += OnCacheCompleted;

            // The Wi-Fi state is read once here; after this only network notifications update it.
            _isNetworkAllowCacheNextPage = NetworkUtility.CheckCurrentNetworkTypeIsWIFI();

            // 通过弱引用监听网络状态变化, 以免静态事件阻止本对象被回收
            WeakReference weakThis = new WeakReference(this);
            DeviceNetworkInformation.NetworkAvailabilityChanged += (sender, e) =>
            {
                // Once this object is collected, Target is null and the handler does nothing.
                ChannelContentSourceWithCache source = weakThis.Target as ChannelContentSourceWithCache;
                if (source != null)
                {
                    source.OnNetworkAvailabilityChanged(sender, e);
                }
            };
        }

        #endregion


        #region Interface implementation

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;

                // _cache becomes null here. Every later entry point checks _isDisposed before
                // touching it.
                _cache.Dispose();
                _cache = null;
                _isActivating = false;
        
                // 抑制析构(如有)
                GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region Destructor

        ~ChannelContentSourceWithCache()
        {
            Dispose();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// 是否可以在WIFI的环境下进行页面的缓存
        /// </summary>
        private bool CanContinueCacheWhenUseWifi()
        {
            // This check is looser than CanCacheNextPage. It skips the page and cache-state tests,
            // which TryCacheNextPage applies afterwards.
            return _isNetworkAllowCacheNextPage && !_client.IsBusy && _isActivating;
        }

        /// <summary>
        /// 同步外部页码至内部的存储页码项
        /// </summary>
        private void SyncPage()
        {
            // Copies Args, which UpdateArgs keeps current, into the cache's own args object, so
            // the cache starts from the page just shown.
            _cache.RequestArgs.Page = Args.Page;
            _cache.RequestArgs.PageSize = Args.PageSize;
        }
        #endregion

        #region Event handlers

        private void OnCacheCompleted(ChannelContentCache sender)
        {
            if (_isDisposed)
            {
                return;
            }

            // A completion with no waiting request leaves the data in the cache for the next
            // matching RequestContent.
            if (_isWaitingCache)
            {
                _isWaitingCache = false;
                FillListFromCache();
            }
        }

        #endregion

        #region Override methods

        private bool CanRequestMore()
        {
            // _pageCount stays -1 until the first good reply, so no prefetch happens before it.
            // With _pageCount 5, pages 1 to 4 allow a prefetch and page 5 does not.
            return Args.Page < _pageCount;
        }

        /// <summary>
        /// 尝试缓存下一页的信息
        /// </summary>
        private void TryCacheNextPage()
        {
            if (CanCacheNextPage())
            {
                _cache.RequestCache();
            }
        }

        private bool CanCacheNextPage()
        {
            // 成功的网络请求是对缓存可用性的充分保证
            // 网络操作失败, 并且对于网络缓存轮询是无效的
            return _isNetworkAllowCacheNextPage && CanRequestMore()
                && !_cache.HaveCacheData
                && !_cache.IsWaitingCacheData
                && !_cache.IsNetError
                && _isActivating
                && !_client.IsBusy;
        }

        private void FillListFromCache()
        {
            // With no client, the cached reply gets the same length, page-count and end-of-list
            // handling as a live fetch.
            OnListFetchCompleted(null, _cache.Result);
        }

        protected override void OnListFetchCompleted(GalriniaClient client, MediaListRequestResult result)
        {
            if (_isDisposed)
            {
                return;
            }

            // Listeners are notified first. Only after that, and only for a good forward reply, is
            // the cache reset, re-aligned and asked to prefetch.
            base.OnListFetchCompleted(client, result);
            if (!_isRequestPreviousPage && !RequestResult.IsBadRequestResult(result))
            {
                _cache.ResetCache();
                SyncPage();
                TryCacheNextPage();
            }
        }

        public override void RequestContent(ContentRequestArgs args)
        {
            if (_isDisposed)
            {
                return;
            }

            // Any request marks the source active, which CanCacheNextPage and
            // CanContinueCacheWhenUseWifi require.
            _isActivating = true;

            // The page size is always copied, but a cache hit is decided by page number alone.
            _cache.RequestArgs.PageSize = args.PageSize;

            if (_cache.RequestArgs.Page == args.Page)
            {
                _isRequestPreviousPage = false;

                if (_cache.HaveCacheData)
                {
                    // 更新全局页码
                    UpdateArgs(args);
                    // UpdateArgs runs first, so Args and the completion's Request show the page
                    // being served.
                    FillListFromCache();
                    return;
                }

                // While the cache is loading, no network request is made. Repeated requests
                // collapse into a single wait because the flag is set only once.
                if (_cache.IsWaitingCacheData)
                {
                    if (!_isWaitingCache)
                    {
                        // 更新全局页码
                        UpdateArgs(args);
                        _isWaitingCache = true;
                    }
                    return;
                }
                else if (CanCacheNextPage())
                {
                    base.RequestContent(args);
                    return;
                }
                else
                {
                    base.RequestContent(args);
                    return;
                }
            }
            else
            {
                // Any page other than the cached one goes straight to the network; moving to an
                // earlier page is flagged so its completion leaves the cache alone, and moving to
                // a later one clears the flag.
                _isRequestPreviousPage = args.Page < Args.Page;

                base.RequestContent(args);
            }            
        }
        #endregion

        void CheckNetworkAllowCache(NetworkInterfaceType type)
        {
            // Only the interface type in the notification decides this flag.
            _isNetworkAllowCacheNextPage = NetworkUtility.CheckNetworkTypeIsWIFI(type);
        }

        void OnNetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            // Only connect and characteristic-update notifications re-evaluate Wi-Fi. Any other
            // notification turns prefetching off.
            if (e.NotificationType == NetworkNotificationType.InterfaceConnected
                || e.NotificationType == NetworkNotificationType.CharacteristicUpdate)
            {
                CheckNetworkAllowCache(e.NetworkInterface.InterfaceType);

                // 仅当在WIFI连接时才会自动缓存下一页的数据
                if (CanContinueCacheWhenUseWifi())
                {
                    // This notification may come out of UI thread
                    System.Threading.SendOrPostCallback cb = delegate
                    {
                        SyncPage();
                        TryCacheNextPage();
                    };
                
                    // Send blocks until the callback has run through the UI dispatcher context, so
                    // SyncPage and the cache request run on that thread.
                    System.Threading.SynchronizationContext context = new System.Windows.Threading.DispatcherSynchronizationContext();
                    context.Send(cb, null);
                }
            }
            else
            {
                _isNetworkAllowCacheNextPage = false;
            }
        }
    }
}
