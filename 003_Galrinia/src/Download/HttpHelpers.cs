/*
 * Builds and parses the byte-range values used in HTTP Range ("bytes=first-last") and
 * Content-Range ("bytes first-last/length") headers, and carries the result of a download.
 * HttpRangeSpecifier uses a LastByte of -1 for an open end. HttpContentRangeSpecifier turns the
 * space after "bytes" into "=" and reuses the range parser on the part before "/". Both Parse
 * methods return null instead of throwing on malformed input.
 */
using System;
using System.Collections.Generic;

namespace Galrinia.Download
{
    /// <summary>
    /// Http规约字段计算类
    /// </summary>
    public class HttpRangeSpecifier
    {
        /// <summary>
        /// 第一个字节
        /// </summary>
        public long FirstByte { get; set; }
        /// <summary>
        /// 最后一个字节
        /// </summary>
        public long LastByte { get; set; }
        /// <summary>
        /// 长度
        /// </summary>
        public long Length 
        {
            get
            {
                // The range is inclusive. Example: 0–499 gives 500, and an open end (-1) gives -1.
                if(LastByte < FirstByte || FirstByte < 0) return -1;
                return LastByte - FirstByte + 1;
            }
        }

        public HttpRangeSpecifier(long first = 0L, long last = -1L)
        {
            FirstByte = first;
            LastByte = last;
        }

        public override string ToString()
        {
            return Format(FirstByte, LastByte);
        }

        /// <summary>
        /// Range
        /// </summary>
        /// <param name="last">如果等于-1,则表示整个文件</param>
        public static string Format(long first = 0, long last = -1)
        {
            // Only -1 means open-ended. Example: (100, -1) gives "bytes=100-", and (0, 499) gives
            // "bytes=0-499".
            if(last == -1)
            {
                return string.Format("bytes={0}-", first);
            }
            else
            {
                return string.Format("bytes={0}-{1}", first, last);
            }
        }
        /// <summary>
        /// "Range: bytes=first-last"
        /// </summary>
        public static HttpRangeSpecifier Parse(string range)
        {
            // Example: "bytes=0-499" gives 0 and 499. For "bytes=500-" the split yields "500" and
            // "", Int64.Parse("") throws, and the catch returns null.
            if(string.IsNullOrEmpty(range) || !range.StartsWith("bytes=")) return null;
            HttpRangeSpecifier r = new HttpRangeSpecifier(0, -1);
            try
            {
                range = range.Remove(0, 6);
                range = range.TrimEnd(HttpHelper.Whitespaces);
                string[] vals = range.Split('-');
                r.FirstByte = Int64.Parse(vals[0]);
                if(vals.Length == 2)
                {
                    r.LastByte = Int64.Parse(vals[1]);
                }
                else
                {
                    return null;
                }
            }
            catch { return null; }
            return r;
        }
    }

    /// <summary>
    /// Http内容区域字段计算类
    /// </summary>
    public class HttpContentRangeSpecifier
    {
        /// <summary>
        /// 请求的Http内容范围
        /// </summary>
        public HttpRangeSpecifier Range { get; set; }
        /// <summary>
        /// 可用字节数
        /// </summary>
        public long InstanceLength { get; set; }

        public HttpContentRangeSpecifier()
        {
            Range = new HttpRangeSpecifier();
            InstanceLength = -1;
        }

        public override string ToString()
        {
            return string.Format("bytes {0}/{1}",
                Range.ToString().Remove(0, 6),
                (InstanceLength != -1) ? InstanceLength.ToString() : "*");
        }

        public static HttpContentRangeSpecifier Parse(string contentRange)
        {
            if(string.IsNullOrEmpty(contentRange) || !contentRange.StartsWith("bytes ")) return null;
            try
            {
                // "bytes 0-499/1234" becomes "bytes=0-499/1234" and splits into the range text and
                // the length. "*" maps to -1. If the range part fails to parse, an object is still
                // returned with a null Range.
                contentRange = contentRange.Remove(5, 1);
                contentRange = contentRange.Insert(5, "=");
                contentRange = contentRange.TrimEnd(HttpHelper.Whitespaces);
                string[] vals = contentRange.Split('/');
                if(vals.Length == 2)
                {
                    return new HttpContentRangeSpecifier
                    {
                        Range = HttpRangeSpecifier.Parse(vals[0]),
                        InstanceLength = (vals[1] == "*" ? -1 : Int64.Parse(vals[1]))
                    };
                }
            }
            catch { }
            return null;
        }
    }

    /// <summary>
    /// Http请求事件参数
    /// </summary>
    public class HttpDownloadCompletedEventArgs
    {
        /// <summary>
        /// Http请求
        /// </summary>
        public HttpDownloadRequest Request { get; set; }
        /// <summary>
        /// Http响应
        /// </summary>
        public HttpDownloadCompletedResult Result { get; set; }
        public Exception Error { get; set; }
    }
}
