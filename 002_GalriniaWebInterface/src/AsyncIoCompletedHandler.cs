namespace Galrinia.WebInterface
{
    /// <summary>
    /// 用于异步 io 的回调处理, 不包括异常信息
    /// </summary>
    public delegate void AsyncIoCompletedHandler<T>(GalriniaClient client, T result);
}
