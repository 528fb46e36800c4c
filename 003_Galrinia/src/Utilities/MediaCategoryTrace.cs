/*
 * Holds a channel name and a request URL, and turns the URL into a filter condition string through
 * MediaFilterHelper.
 */
namespace Galrinia.Utilities
{
    public class MediaCategoryTrace
    {
        /// <summary>
        /// 当前栏目
        /// </summary>
        public string Channel
        {
            get;
            set;
        }

        /// <summary>
        /// 服务器请求地址
        /// </summary>
        public string RequestUrl
        {
            get;
            set;
        }

        public MediaCategoryTrace()
        {
            // Both properties start as empty strings, so GetCondition returns an empty string
            // until RequestUrl is set.
            Reset();
        }

        /// <summary>
        /// 获得筛选条件
        /// </summary>
        /// <returns></returns>
        public string GetCondition()
        {
            return MediaFilterHelper.GetFilterCondition(RequestUrl);
        }

        public void Reset()
        {
            Channel = string.Empty;
            RequestUrl = string.Empty;
        }
    }
}
