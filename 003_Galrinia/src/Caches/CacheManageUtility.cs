/*
 * Wraps a GalriniaClient so that one fetch call, found by reflection, is backed by a local cache
 * database keyed by request URL. The constructor checks the given interface against those the
 * client implements. It then subscribes to the interface's completion event and finds its fetch
 * method, both picked by attribute. A fetch invokes that method on the client and arms a one-shot
 * timer that cancels the client if it is still busy. On completion, a good result is written to
 * the cache and announced, and a bad result is replaced by a cached one when the cache has it.
 * _currentArgs carries the arguments from the start of a fetch to the completion handler, and
 * OnFetchCompleted clears it along with the busy flag.
 */
using System;
using System.Threading;
using Galrinia.WebInterface;
using System.Reflection;
using Galrinia.WebInterface.Attributes;
using Galrinia.WebInterface.Interfaces;

namespace Galrinia.Caches
{
    public partial class CacheManageUtility<TArgs, TResult>
        : IHttpRequestClient
        where TArgs: RequestArgs
        where TResult: RequestResult
    {
        /// <summary>
        /// The order matters. CheckFetchType reads _client, which its field initializer has already
        /// created. _fetchType is assigned after the check and before the two reflection steps that
        /// read it. Any failed check throws ArgumentNullException or ArgumentException from the
        /// constructor.
        /// </summary>
        public CacheManageUtility(Type fetchType, TimeSpan expiration)
        {
            _expiration = expiration;
            CheckFetchType(fetchType);
            _fetchType = fetchType;
            RegisterFetchCompletedEvent();
            _fetchMethod = FindFetchMethod();
        }

        /// <summary>
        /// Runs on the client's completion event. The watchdog timer is disposed first so it cannot
        /// cancel a later request on the same client. On a bad result, the cache entry for the same
        /// request URL is tried; a successful Parse also raises DataReady with the cached value.
        /// </summary>
        private void OnClientFetchCompleted(GalriniaClient client, TResult result)
        {
            if(_timer != null) 
            {
                _timer.Dispose();
                _timer = null;
            }

            if(RequestResult.IsBadRequestResult(result))
            {
                CacheItem cache = null;
                TResult cacheResult = default(TResult);
                if(TryReadCache(_currentArgs, out cache)
                    && Parse(cache, out cacheResult))
                {//如果从网络获得数据失败,并且本地有可用数据,则使用本地数据
                    OnFetchCompleted(client, cacheResult);
                }
                else
                {
                    OnFetchCompleted(client, result);
                }
            }
            else//网络请求成功
            {
                // The cache is written before any event is raised. Listeners therefore get
                // UpdateCompleted (only when an entry already existed), then DataReady, then
                // FetchCompleted, in that order.
                UpdateOrCreateCache(_currentArgs, result);
                OnReady(result);
                OnFetchCompleted(client, result);
            }
        }

        private void OnTimerCallback(object state)
        {
            // Does nothing if the request has already finished by the time the timer fires.
            if(_client.IsBusy) GalriniaClient.SafeIoCancel(_client);
        }

        /// <summary>
        /// Stores args before invoking so the completion handler can build the cache key from its
        /// RequestUrl. The timer is armed only when the fetch method reports that it started. It
        /// fires once after the media-list interval, because its period is Infinite.
        /// </summary>
        private bool FetchFromNet(TArgs args)
        {
            if(args == null) return false;
            _currentArgs = args;
            bool started = InvokeFetchMethod(args);
            if(started)
            {
                _timer = new Timer(OnTimerCallback);
                _timer.Change((int)SlidingExpirationDefinition.MediaListConnectSlidingExpiration.TotalMilliseconds, Timeout.Infinite);
            }
            return started;
        }

        private bool InvokeFetchMethod(TArgs args)
        {
            if(_fetchMethod == null) return false;
            // The reflected method must take exactly one argument and return bool, or the cast
            // throws. Exceptions thrown inside it arrive wrapped in TargetInvocationException.
            return (bool)_fetchMethod.Invoke(_client, new object[]{ args });
        }

        /// <summary>
        /// Returns true as soon as the work is queued, not when the fetch succeeds. _isBusy is set
        /// before queuing so that IsBusy reports true straight away. Fetch receives args.Clone() as
        /// its thread-pool state.
        /// </summary>
        public bool AsyncFetch(TArgs args)
        {
            if(null == args) return false;
            _isBusy = true;
            ThreadPool.QueueUserWorkItem(Fetch, args.Clone());
            return true;
        }

        public void CancelLastAsyncOperation()
        {
            if(_client != null && _client.IsBusy) GalriniaClient.SafeIoCancel(_client);
        }

        public bool IsBusy
        {
            // _isBusy covers the gap between queuing and the client starting; the client's own
            // flag covers its network work.
            get { return _isBusy || (_client != null && _client.IsBusy); }
        }

        public event AsyncIoCompletedHandler<TResult> FetchCompleted;

        /// <summary>
        /// Clears the state before raising the event, so a handler may start the next fetch.
        /// CompareExchange with null/null is an atomic read of the delegate, and the null check and
        /// call use that snapshot.
        /// </summary>
        private void OnFetchCompleted(GalriniaClient client, TResult result)
        {
            _currentArgs = null;
            _isBusy = false;
            var trigger = Interlocked.CompareExchange(ref FetchCompleted, null, null);
            if(trigger != null) trigger(client, result);
        }

        public event Action<TResult> DataReady;

        private void OnReady(TResult result)
        {
            var trigger = Interlocked.CompareExchange(ref DataReady, null, null);
            if(trigger != null) trigger(result);
        }

        public event Action<TResult, TResult> UpdateCompleted;

        private void OnUpdated(TResult oldResult, TResult newResult)
        {
            var trigger = Interlocked.CompareExchange(ref UpdateCompleted, null, null);
            if(trigger != null) trigger(oldResult, newResult);
        }

        /// <summary>
        /// GetMethods returns public methods, and the attribute must be declared directly on the
        /// method (inherit is false). The first match wins, and having none throws.
        /// </summary>
        private MethodInfo FindFetchMethod()
        {
            MethodInfo method = null;
            foreach(var m in _fetchType.GetMethods())
            {
                //具有FetchDataMethod属性
                if(m.IsDefined(typeof(FetchDataMethodAttribute), false))
                {
                    method = m;
                    break;
                }
            }

            if(method == null)
            {//不存在FetchDataMethod属性
                throw new ArgumentException("fetchType method");
            }

            return method;
        }

        private void CheckFetchType(Type fetchType)
        {
            if(fetchType == null) throw new ArgumentNullException("fetchType");
            
            // Rejects the type only when it is neither an interface nor marked with
            // FetchDataInterfaceAttribute.
            if(!fetchType.IsInterface &&
                !fetchType.IsDefined(typeof(FetchDataInterfaceAttribute), false))
            {//不是接口并且不具有FetchDataInterfaceAttribute属性
                throw new ArgumentException("fetchType");
            }

            bool found = false;
            // The type must be one of the interfaces GalriniaClient implements, otherwise the
            // handler cannot be attached and the method cannot be invoked on _client.
            foreach(var i in _client.GetType().GetInterfaces())
            {
                if(fetchType.Equals(i))
                {
                    found = true;
                    break;
                }
            }
            if(!found)
            {//不存在该接口
                throw new ArgumentException("fetchType");
            }
        }

        /// <summary>
        /// Takes the first event marked FetchDataCompleteEventAttribute. AddEventHandler throws if
        /// the event's delegate type is not AsyncIoCompletedHandler&lt;TResult&gt;.
        /// </summary>
        private void RegisterFetchCompletedEvent()
        {
            EventInfo eventInfo = null;
            foreach(var e in _fetchType.GetEvents())
            {
                //具有FetchDataCompleteEvent属性
                if(e.IsDefined(typeof(FetchDataCompleteEventAttribute), false))
                {
                    eventInfo = e;
                    break;
                }
            }

            if(eventInfo == null)
            {//不存在FetchDataCompleteEvent属性
                throw new ArgumentException("fetchType event");
            }
            eventInfo.AddEventHandler(_client,
                new AsyncIoCompletedHandler<TResult>(OnClientFetchCompleted));
        }

        private bool TryReadCache(TArgs args, out CacheItem cache)
        {
            if(args == null)
            {
                cache = null;
                return false;
            }
            // The key is the request URL alone, so two argument objects with the same URL share
            // one entry.
            cache = CacheDataBase.Instance.ThreadSafeFind(args.RequestUrl);
            return (null != cache);
        }

        /// <summary>
        /// 检查缓存是否过期
        /// </summary>
        private bool IsCacheTimeout(CacheItem cache)
        {
            if(cache == null) return true;
            return cache.IsExpiry();
        }

        /// <summary>
        /// As a side effect, raises DataReady when the cached value is non-null. The cast throws if
        /// the stored value is not a TResult.
        /// </summary>
        private bool Parse(CacheItem cache, out TResult result)
        {
            if(cache == null)
            {
                result = default(TResult);
                return false;
            }

            result = (TResult)cache.GetValue();
            if(result != null) OnReady(result);
            return (result != null);
        }

        private void DeleteCache(CacheItem cache)
        {
            if(cache == null) return;
            CacheDataBase.Instance.DeleteCache(cache.Key);
        }

        /// <summary>
        /// 更新或创建缓存
        /// </summary>
        private CacheItem UpdateOrCreateCache(TArgs args, TResult result)
        {
            // If CreateCache returns null, nothing is stored and null is returned. The old value
            // is read before UpdateCache replaces it, so UpdateCompleted receives both the old and
            // the new result.
            CacheItem cache = CacheItem.CreateCache(args.RequestUrl, result, _expiration);
            if(cache != null)
            {
                CacheItem existCache = CacheDataBase.Instance.ThreadSafeFind(cache.Key);
                if(existCache != null)
                {//如果当前仓库存在相同的请求,则更新
                    TResult existResult = (TResult)existCache.GetValue();
                    CacheDataBase.Instance.UpdateCache(cache);
                    OnUpdated(existResult, result);
                }
                else
                {//如果当前仓库不存在相同的请求, 则添加
                    CacheDataBase.Instance.AddNewCache(cache);
                }
            }
            return cache;
        }

        private TArgs _currentArgs = null;
        private bool _isBusy = false;
        private Timer _timer = null;
        private readonly GalriniaClient _client = new GalriniaClient();
        private readonly Type _fetchType;
        private readonly MethodInfo _fetchMethod;
        private readonly TimeSpan _expiration;
    }
}
