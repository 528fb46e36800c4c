/*
 * Serves media list requests from the cache by passing them to a CacheManageUtility built for
 * IMediaListFetch. The constructor picks the expiry interval from whether the current channel
 * passes the channel-type test. When a fetch succeeds, the list's picture URLs are handed to
 * ImagesManager for loading. When a cached list is replaced by an automatic update, the old list's
 * pictures are deleted. Completion is forwarded to subscribers through the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Galrinia.WebInterface;
using Galrinia.WebInterface.Interfaces;
using Galrinia.Utilities;

namespace Galrinia.Caches
{
    public class MediaListCacheClient : IMediaListFetch
    {
        #region IMediaListFetch Members

        public event AsyncIoCompletedHandler<MediaListRequestResult> MediaListFetchCompleted;

        public MediaListCacheClient()
        {
            string channel = AppGlobalData.Instance.ChannelPageParameters.Channel;
            TimeSpan expiration = RequestFactory.ChannelType.Test(channel)
                                      ? SlidingExpirationDefinition.ChannelVideoListSlidingExpiration
                                      : SlidingExpirationDefinition.MicroVideoListSlidingExpiration;

            // The utility does the actual caching and fetching; this class only wires up its two
            // events and passes calls through.
            _utility =
                new CacheManageUtility<MediaListRequestArgs, MediaListRequestResult>(typeof(IMediaListFetch),
                                                                                        expiration);
            _utility.FetchCompleted += OnMediaListFetchCompleted;
            _utility.UpdateCompleted += OnUpdateCompleted;
        }

        public bool FetchMediaList(MediaListRequestArgs args)
        {
            return _utility.AsyncFetch(args);
        }

        public void CancelLastAsyncOperation()
        {
            _utility.CancelLastAsyncOperation();
        }

        public bool IsBusy
        {
            get { return _utility.IsBusy; }
        }

        #endregion

        /// <summary>
        /// Runs after a cached list is replaced. There is nothing to clean up when the old result
        /// is missing or was a bad request.
        /// </summary>
        private void OnUpdateCompleted(MediaListRequestResult oldResult, MediaListRequestResult newResult)
        {
            //自动更新的请求结果不为空
            if (oldResult == null || RequestResult.IsBadRequestResult(oldResult)) return;
            // The capacity equals the item count, so the list never has to grow while it collects
            // one picture per item.
            List<string> images = new List<string>(oldResult.data.lists.Count);

            foreach (MediaItem item in oldResult.data.lists)
            {
                images.Add(item.pic);
            }
            ImagesManager.Instance.DeleteImages(images);
        }

        private readonly CacheManageUtility<MediaListRequestArgs, MediaListRequestResult> _utility;

        /// <summary>
        /// Pictures are requested only for good results, but subscribers are notified either way so
        /// they can handle the failure themselves.
        /// </summary>
        private void OnMediaListFetchCompleted(GalriniaClient client, MediaListRequestResult result)
        {
            //请求是成功获取的时候才保存图片
            if (!RequestResult.IsBadRequestResult(result))
            {
                List<string> images = new List<string>(result.data.lists.Count);

                foreach (MediaItem item in result.data.lists)
                {
                    images.Add(item.pic);
                }

                ImagesManager.Instance.SyncLoadingAllImages(images);
            }

            
            NotifyMediaListFetchCompleted(client, result);
        }

        private void NotifyMediaListFetchCompleted(GalriniaClient client, MediaListRequestResult result)
        {
            // The handler is captured before BeginInvoke, so the delegate that runs is the one
            // subscribed at this moment.
            AsyncIoCompletedHandler<MediaListRequestResult> handler = MediaListFetchCompleted;
            if (handler != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                              {
                                                                  handler.Invoke(client, result);
                                                              });
            }
        }
    }
}
