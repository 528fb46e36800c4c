/*
 * Contract for media list fetching: FetchMediaList takes MediaListRequestArgs and returns a bool,
 * and MediaListFetchCompleted delivers the client and a MediaListRequestResult through the
 * fetch-tagged event.
 */
using Galrinia.WebInterface.Attributes;

namespace Galrinia.WebInterface.Interfaces
{
    [FetchDataInterface]
    public interface IMediaListFetch : IHttpRequestClient
    {
        //媒体列表数据提取成功/失败信息（错误信息来自MediaListRequestResult）,具体数据来自MediaListRequestResult.Result
        [FetchDataCompleteEvent]
        event AsyncIoCompletedHandler<MediaListRequestResult> MediaListFetchCompleted;

        /// <summary>
        /// 提取媒体列表数据（该方法会传入一个MediaListRequestArgs对象，用于配置相关的操作）
        /// </summary>
        [FetchDataMethod]
        bool FetchMediaList(MediaListRequestArgs args);
    }
}
