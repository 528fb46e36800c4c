/*
 * Fetches a media item's comments page by page for the shared content-source machinery and turns
 * each result item into a MediaCommentViewModel. The constructor keeps the caller's arguments as a
 * template. PrepareRequest attaches a per-page clone of that template to the request, and
 * RequestContent sends the clone through the client. The client's completion event lands in
 * OnCommentFetchCompleted, which learns the total count and page count from the first usable
 * response and reports success or failure through NotifyContentRequestCompleted. PrepareRequest
 * must run before RequestContent, which casts args.Request to MediaCommentsRequestArgs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Galrinia.WebInterface;
using Galrinia.Controls;
using Galrinia.Contents;
using Galrinia.Utilities;

namespace Galrinia.Contents
{
    public class CommentContentSource : WebContentSource<GalriniaClient>
    {
        public CommentContentSource(MediaCommentsRequestArgs args)
        {
            _requestArgs = args;
            _requestArgs.PageSize = args.PageSize;
            _client = new GalriniaClient();
            // Subscribed once here, so every fetch made by this instance reports back through
            // OnCommentFetchCompleted.
            _client.MediaCommentsFetchCompleted += OnCommentFetchCompleted;
        }

        public override void PrepareRequest(ContentRequestArgs args, PrepareContentRequestResult result)
        {
            base.PrepareRequest(args, result);
            if (result.CanBeAccomplished)
            {
                MediaCommentsRequestArgs req = (MediaCommentsRequestArgs)_requestArgs.Clone();
                req.Page = args.Page;
                req.PageSize = args.PageSize;
                args.Request = req;
            }
        }

        public override void RequestContent(ContentRequestArgs args)
        {
            // A negative Length means the total is not known yet, so this check is skipped. With
            // Length 40, position 41 fails at once, while position 40 is still fetched.
            if (Length >= 0 && args.Position > Length)
            {
                /* 抓取前发现已经到列表末尾了
                 */
                ContentRequestCompletedArgs ea = new ContentRequestCompletedArgs();
                ea.Message = "已经到最后一条记录了";
                ea.ErrorLevel = ErrorLevel.Failed;
                ea.Request = null;
                ea.Result = null;
                NotifyContentRequestCompleted(ea);
                return;
            }
            // The clone made by PrepareRequest is sent and reported, so an earlier page's Request
            // keeps its page; overlapping requests still report whichever page was set last.
            _requestArgs = (MediaCommentsRequestArgs)args.Request;
            UpdateArgs(args);
            _client.FetchMediaComments(_requestArgs);
        }

        public override Object Convert(Object dataSource)
        {
            MediaCommentViewModel viewModel = new MediaCommentViewModel();
            // Any other input yields a view model whose fields are all null, not a null result.
            if (dataSource is MediaCommentsResultItem)
            {
                MediaCommentsResultItem realSource = dataSource as MediaCommentsResultItem;
                viewModel.Source = realSource;
                viewModel.UHpic = realSource.uhpic;
                viewModel.UName = realSource.uname;
                viewModel.Content = realSource.content;
                viewModel.Stars = realSource.stars;
                viewModel.CTime = realSource.ctime;
            }
            return viewModel;
        }

        private void UpdateArgs(ContentRequestArgs args)
        {
            _requestArgs.Page = args.Page;
            _requestArgs.PageSize = args.PageSize;
        }

        protected void OnCommentFetchCompleted(GalriniaClient client, MediaCommentsRequestResult result)
        {
            ContentRequestCompletedArgs ea = new ContentRequestCompletedArgs();
            ea.Request = _requestArgs;
            if (RequestResult.IsBadRequestResult(result))
            {
                // A cancelled fetch reports Canceled rather than Failed. A null result means
                // the network failed, while a non-null bad result means the server was busy.
                ea.ErrorLevel = client.IoCancelled ? ErrorLevel.Canceled : ErrorLevel.Failed;
                ea.Message = result != null ? "很抱歉, 服务器正忙, 请稍候再试" : "网络连接错误! 请检查您的网络设置.";
                UIHelper.HandleFetchFailure(client, result);
                NotifyContentRequestCompleted(ea);
                return;
            }

            // 总记录条数维护
            if (Length < 0)
            {
                // Length is filled from the response's num only while it is negative. If the parse
                // gives the -1 fallback, Length stays unknown and the next response tries again.
                Length = StringHelper.IntParse(result.data.num, -1);
            }
            // 总页数维护
            if (_pageCount < 0)
            {
                // With int.MaxValue as the fallback, an unreadable page count means the
                // end-of-list check below never fires.
                _pageCount = StringHelper.IntParse(result.data.pagenum, int.MaxValue);
            }

            // 抓取完成后发现已经到列表末尾了
            if (_requestArgs.Page >= _pageCount)
            {
                // This only adds the end-of-list message, and the page still reports Succeeded
                // with its content. With pagenum 3, page 3 gets the message.
                ea.Message = "已经到最后一条记录了";
            }
            
            ea.ErrorLevel = ErrorLevel.Succeeded;
            ea.Result = result.data.content;
            NotifyContentRequestCompleted(ea);
        }

        private MediaCommentsRequestArgs _requestArgs;
        /// <summary>
        /// Negative until the first successful response sets it.
        /// </summary>
        protected int _pageCount = -1; // 总页数
    }
}
