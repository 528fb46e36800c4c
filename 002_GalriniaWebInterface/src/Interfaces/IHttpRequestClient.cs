namespace Galrinia.WebInterface.Interfaces
{
    /// <summary>
    /// 具有 Http 请求功能的对象接口
    /// </summary>
    public interface IHttpRequestClient
    {
        /// <summary>
        /// 取消最后一个异步的操作
        /// </summary>
        void CancelLastAsyncOperation();

        /// <summary>
        /// True while a request is in flight.
        /// </summary>
        bool IsBusy { get; }
    }
}
