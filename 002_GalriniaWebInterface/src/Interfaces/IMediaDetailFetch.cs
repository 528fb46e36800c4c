using Galrinia.WebInterface.Attributes;

namespace Galrinia.WebInterface.Interfaces
{
    //媒体详情数据提取接口
    [FetchDataInterface]
    public interface IMediaDetailFetch : IHttpRequestClient
    {
        //媒体详情数据提取成功/失败信息（错误信息来自MediaDetailRequestResult）,具体数据来自MediaDetailRequestResult.Result
        [FetchDataCompleteEvent]
        event AsyncIoCompletedHandler<MediaDetailRequestResult> MediaDetailFetchCompleted;

        /// <summary>
        /// 提取媒体详情数据（该方法会传入一个MediaDetailRequestArgs对象，用于配置相关的操作）
        /// </summary>
        [FetchDataMethod]
        bool FetchMediaDetail(MediaDetailRequestArgs args);
    }
}
