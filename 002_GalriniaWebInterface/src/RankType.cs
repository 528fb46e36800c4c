namespace Galrinia.WebInterface
{
    // 榜单类型: DailyRank, WeeklyRank, TotalRank
    public enum RankType
    {
        /// <summary>
        /// Order sets the underlying values 0, 1, 2.
        /// </summary>
        DailyRank,
        WeeklyRank,
        TotalRank,
    };
}
