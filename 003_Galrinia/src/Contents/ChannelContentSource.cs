/*
 * Adapts a paged media-list web request to the content-source protocol. RequestContent copies the
 * caller's page and page size into the shared MediaListRequestArgs and starts a fetch on the
 * client chosen at construction. OnListFetchCompleted turns the client's reply into a
 * ContentRequestCompletedArgs and passes it to NotifyContentRequestCompleted. The total length and
 * page count come from the first good reply and are kept, so later requests past the end fail
 * before any network call. Convert maps each MediaItem to a MediaListViewItemModel for display.
 */
using Galrinia.Caches;
using Galrinia.Controls;
using Galrinia.UI;
using Galrinia.Utilities;
using Galrinia.WebInterface;

namespace Galrinia.Contents
{
    public class ChannelContentSource : WebContentSource<WebInterface.Interfaces.IMediaListFetch>
    {
        #region Properties
        /// <summary>
        /// Returns the live _requestArgs instance, not a copy, so changes made through it alter the
        /// next fetch.
        /// </summary>
        public MediaListRequestArgs Args
        {
            get
            {
                return _requestArgs;
            }
        }
        #endregion

        #region Fileds
        private MediaListRequestArgs _requestArgs = null;
        /// <summary>
        /// A value of -1 means the page count is not yet known. It is assigned only while negative,
        /// so the first good reply fixes it for the life of the object.
        /// </summary>
        protected int _pageCount = -1;
        #endregion

        #region Constructors

        /// <summary>
        /// needCache picks the client: MediaListCacheClient when true, GalriniaClient otherwise.
        /// Both raise MediaListFetchCompleted.
        /// </summary>
        public ChannelContentSource(MediaListRequestArgs args, bool needCache)
        {
            _requestArgs = args;
            if (needCache)
            {
                _client = new MediaListCacheClient();
            }
            else
            {
                _client = new GalriniaClient();
            }

            // 注册网络请求完成事件的监听器
            _client.MediaListFetchCompleted += OnListFetchCompleted;
        }
        #endregion

        #region Override methods

        public override void PrepareRequest(ContentRequestArgs args, PrepareContentRequestResult result)
        {
            base.PrepareRequest(args, result);

            // The clone is built only when the base class reports the request can be done. Cloning
            // keeps the shared _requestArgs untouched here, unlike RequestContent, which mutates
            // it.
            if (result.CanBeAccomplished)
            {
                // 派生类应采用亚型(covariance)实现该属性以避免这个类型转换
                MediaListRequestArgs request = (MediaListRequestArgs)_requestArgs.Clone();
                request.Page = args.Page;
                request.PageSize = args.PageSize;
                args.Request = request;
            }
        }

        public override void RequestContent(ContentRequestArgs args)
        {
            // 检查页面越界
            // 负长度表示未知
            if (Length >= 0 && args.Position > Length)
            {
                // An out-of-range request completes synchronously with Failed/RequestOutOfRange
                // and no fetch. For example, with Length 40 a Position of 41 fails, but 40 passes
                // because the check is strictly greater.
                ContentRequestCompletedArgs eventArgs = new ContentRequestCompletedArgs();
                eventArgs.Message = "已经到最后一条记录了";
                eventArgs.ErrorLevel = ErrorLevel.Failed;
                eventArgs.ErrorCategory = ErrorCategory.RequestOutOfRange;
                eventArgs.Request = null;
                eventArgs.Result = null;

                NotifyContentRequestCompleted(eventArgs);
                return;
            }

            // Page and PageSize must be written first, because the client is handed the same
            // shared args object.
            UpdateArgs(args);
            _client.FetchMediaList(_requestArgs);
        }

        public override object Convert(object dataSource)
        {
            // Input that is not a MediaItem still yields an empty model, never null.
            MediaListViewItemModel item = new MediaListViewItemModel();
            if (dataSource is MediaItem)
            {
                MediaItem data = (MediaItem)dataSource;
                item.Source = data;
                item.Picture = data.pic;
                item.Title = data.name;
                item.Rating = data.tinf;
                item.Subtitle = data.vinf;
            }

            return item;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Mutates the shared _requestArgs in place. The cached subclass relies on this to keep
        /// Args current before SyncPage copies it.
        /// </summary>
        protected void UpdateArgs(ContentRequestArgs args)
        {
            // args由外部传入, 生命期很短, 最好不要缓存它的实例
            _requestArgs.Page = args.Page;
            _requestArgs.PageSize = args.PageSize;
        }

        /// <summary>
        /// 网络请求完成回调函数
        /// </summary>
        /// <param name="client"></param>
        /// <param name="result"></param>
        protected virtual void OnListFetchCompleted(GalriniaClient client, MediaListRequestResult result)
        {
            // Request refers to the shared args, so it reports the page set by the most recent
            // UpdateArgs call.
            ContentRequestCompletedArgs eventArgs = new ContentRequestCompletedArgs();
            eventArgs.Request = _requestArgs;

            // 对非常识性异常情况的处理流程
            if (RequestResult.IsBadRequestResult(result))
            {
                // A cancelled IO is reported as cancelled rather than a failure; a null result
                // means a network error, a non-null bad result means the server returned an error.
                eventArgs.ErrorLevel = client.IoCancelled ? ErrorLevel.Canceled : ErrorLevel.Failed;
                eventArgs.ErrorCategory = result == null ? ErrorCategory.Network : ErrorCategory.DataValidation;
                eventArgs.Message = result == null ? "网络连接错误! 请检查您的网络设置." : "很抱歉, 服务器正忙, 请稍候再试";
                NotifyContentRequestCompleted(eventArgs);
                return;
            }

            // 填充result
            if (Length < 0)
            {
                // Assigned only while Length is still negative, so once a reply sets it, later
                // replies do not change it.
                Length = result.data.num.IntParse(-1);
            }

            // 检查页端编号边界
            if (_pageCount < 0)
            {
                // Set once from the first good reply's pagenum, and checked below and by the
                // cached subclass's CanRequestMore.
                _pageCount = result.data.pagenum.IntParse(int.MaxValue);
            }

            // Reaching the last page still succeeds and returns data; it only adds the end-of-list
            // message. For example, with _pageCount 5, Page 5 gets the message and Page 4 does
            // not.
            if (_requestArgs.Page >= _pageCount)
            {
                eventArgs.Message = "已经到最后一条记录了";
            }

            // 异步对话于此结束, 通知请求的发起对象
            eventArgs.ErrorLevel = ErrorLevel.Succeeded;
            // On success the reply's item list becomes Result, with no error category set.
            eventArgs.Result = result.data.lists;
            NotifyContentRequestCompleted(eventArgs);
        }

        #endregion
    }
}
