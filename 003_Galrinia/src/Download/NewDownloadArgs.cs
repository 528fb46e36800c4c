 
using Coding4Fun.Phone.Controls;
using Galrinia.Utilities;
using System.Windows;
using Galrinia.WebInterface;

namespace Galrinia.Download
{
    public class NewDownloadArgs
    {
        /// <summary>
        /// 下载项名称
        /// </summary>
        public string name;
        /// <summary>
        /// 下载播放开始点(url:stream)
        /// </summary>
        public string url;
        /// <summary>
        /// 保存结果路径
        /// </summary>
        public string path;
        /// <summary>
        /// mid码
        /// </summary>
        public string mid;
        /// <summary>
        /// hash码
        /// </summary>
        public string hash;
        /// <summary>
        /// 原始url码(mpurl:1.0.0)
        /// </summary>
        public string mpurl;
        /// <summary>
        /// 当前剧集
        /// </summary>
        public int currentEpisode;
        /// <summary>
        /// 媒体类型
        /// </summary>
        public string mtype;

        /// <summary>
        /// 参数有效性检测
        /// </summary>
        public bool IsValid
        {
            // currentEpisode and mtype are not checked, so a zero episode or empty type still
            // counts as valid.
            get
            {
                return !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(url) &&
                       !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(mid) && !string.IsNullOrEmpty(hash)
                       && !string.IsNullOrEmpty(mpurl);
            }
        }
    }
}
