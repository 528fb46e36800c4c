namespace Galrinia.Caches
{
    public partial class CacheManageUtility<TArgs, TResult>
    {
        /// <summary>
        /// Work item queued by AsyncFetch: a cache that has not expired answers at once; otherwise
        /// the net is asked, and when that cannot start, the cache is used even if expired.
        /// </summary>
        private void Fetch(object state)
        {
            TArgs args = state as TArgs;
            CacheItem cache = null;
            TResult result;
            if(TryReadCache(args, out cache) && !IsCacheTimeout(cache))
            {
                if(Parse(cache, out result))
                {//缓存未过期, 直接使用
                    OnFetchCompleted(_client, result);
                    return;
                }
                //缓存不可读, 删除
                DeleteCache(cache);
                cache = null;
            }

            if(!FetchFromNet(args))
            {//网络请求未能发出, 使用本地缓存(即使已过期)
                Parse(cache, out result);
                OnFetchCompleted(_client, result);
            }
        }
    }
}
