/*
 * Holds the view model for a ranking page: a channel tag that picks the page caption, and three
 * ranking entries (daily, weekly, total) created on first access. Each TopRankingDetailData keeps
 * one network result for its rank type and lazily turns the result's data into numbered ItemData
 * rows. Calling its Update swaps the result, drops the cached rows and raises notifications so
 * bindings re-read them. ItemData wraps a single entry and maps its trend to an icon path.
 */
using Galrinia.Utilities;
using static Galrinia.Utilities.UIHelper;
using Galrinia.WebInterface;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Galrinia.UI
{
    public class TopRankingModel : ImplementNotifyPropertyChanged
    {
        /// <summary>
        ///  Channel of this ranking list.
        /// </summary>
        private string _channel;

        /// <summary>
        /// Model.
        /// </summary>
        private ObservableCollection<TopRankingDetailData> _ranks;

        public string PageTitle
        {
            get
            {
                // A null or empty channel, or any tag other than the four below, yields an empty
                // caption.
                if (string.IsNullOrEmpty(_channel) == false)
                    switch (_channel)
                    {
                        case Galrinia.Utilities.StringTable.AppChannelTagMovie:
                            return Galrinia.Utilities.StringTable.AppRankCaptionMovie;
                        case Galrinia.Utilities.StringTable.AppChannelTagTV:
                            return Galrinia.Utilities.StringTable.AppRankCaptionTV;
                        case Galrinia.Utilities.StringTable.AppChannelTagCartoon:
                            return Galrinia.Utilities.StringTable.AppRankCaptionCartoon;
                        case Galrinia.Utilities.StringTable.AppChannelTagVariety:
                            return Galrinia.Utilities.StringTable.AppRankCaptionVariety;
                    }

                return string.Empty;
            }
        }


        public ObservableCollection<TopRankingDetailData> Ranks
        {
            get
            {
                // Created on first read. The three entries start without a result, so each reports
                // Loaded false until its Update receives one.
                if (_ranks == null)
                    InitializeTopRankings();
                return _ranks;
            }
        }

        private void InitializeTopRankings()
        {
            _ranks = new ObservableCollection<TopRankingDetailData>();

            // Insertion order fixes the positions: daily first, weekly second, total third.
            _ranks.Add(new TopRankingDetailData(RankType.DailyRank));
            _ranks.Add(new TopRankingDetailData(RankType.WeeklyRank));
            _ranks.Add(new TopRankingDetailData(RankType.TotalRank));
        }

        public void Update(string channel)
        {
            // Only the caption is refreshed; the ranking entries keep their previous results until
            // each is updated.
            _channel = channel;

            NotifyPropertyChanged("PageTitle");
        }

        public class TopRankingDetailData : ImplementNotifyPropertyChanged
        {
            /// <summary>
            /// 这份数据是哪个类型MediaRanking的数据.
            /// </summary>
            private RankType _type;

            /// <summary>
            /// 这份数据的真正来源由网络返回的结果.
            /// </summary>
            private MediaRankingRequestResult _result;

            /// <summary>
            /// MediaRanking中要展示的数组项, 按排名编号.
            /// </summary>
            private List<ItemData> _topRankingItems;

            /// <summary>
            /// With no arguments it makes an empty daily entry.
            /// </summary>
            public TopRankingDetailData(RankType type = RankType.DailyRank, MediaRankingRequestResult result = null)
            {
                Update(type, result);
            }

            public void Update(RankType type, MediaRankingRequestResult result)
            {
                _type = type;
                _result = result;
                // Dropping the cached rows makes the next read of TopRankingItems rebuild them
                // from the new result.
                _topRankingItems = null;

                // 将Items List也刷新掉.
                NotifyPropertyChanged("TopRankingItems");
                NotifyPropertyChanged("Title");
            }

            public string Title
            {
                get
                {
                    switch (_type)
                    {
                        case RankType.DailyRank:
                            return StringTable.AppRankTypeDaily;
                        case RankType.WeeklyRank:
                            return StringTable.AppRankTypeWeekly;
                        case RankType.TotalRank:
                            return StringTable.AppRankTypeTotal;
                        default:
                            return string.Empty;
                    }
                }
            }

            public List<ItemData> TopRankingItems
            {
                get
                {
                    // Rows are built once per result, and only when IsBadRequestResult reports the
                    // result usable; otherwise null is returned. A result with three entries
                    // yields ranks 1, 2 and 3 in list order.
                    if (_topRankingItems == null && RequestResult.IsBadRequestResult(_result) == false)
                    {
                        _topRankingItems = new List<ItemData>();
                        int rank = 0;
                        foreach (MediaRankingListItem item in _result.data)
                        {
                            rank++;
                            _topRankingItems.Add(new ItemData(rank, item));
                        }
                    }

                    return _topRankingItems;
                }
            }

            public bool Loaded
            {
                // Uses the same test as TopRankingItems, so a loaded entry is one whose rows can
                // be built.
                get { return RequestResult.IsBadRequestResult(_result) == false; }
            }

            public RankType RankType
            {
                get { return _type; }
            }

            public MediaRankingRequestResult Result
            {
                get { return _result; }
            }

            // the inside of Items[i].
            public class ItemData
            {
                /// <summary>
                /// The paths are relative to the page that binds them; an unrecognised trend gives
                /// an empty string.
                /// </summary>
                const string _iconAscend = "../Images/trend.ascend.png";
                const string _iconSteady = "../Images/trend.steady.png";
                const string _iconDescend = "../Images/trend.descend.png";

                private MediaRankingListItem _item;

                /// <summary>
                /// Rank is supplied by the caller; TopRankingItems passes the 1-based position in
                /// the result.
                /// </summary>
                public ItemData(int rank, MediaRankingListItem item)
                {
                    this.Rank = rank;
                    _item = item;
                }

                public int Rank { set; get; }

                /// <summary>
                /// Movie name.
                /// </summary>
                public string Name { get { return _item.name; } }

                /// <summary>
                /// Trend icon.
                /// </summary>
                public string TrendIcon
                {
                    get
                    {
                        switch (_item.RankingTrend)
                        {
                            case RankingTrend.Ascend:
                                return _iconAscend;
                            case RankingTrend.Steady:
                                return _iconSteady;
                            case RankingTrend.Descend:
                                return _iconDescend;
                            default:
                                return string.Empty;
                        }
                    }
                }

                /// <summary>
                /// Watch count.
                /// </summary>
                public string Click { get { return _item.watch_num; } }

                /// <summary>
                /// Exposes the wrapped entry for callers that need fields beyond name, trend and
                /// watch count.
                /// </summary>
                public MediaRankingListItem Data { get { return _item; } }
            }
        }
    }
}
