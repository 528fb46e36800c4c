/*
 * Serves keyword search results page by page to a content control. PrepareRequest attaches a clone
 * of the stored search arguments, set to the requested page and size, to the request.
 * RequestContent sends that object through the client and keeps it. OnSearchCompleted turns the
 * reply or failure into ContentRequestCompletedArgs and sets Length from the reported total on the
 * first success. It also reports the search to statistics. PrepareRequest has to run first,
 * because RequestContent casts args.Request to MediaSearchArgs.
 */
using System;
using Galrinia.Caches;
using Galrinia.Controls;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Galrinia.Report;

namespace Galrinia.Contents
{
    public class SearchContentSource : WebContentSource<GalriniaClient>
    {
        private MediaSearchArgs _requestArgs;

        public SearchContentSource(MediaSearchArgs args)
        {
            _requestArgs = args;

            _client = new GalriniaClient();
            _client.SearchCompleted += OnSearchCompleted;
        }

        public override void PrepareRequest(ContentRequestArgs args, PrepareContentRequestResult result)
        {
            base.PrepareRequest(args, result);

            // Request is attached only when the base preparation says the request can be carried
            // out.
            if (result.CanBeAccomplished)
            {
                var requestArgs = (MediaSearchArgs)_requestArgs.Clone();
                requestArgs.Page = args.Page;
                requestArgs.PageSize = args.PageSize;
                args.Request = requestArgs;
            }
        }

        public override void RequestContent(ContentRequestArgs args)
        {
            // Length below zero means the total is not yet known, so this range check is skipped
            // until the first reply sets it. Example: with Length 40, Position 41 is refused
            // without a network call.
            if (Length >= 0 && args.Position > Length)
            {
                ContentRequestCompletedArgs result = new ContentRequestCompletedArgs();
                result.Message = "已经到最后一条记录了";

                result.ErrorLevel = Utilities.ErrorLevel.Failed;
                result.ErrorCategory = Utilities.ErrorCategory.RequestOutOfRange;

                result.Request = null;
                result.Result = null;

                NotifyContentRequestCompleted(result);
                return;
            }

            // The clone made by PrepareRequest is sent and reported, so an earlier page's Request
            // keeps its page.
            _requestArgs = (MediaSearchArgs)args.Request;
            _requestArgs.Page = args.Page;
            _requestArgs.PageSize = args.PageSize;
            _client.FetchMediaSearchResult(_requestArgs);
        }

        // Event Handler
        private void OnSearchCompleted(GalriniaClient client, MediaSearchResult result)
        {
            ContentRequestCompletedArgs args = new ContentRequestCompletedArgs();
            // _requestArgs holds the object sent by the latest RequestContent, so the reply is
            // reported against that request.
            args.Request = _requestArgs;
            if (RequestResult.IsBadRequestResult(result))
            {
                // A cancelled request is reported as cancelled, other failures as failed. A null
                // result means the network failed, while a non-null bad result means the server did.
                args.ErrorLevel = client.IoCancelled ? ErrorLevel.Canceled : ErrorLevel.Failed;
                args.ErrorCategory = result == null ? Utilities.ErrorCategory.Network : Utilities.ErrorCategory.DataValidation;

                args.Message = result == null ? "网络连接错误! 请检查您的网络设置." : "很抱歉, 服务器正忙, 请稍候再试";
                client.HandleFetchFailure(result);
                NotifyContentRequestCompleted(args);
                return;
            }

            if (Length < 0)
            {
                // Length is set only once. A num that does not parse leaves it at -1, so the next
                // successful reply tries again.
                Length = StringHelper.IntParse(result.data.num, -1);
            }

            // If pagenum does not parse, the limit becomes int.MaxValue and no end-of-list message
            // is added. Example: Page 3 with pagenum "3" adds the message and is still a success.
            if (_requestArgs.Page >= StringHelper.IntParse(result.data.pagenum, int.MaxValue))
            {
                args.Message = "已经到最后一条记录了";
            }

            args.ErrorLevel = Utilities.ErrorLevel.Succeeded;
            args.Result = result.data.lists;
            NotifyContentRequestCompleted(args);

            // A zero total is reported with page 1 and a 0 flag. A positive total is reported with
            // the current page and a 1 flag.
            if(System.Convert.ToInt32(result.data.num) > 0)
            {
                StatData.AppStat.ReportSearch(this._requestArgs.Keywords, this._requestArgs.Page, 1);
            }
            else
            {
                StatData.AppStat.ReportSearch(this._requestArgs.Keywords, 1, 0);
            }
    
        }
    }
}
