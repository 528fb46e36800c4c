/*
 * Supplies a paged MediaListView with content fetched over the network. MediaListViewContentSource
 * holds the total item count (Length, -1 while unknown) and a home position, and raises
 * ContentRequestComplete on the UI dispatcher. WebContentSource checks in PrepareRequest whether a
 * request fits inside the known length and whether the client is free, and cancels through the
 * client. PictureContentSource turns a page request into MediaPictureRequestArgs and fetches it
 * with GalriniaClient. When the reply arrives, it records the total count and page count from the
 * first good reply, then reports success or failure asynchronously through ContentRequestComplete.
 */
using System;
using System.Windows;
using Galrinia.WebInterface;
using Galrinia.Report;
using Galrinia.WebInterface.Interfaces;
using System.Windows.Controls;
using Galrinia.Utilities;
using Galrinia.Controls;

namespace Galrinia.Controls
{
    public abstract class MediaListViewContentSource : UIHelper.ImplementNotifyPropertyChanged, IMediaListViewContentSource
    {
        #region IMediaListViewContentSource members

        /// <summary>
        /// -1 means the total is not yet known. WebContentSource treats a negative value as no
        /// upper bound.
        /// </summary>
        public int Length
        {
            get
            {
                return _length;
            }
            set
            {
                SetValue<int>("Length", ref _length, value);
            }
        }

        public int HomePosition
        {
            get { return _homePosition; }
            set
            {
                SetValue<int>("HomePosition", ref _homePosition, value);
            }
        }

        public abstract void PrepareRequest(ContentRequestArgs e, PrepareContentRequestResult result);
        public abstract void RequestContent(ContentRequestArgs e);

        /// <summary>
        /// 取消当前请求(如果有的话)
        /// </summary>
        public abstract void CancelRequest();

        public event ContentRequestCompleteHandler ContentRequestComplete;

        /// <summary>
        /// The base version passes each item through unchanged. Subclasses override it to wrap
        /// items in view models.
        /// </summary>
        public virtual object Convert(object dataSource)
        {
            return dataSource;
        }

        #endregion

        /// <summary>
        /// BeginInvoke moves the event onto the UI thread, so handlers may touch controls, and the
        /// caller never blocks. The handler is read inside the lambda, so whoever is subscribed at
        /// dispatch time receives the event.
        /// </summary>
        protected void NotifyContentRequestCompleted(ContentRequestCompletedArgs args)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var handler = ContentRequestComplete;
                if (null != handler)
                {
                    handler.Invoke(this, args);
                }
            });
        }

        /// <summary>
        /// Stays -1 until PictureContentSource stores the count from its first good reply.
        /// </summary>
        protected int _length = -1;
        protected int _homePosition = 1;
    }
}

namespace Galrinia.Contents
{
    public abstract class WebContentSource<T> : MediaListViewContentSource where T : IHttpRequestClient
    {
        protected T _client;

        #region Implementation of IMediaListViewContentSource

        /// <summary>
        /// This method only ever sets CanBeAccomplished to false, so an acceptable request leaves
        /// result as the caller passed it. Example: with Length 50, Position 45 and Intersection
        /// 10, the next position is 55, which is more than 50, so the request is refused as
        /// RequestOutOfRange.
        /// </summary>
        public override void PrepareRequest(ContentRequestArgs args, PrepareContentRequestResult result)
        {
            int nextItemPosition = args.Position + args.Intersection;

            // check the args to avoid invalid request
            if ((Length >= 0 && nextItemPosition > Length) || args.Position < 1 || _client.IsBusy)
            {
                result.CanBeAccomplished = false;
                // A busy client takes precedence and is reported as a Network/Busy condition, even
                // if the position is also out of range.
                if (_client.IsBusy)
                {
                    result.ErrorCategory = ErrorCategory.Network;
                    result.ErrorLevel = ErrorLevel.Busy;
                    result.Message = "数据加载中, 请稍等...";
                    return;
                }
                else
                {
                    result.ErrorCategory = ErrorCategory.RequestOutOfRange;
                    result.ErrorLevel = ErrorLevel.Failed;
                    // The end-of-list message is given only for a position past the end. A
                    // Position below 1 is refused with no message.
                    if (args.Position >= 1)
                    {
                        result.Message = "已经到最后一条记录了";
                    }
                }
            }
        }

        public override void CancelRequest()
        {
            // If a cancelled fetch still completes, OnPictureFetchCompleted reports it as Canceled
            // because the client sets IoCancelled.
            GalriniaClient.SafeIoCancel(_client);
        }

        #endregion

    }

    public class PictureContentSource : WebContentSource<GalriniaClient>
    {
        private MediaPictureRequestArgs _requestArgs;
        protected int _pageCount = -1;

        public PictureContentSource(MediaPictureRequestArgs args)
        {
            _requestArgs = args;
            _requestArgs.PageSize = args.PageSize;
            _client = new GalriniaClient();
            // Subscribed once for the life of the source, so every fetch this client makes reports
            // through OnPictureFetchCompleted.
            _client.MediaPictureFetchCompleted += OnPictureFetchCompleted;
        }

        #region Overrides of MediaListViewContentSource

        public override void PrepareRequest(ContentRequestArgs args, PrepareContentRequestResult result)
        {
            base.PrepareRequest(args, result);
            if (result.CanBeAccomplished)
            {
                // Works on a clone, so preparing a request leaves the shared _requestArgs
                // unchanged. args.Request carries the copy with the page to be requested.
                var requestArgs = (MediaPictureRequestArgs)_requestArgs.Clone();
                requestArgs.Page = args.Page;
                requestArgs.PageSize = args.PageSize;
                args.Request = requestArgs;
            }
        }

        /// <summary>
        /// The shared _requestArgs is overwritten on each call, so the completion handler reports
        /// the page of the latest request.
        /// </summary>
        public override void RequestContent(ContentRequestArgs args)
        {
            #region Handle request with out of range position

            // Unlike PrepareRequest, this compares Position itself, not Position plus
            // Intersection. The answer is given at once, with a null result and no network call.
            if (_length >= 0 && args.Position > _length)
            {
                // 已经发送过一次此种请求
                ContentRequestCompletedArgs cArgs = new ContentRequestCompletedArgs();
                cArgs.Message = "已经到最后一条记录了";
                cArgs.ErrorLevel = ErrorLevel.Failed;
                cArgs.Request = null;
                cArgs.Result = null;
                NotifyContentRequestCompleted(cArgs);
                return;
            }

            #endregion

            UpdateArgs(args);
            _client.FetchMediaPicture(_requestArgs);
        }

        /// <summary>
        /// Any input that is not a MediaPictureResultItem yields an empty view model rather than
        /// null.
        /// </summary>
        public override object Convert(object dataSource)
        {
            MediaPictureViewModel vmodel = new MediaPictureViewModel();
            if (dataSource is MediaPictureResultItem)
            {
                MediaPictureResultItem item = dataSource as MediaPictureResultItem;
                vmodel.Source = item;
                vmodel.SmallPic = item.small_pic;
                vmodel.LargePic = item.large_pic;
            }
            return vmodel;
        }

        #endregion

        private void UpdateArgs(ContentRequestArgs args)
        {
            _requestArgs.Page = args.Page;
            _requestArgs.PageSize = args.PageSize;
        }

        protected void OnPictureFetchCompleted(GalriniaClient client, MediaPictureRequestResult result)
        {
            ContentRequestCompletedArgs cArgs = new ContentRequestCompletedArgs();
            cArgs.Request = _requestArgs;

            // A null result gives the network-error message, while a non-null bad result gives the
            // server-busy message. HandleFetchFailure may also show a message box, but only when
            // the client recorded an Error.
            if (RequestResult.IsBadRequestResult(result))
            {
                // A cancelled request is reported as Canceled rather than Failed, so callers can tell
                // it apart from a real error.
                cArgs.ErrorLevel = client.IoCancelled ? ErrorLevel.Canceled : ErrorLevel.Failed;
                cArgs.Message = result == null ? "网络连接错误! 请检查您的网络设置." : "很抱歉, 服务器正忙, 请稍候再试";
                UIHelper.HandleFetchFailure(client, result);
                NotifyContentRequestCompleted(cArgs);
                return;
            }

            // The length and page count are taken from the first good reply only, and later
            // replies do not update them. An unparseable num leaves Length at -1, which means
            // unbounded.
            if (_length < 0)
            {
                _length = StringHelper.IntParse(result.data.num, -1);
            }

            if (_pageCount < 0)
            {
                // An unparseable pagenum becomes Int32.MaxValue, so the end-of-list check below
                // does not trigger.
                _pageCount = StringHelper.IntParse(result.data.pagenum, Int32.MaxValue);
            }

            // Example: with pagenum "5" and Page 5, the end-of-list message is set, but the reply
            // is still Succeeded and carries its content.
            if (_requestArgs.Page >= _pageCount)
            {
                cArgs.Message = "已经到最后一条记录了";
            }
            cArgs.ErrorLevel = ErrorLevel.Succeeded;
            cArgs.Result = result.data.content;
            NotifyContentRequestCompleted(cArgs);
        }
    }
}
