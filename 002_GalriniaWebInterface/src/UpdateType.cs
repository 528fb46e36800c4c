namespace Galrinia.WebInterface
{
    /// <summary>
    /// 升级类型
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// 无需升级
        /// </summary>
        None,
        /// <summary>
        /// 提示用户升级
        /// </summary>
        Prompt,
        /// <summary>
        /// 强制用户升级
        /// </summary>
        Force
    } 
}
