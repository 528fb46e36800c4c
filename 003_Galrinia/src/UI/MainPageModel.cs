/*
 * View model for the main page. It exposes navigation tiles created fresh on each getter call, a
 * FocusImages list set through SetValue, and a DownloadSummary string computed at read time from
 * DownloadManager. The constructor subscribes to the current manager's Information changes and
 * subscribes again whenever the manager instance changes. Every information change raises a
 * DownloadSummary notification so bindings re-read it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Galrinia.Download;
using Galrinia.Utilities;
using Galrinia.WebInterface;

namespace Galrinia.UI
{
    /// <summary>
    /// 封装主页的相关数据及逻辑
    /// </summary>
    public class MainPageModel : UIHelper.ImplementNotifyPropertyChanged
    {
        #region Nested classes

        /// <summary>
        /// A plain holder for a tile. Tag carries the channel key, and the same keys ("movie",
        /// "tv", ...) are switched on by ChannelIndexPage.PageTitle.
        /// </summary>
        public class NavigationTileModel
        {
            #region Properties

            public string IconPath { get; set; }

            public string Caption { get; set; }

            public string Tag { get; set; }

            #endregion

            #region Contructors 

            public NavigationTileModel(string caption, string tag, string iconPath)
            {
                // string.Copy throws on null, so all three arguments must be non-null.
                // TileRecommended passes string.Empty when there is no icon.
                this.Caption = string.Copy(caption);
                this.Tag = string.Copy(tag);
                this.IconPath = string.Copy(iconPath);
            }
            #endregion
        }

        #endregion

        #region Fields

        private List<MediaFocusImage> _focusImages = null;
        #endregion

        #region Properties

        /// <summary>
        /// 将默认值赋为null是为了避免每次PhoneApplicationService.State赋值时都向改属性
        /// 写入文件.
        /// </summary>
        public List<MediaFocusImage> FocusImages
        {
            get
            {
                return _focusImages;
            }
            set
            {
                // Goes through the base class's SetValue, with "FocusImages" as the property name.
                SetValue("FocusImages", ref _focusImages, value);
            }
        }

        public NavigationTileModel TileRecommended
        {
            get
            {
                // Each read of a tile property returns a new NavigationTileModel instance, so no
                // two reads give the same object.
                return new NavigationTileModel("精选", "recommended", string.Empty);
            }
        }

        /// <summary>
        /// /Resources/Images/movie.png
        /// </summary>
        public NavigationTileModel TileMovie
        {
            get
            {
                return new NavigationTileModel("电影", "movie", "../Images/movie.png");
            }
        }

        /// <summary>
        /// /Resources/Images/tv.png
        /// </summary>
        public NavigationTileModel TileTV
        {
            get
            {
                return new NavigationTileModel("电视剧", "tv", "../Images/tv.png");
            }
        }

        /// <summary>
        /// /Resources/Images/cartoon.png
        /// </summary>
        public NavigationTileModel TileCartoon
        {
            get
            {
                return new NavigationTileModel("动漫", "cartoon", "../Images/cartoon.png");
            }
        }

        /// <summary>
        /// /Resources/Images/variety.png
        /// </summary>
        public NavigationTileModel TileVariety
        {
            get
            {
                return new NavigationTileModel("综艺", "variety", "../Images/variety.png");
            }
        }

        /// <summary>
        /// /Resources/Images/entertainment.png
        /// </summary>
        public NavigationTileModel TileEntertainment
        {
            get
            {
                // The tag is the plural "entertainments", matching the case in
                // ChannelIndexPage.PageTitle.
                return new NavigationTileModel("娱乐", "entertainments", "../Images/entertainment.png");
            }
        }

        /// <summary>
        /// /Resources/Images/ranking.png
        /// </summary>
        public NavigationTileModel TileTopRanking
        {
            get
            {
                return new NavigationTileModel("风行榜", "ranking", "../Images/ranking.png");
            }
        }

        /// <summary>
        /// /Resources/Images/sport.png
        /// </summary>
        public NavigationTileModel TileSport
        {
            get
            {
                return new NavigationTileModel("五星体育", "sport", "../Images/sport.png");
            }
        }

        public string DownloadSummary
        {
            get
            {
                string des = string.Empty;
                // Read from whichever DownloadManager instance is current at call time.
                DownloadInformation info = DownloadManager.Instance.Information;

                // With 3 downloads this builds "共3个下载, 总计占用存储空间" plus the formatted size and "B".
                // With zero downloads it returns the empty-list message.
                if (info.NumberOfDownloads > 0)
                {
                    des = string.Format("共{0}个下载, 总计占用存储空间{1}B", info.NumberOfDownloads, 
                        SizeFormatter.FormatValue(info.UsedDiskSpace, null));
                }
                else
                {
                    des = "下载任务列表为空";
                }

                return des; 
            }         
        }
        #endregion

        #region Constructors

        public MainPageModel()
        {
            // The instance-changed subscription lets OnDownloadManagerInstanceChanged attach the
            // same handler to each new manager's Information.
            DownloadManager.InstanceChanged += OnDownloadManagerInstanceChanged;
            DownloadManager.Instance.Information.PropertyChanged += OnDownloadInformationChanged;
        }

        #endregion

        #region Event handlers

        private void OnDownloadManagerInstanceChanged()
        {
            // Re-attaches the handler to the new instance so DownloadSummary notifications keep
            // flowing after the manager is replaced.
            DownloadManager.Instance.Information.PropertyChanged += OnDownloadInformationChanged;
        }

        private void OnDownloadInformationChanged(object sender, PropertyChangedEventArgs e)
        {
            // This only raises the notification. The getter recomputes the text from
            // DownloadManager when bindings read it.
            NotifyPropertyChanged("DownloadSummary");
        }

        #endregion
    }
}
