namespace Galrinia.Controls
{
    /// <summary>
    /// 内容请求事件参数的类型
    /// </summary>
    public class ContentRequestArgs
    {
        /// <summary>
        /// 请求内容的所在页数
        /// </summary>
        public int Page
        {
            get;
            set;
        }

        /// <summary>
        /// 每页的内容数
        /// </summary>
        public int PageSize
        {
            get;
            set;
        }

        /// <summary>
        /// 内容项的起始位置
        /// </summary>
        public int Position
        {
            get;
            set;
        }

        /// <summary>
        /// 内容子债头的起始位置
        /// </summary>
		public int Intersection
        {
            // Carries no behaviour of its own here; it is read only by whoever raises and handles
            // the request.
            get;
            set;  
        }

        /// <summary>
        /// 指向要求服务器返回内容的请求对象的指针, 通过此指针可以取消此项请求
        /// </summary>
        public object Request
        {
            // Typed as object so any request kind can be stored; the holder must know the concrete
            // type to cancel it.
            get;
            set;
        }

        /// <summary>
        /// 通过此字段设置是否取消本次异步请求内容请求
        /// </summary>
		public bool Cancel
        {
            // A handler sets this to true to stop the asynchronous request before it is sent.
            get;
            set;
        }
    }
}
