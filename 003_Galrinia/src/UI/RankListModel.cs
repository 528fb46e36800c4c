/*
 * Supplies a fixed title and a list of four ranking entries, each pairing a caption with a channel
 * key such as "movie" or "tv". The list is built on the first read of RankListItems, and the same
 * collection is returned on every later read.
 */
using System.Collections.ObjectModel;
using static Galrinia.Utilities.UIHelper;

namespace Galrinia.UI
{
    public class RankListModel : ImplementNotifyPropertyChanged
    {
        public string PageTitle
        {
            get
            {
                return "风行榜";
            }
        }

        private ObservableCollection<RankListItemModel> _rankListItems;

        public ObservableCollection<RankListItemModel> RankListItems
        {
            get
            {
                // Nothing sets _rankListItems back to null, so the four items are added once per
                // model instance.
                if (_rankListItems == null)
                {
                    InitializeRankListData();
                }

                return _rankListItems;
            }
        }

        private void InitializeRankListData()
        {
            _rankListItems = new ObservableCollection<RankListItemModel>();
            _rankListItems.Add(new RankListItemModel("电影指数榜", "movie"));
            _rankListItems.Add(new RankListItemModel("电视剧指数榜", "tv"));
            _rankListItems.Add(new RankListItemModel("动漫指数榜", "cartoon"));
            _rankListItems.Add(new RankListItemModel("综艺指数榜", "variety"));
        }

        public class RankListItemModel
        {
            public RankListItemModel()
            {
                Caption = string.Empty;
                Channel = string.Empty;
            }

            /// <summary>
            /// string.Copy throws on a null argument, so both values must be non-null here; the
            /// parameterless constructor uses empty strings instead.
            /// </summary>
            public RankListItemModel(string caption, string channel)
            {
                Caption = string.Copy(caption);
                Channel = string.Copy(channel);
            }

            public string Caption{ get; set;}
            public string Channel { get; set; }
        }

    }
}
