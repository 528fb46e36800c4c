/*
 * Pairs a download URL with an optional byte range; a null Range means no range was given.
 */
using System;
using System.IO.IsolatedStorage;

namespace Galrinia.Download
{
    /// <summary>
    /// Http请求对象
    /// </summary>
    public class HttpDownloadRequest
    {
        /// <summary>
        /// 下载地址
        /// </summary>
        public string ObjectUrl { get; set; }

        /// <summary>
        /// Http规约中的请求内容范围
        /// "Range: bytes=first-last"
        /// </summary>
        public HttpRangeSpecifier Range { get; set; }

        public HttpDownloadRequest()
        {

        }

        public HttpDownloadRequest(string url, HttpRangeSpecifier range = null)
        {
            // string.Copy throws ArgumentNullException when url is null.
            ObjectUrl = string.Copy(url);
            Range = range;
        }
    }
}
