/*
 * Fetches media details through a cache utility that holds results with a sliding expiration and
 * reports them through an event. A completed fetch is re-raised to subscribers on the UI
 * dispatcher. When a cached entry is replaced by a newer result, the image named by the old
 * result's picture is deleted through the images manager.
 */
using System.Collections.Generic;
using System.Windows;

using Galrinia.WebInterface;
using Galrinia.WebInterface.Interfaces;

namespace Galrinia.Caches
{
    public class MediaDetailCacheClient : IMediaDetailFetch
    {
        private CacheManageUtility<MediaDetailRequestArgs, MediaDetailRequestResult> _utilty;

        public MediaDetailCacheClient()
        {
            // The utility is built for the IMediaDetailFetch type and the media-detail sliding
            // expiration, and both handlers are attached before any fetch can run.
            _utilty = new CacheManageUtility<MediaDetailRequestArgs, MediaDetailRequestResult>(typeof(IMediaDetailFetch), SlidingExpirationDefinition.MediaDetailSlidingExpiration);
            _utilty.FetchCompleted += OnFetchCompleted;
            _utilty.UpdateCompleted += OnUpdateCompleted;
        }

        public event AsyncIoCompletedHandler<MediaDetailRequestResult> MediaDetailFetchCompleted;

        public bool FetchMediaDetail(MediaDetailRequestArgs args)
        {
            return _utilty.AsyncFetch(args);
        }

        public void CancelLastAsyncOperation()
        {
            _utilty.CancelLastAsyncOperation();
        }

        public bool IsBusy
        {
            get { return _utilty.IsBusy; }
        }

        private void OnUpdateCompleted(MediaDetailRequestResult oldResult, MediaDetailRequestResult newResult)
        {
            // Null or bad-request results carry no usable picture, so nothing is deleted for them.
            if (oldResult != null && !RequestResult.IsBadRequestResult(oldResult))
            {
                ImagesManager.Instance.DeleteImages(new List<string>() { oldResult.data.picture});
            }
        }

        private void OnFetchCompleted(GalriniaClient client, MediaDetailRequestResult result)
        {
            AsyncIoCompletedHandler<MediaDetailRequestResult> handler = MediaDetailFetchCompleted;
            if (handler != null)
            {
                // Copying the handler to a local first lets a listener detach between the null
                // check and the call, and BeginInvoke queues that call on the UI thread.
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(client, result));
            }
        }
    }
}
