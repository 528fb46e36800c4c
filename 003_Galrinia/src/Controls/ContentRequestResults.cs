using Galrinia.Utilities;

namespace Galrinia.Controls
{
	/// <summary>
	/// 内容预请求结果的类型
	/// </summary>
	public class PrepareContentRequestResult
	{
		/// <summary>
		/// 用于指示是否可以进行内容请求
		/// </summary>
		public bool CanBeAccomplished
		{
			// When false, ErrorLevel, ErrorCategory and Message describe why the request cannot be
			// made.
			get;
			set;
		}

		/// <summary>
		/// 内容请求失败的情况下, ErrorLevel字段用于区分程序可恢复和不可恢复的情况
		/// </summary>
		public ErrorLevel ErrorLevel
		{
			get;
			set;
		}

        /// <summary>
        /// 用于指示发生错误的类型
        /// </summary>
        public ErrorCategory ErrorCategory
        {
            get;
            set;
        }

        /// <summary>
        /// 内容请求失败的情况下, Message字段用于显示请求错误的原因
        /// </summary>
		public string Message
        {
            get;
            set;
        }
	}

	/// <summary>
	/// 服务器返回内容参数的类型
	/// </summary>
	public class ContentRequestCompletedArgs
	{
		/// <summary>
        /// 内容请求失败的情况下, ErrorLevel字段用于区分程序可恢复和不可恢复的情况
        /// </summary>
		public ErrorLevel ErrorLevel
        {
            get;
            set;
        }

        /// <summary>
        /// 用于指示发生错误的类型
        /// </summary>
        public ErrorCategory ErrorCategory
        {
            get;
            set;
        }

        /// <summary>
        /// 错误的异常信息对象
        /// </summary>
        public System.Exception Error
        {
            // Set alongside ErrorLevel and ErrorCategory on failure; left null on success.
            get;
            set;
        }

        /// <summary>
        /// 内容请求失败的情况下, Message字段用于显示请求错误的原因
        /// </summary>
		public string Message
        {
            get;
            set;
        }

		/// <summary>
        /// 指向请求服务器返回内容的请求对象的指针
        /// </summary>
        public object Request
        {
            // Lets the receiver match a completed result to the request object handed out in
            // ContentRequestArgs.
            get;
            set;
        }

        /// <summary>
        /// 下载的结果
        /// </summary>
        public System.Collections.ICollection Result
        {
            // Untyped collection; the consumer casts items to the type it expects for this
            // request.
            get;
            set;
        }
	}
}
