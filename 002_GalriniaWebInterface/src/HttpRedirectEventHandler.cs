using System.Net;

namespace Galrinia.WebInterface
{
    /// <summary>
    /// HttpRedirectTracer 的 Redirect 事件执行前回调
    /// </summary>
    /// <param name="redirect">HttpWebResponse.StatusCode 服务端返回的 Http 状态码</param>
    /// <returns>如果调用者不想继续执行重定向请求，返回 false 否则为 true</returns>
    public delegate bool HttpRedirectEventHandler(HttpRedirectTracer sender, HttpWebResponse redirect);

    /// <summary>
    /// HttpRedirectTracer执行完成后回调
    /// </summary>
    /// <remarks>当执行遇到异常或成功后均调用</remarks>
    public delegate void HttpRedirectTraceCompletedHandler(HttpRedirectTracer sender, System.Exception error);
}
