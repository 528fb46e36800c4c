namespace Galrinia.WebInterface
{
    /// <summary>
    /// 排名的升/降/平趋势
    /// </summary>
    public enum RankingTrend
    {
        /// <summary>
        /// Explicit values; 0 means no trend was known.
        /// </summary>
        Unknown = 0,
        Ascend = 1,     //上升
        Steady = 2,     //无变化
        Descend = 3     //下降
    }
}
