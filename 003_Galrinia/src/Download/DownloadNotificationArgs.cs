using System;
using Galrinia.Utilities;

namespace Galrinia.Download
{
    /// <summary>
    /// StatusCode is a long and Error may stay null; for a created or removed task only the type,
    /// hash and name are meaningful.
    /// </summary>
    public class DownloadNotificationArgs
    { 
        /// <summary>
        /// 提醒类型
        /// </summary>
        public DownloadNotificationType NotificationType { get; set; }

        /// <summary>
        /// 任务 Hash 码
        /// </summary>
        public string TaskHash { get; set; }

        /// <summary>
        /// 任务名称
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        /// 下载时出现的异常
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Http 请求状态码
        /// </summary>
        public long StatusCode { get; set; }
    }
}
