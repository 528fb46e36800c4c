/*
 * Builds a ranking URL for a channel and a rank period. The period is kept as the string sent to
 * the server and exposed as a RankType. Copy and Clone duplicate both the channel and the period.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;
namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MediaRankingRequestArgs : RequestArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MediaRankingRequestArgs(string channel, RankType type) {
            this.Channel = channel;
            this.RankType = type;
        }
        /// <summary>
        /// Holds "day", "week" or "all". DailyRank and WeeklyRank map to the first two strings, and
        /// every other RankType maps to "all".
        /// </summary>
        string _rank = "all";
        [DataMember]
        public RankType RankType
        {
            get
            {
                switch (_rank)
                {
                    case "day":
                        return Galrinia.WebInterface.RankType.DailyRank;
                    case "week":
                        return Galrinia.WebInterface.RankType.WeeklyRank;
                    
                }
                // Any stored text other than "day" or "week" reads back as TotalRank.
                return Galrinia.WebInterface.RankType.TotalRank;
            }
            set
            {
                switch (value)
                {
                    case Galrinia.WebInterface.RankType.DailyRank:
                        _rank = "day";
                        break;
                    case Galrinia.WebInterface.RankType.WeeklyRank:
                        _rank = "week";
                        break;
                    default:
                        _rank = "all";
                        break;

                }
            }
        }
        [DataMember]
        public string Channel { get; set; }
        public override string RequestUrl
        {
            get
            {
                // Sends the stored string rather than the enum name. For example, channel "tv"
                // with WeeklyRank gives mtype=tv&rank=week.
                return string.Format(requestUrlTemplate, this.Client, this.Version, this.Channel, _rank);
            }
        }


        private static readonly string requestUrlTemplate =
            @"http://api.video.example/rank?cli={0}&ver={1}&mtype={2}&rank={3}";
        public override void Copy(object obj)
        {
            var args = (MediaRankingRequestArgs)obj;
            this.Channel = StringHelper.StringCopy(args.Channel);
            // The round trip through the enum reproduces the source's stored string exactly.
            this.RankType = args.RankType;
            base.Copy(obj);
        }
        public override object Clone()
        {
            var clone = new MediaRankingRequestArgs(this.Channel, this.RankType);
            clone.Copy(this);
            return clone;
        }
    }
}
