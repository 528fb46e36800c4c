using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Galrinia.WebInterface;
using Galrinia.Controls;
using Galrinia.Caches;
using Galrinia.Download;
using Galrinia.Utilities;
using UIUtil = Galrinia.Utilities.UIHelper;


namespace Galrinia.UI
{
    public class MediaDetailPageModel : UIHelper.ImplementNotifyPropertyChanged
    {
        /// <summary>
        /// Update metadata in this model.
        /// </summary>
        /// <param name="result"></param>
        public void Update(MediaDetailRequestResult result)
        {
            // Playlists are rebuilt from each result and cleared first, so a new result never
            // keeps lists from an earlier media.
            Result    = result;

            TV        = null;
            Variety   = null;
            if (result != null)
            {
                // Cartoons use the same locale-split TV list as TV series.
                if (result.data.IsTV || result.data.IsCartoon)
                {
                    TV   = new TVPlaylist(result.data.pinfos.TV.content);
                }

                if (result.data.IsVariety)
                {
                    Variety = new VarietyPlaylist(result.data.pinfos.Variety);
                }
            }

            // Every bound property is derived from Result, so each one is raised after an update
            // for the UI to read it again.
            NotifyPropertyChanged("Ready");
            NotifyPropertyChanged("Data");
            NotifyPropertyChanged("Result");
            NotifyPropertyChanged("EpisodePageTitle");
            NotifyPropertyChanged("TextTitle");
            NotifyPropertyChanged("TextType");
            NotifyPropertyChanged("TextTitleEN");
            NotifyPropertyChanged("TextTitleOT");
            NotifyPropertyChanged("TextMark");
            NotifyPropertyChanged("Stars");
            NotifyPropertyChanged("TextRates");
            NotifyPropertyChanged("TextDirector");
            NotifyPropertyChanged("TextCompere");
            NotifyPropertyChanged("TextActor");
            NotifyPropertyChanged("TextCategory");
            NotifyPropertyChanged("TextRelease");
            NotifyPropertyChanged("PosterPicture");
            NotifyPropertyChanged("PosterImageSource");
            NotifyPropertyChanged("TextPlots");
            NotifyPropertyChanged("TextBehind");
            NotifyPropertyChanged("TV");
            NotifyPropertyChanged("Variety");
            NotifyPropertyChanged("IsZhCNTVPanelVisible");
            NotifyPropertyChanged("IsZhHKTVPanelVisible");
            NotifyPropertyChanged("IsNeutralTVPanelVisible");
            NotifyPropertyChanged("IsVarietyPanelVisible");
        }

        /// <summary>
        /// Media detail reconstructed from response string.
        /// </summary>
        public MediaDetailRequestResult Result { get; private set; }

        #region EpisodePagePickerMode

        /// <summary>
        /// Backing store of EpisodePageMode.
        /// </summary>
        private EpisodePickerMode _episodePickerMode;

        /// <summary>
        /// Get / set EpisodePageMode.
        /// </summary>
        public EpisodePickerMode EpisodePickerMode
        {
            get { return _episodePickerMode; }
            set { SetValue("EpisodePickerMode", ref _episodePickerMode, value); }
        }

        #endregion EpisodePagePickerMode

        /// <summary>
        /// Indicates whether model is ready.
        /// </summary>
        public bool Ready
        {
            // Ready means only that a result is held; its data is assumed to be present.
            get { return Result != null; }
        }

        /// <summary>
        /// Metadata inside Result.
        /// </summary>
        public MediaDetailData Data
        {
            get
            {
                if (Ready == false)
                {
                    return null;
                }

                return Result.data;
            }
        }

        /// <summary>
        /// Accessor to EpisodePickPageTitle (i.e. List of TV, Favorate of TV and so on).
        /// </summary>
        public string EpisodePageTitle
        {
            get
            {
                // The episode header is empty for movies and while loading, so the skipped item
                // shows no title.
                if (Ready && !Data.IsMovie)
                {
                    return "剧集";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Get "PosterPicture" field in native data.
        /// </summary>
        public string PosterPicture
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }
                return Data.picture;
            }
        }

        /// <summary>
        /// Accessor to "PictureImageSource" property in native data.
        /// </summary>
        public ImageSource PosterImageSource
        {
            get
            {
                return ImagesManager.Instance.GetImage(PosterPicture);
            }
        }

        /// <summary>
        /// Accessor to "Type" field in native data.
        /// </summary>
        public string TextType
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }
                return Data.mtype;
            }
        }
        
        /// <summary>
        /// Accessor to "Title" field in native data.
        /// </summary>
        public string TextTitle
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }
                return Data.name;
            }
        }

        /// <summary>
        /// Accessor to "TitleEN" field in native data.
        /// </summary>
        public string TextTitleEN
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }
                return Data.name_en;
            }
        }

        /// <summary>
        /// Accessor to "TitleOT" field in native data.
        /// </summary>
        public string TextTitleOT
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }
                return StringHelper.Format(Data.name_ot, ' ');
            }
        }

        /// <summary>
        /// Accessor to "Director" field in native data.
        /// </summary>
        public string TextDirector
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }

                return StringHelper.Format(Data.director, ' ');
            }
        }

        /// <summary>
        /// Accessor to "Compere" field in native data.
        /// </summary>
        public string TextCompere
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }

                return StringHelper.Format(Data.compere, ' ');
            }
        }

        /// <summary>
        /// Accessor to "Actor" field in native data.
        /// </summary>
        public string TextActor
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }

                return StringHelper.Format(Data.lactor, ' ');
            }
        }

        /// <summary>
        /// Accessor to "Category" field in native data.
        /// </summary>
        public string TextCategory
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }

                return StringHelper.Format(Data.cates, ' ');
            }
        }

        /// <summary>
        /// Accessor to "Release" field in native data.
        /// </summary>
        public string TextRelease
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }

                return Data.rinfo;
            }
        }

        /// <summary>
        /// Accessor to "Karma" field in native data.
        /// </summary>
        public string TextMark
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }

                return Data.karma;
            }
        }

        /// <summary>
        /// Accessor to "Stars" field in native data.
        /// </summary>
        public string Stars
        {
            get
            {
                if (Ready == false)
                {
                    // "0.0" is the star value before loading, so star controls receive a
                    // number-like string instead of an empty one.
                    return "0.0";
                }

                return Data.stars;
            }
        }

        /// <summary>
        /// Accessor to "VoteNumber" field in native data.
        /// </summary>
        public string TextRates
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }

                return string.Format("{0}次评价", Data.votenum);
            }
        }

        /// <summary>
        /// Accessor to "Plots" field in native data.
        /// </summary>
        public string TextPlots
        {
            get
            {
                if (Ready == false)
                {
                    // Plot text shows a loading message until data arrives; the details item is
                    // meant to show it during loading.
                    return "正在努力加载数据...";
                }

                return Data.plots;
            }
        }

        /// <summary>
        /// Accessor to "Behind" field in native data.
        /// </summary>
        public string TextBehind
        {
            get
            {
                if (Ready == false)
                {
                    return string.Empty;
                }

                return Data.behind;
            }
        }

        /// <summary>
        /// Accessor to "TV" paragraph in native data.
        /// </summary>
        public TVPlaylist TV { get; private set; }

        /// <summary>
        /// Accessor to "Variey" paragraph in native data.
        /// </summary>
        public VarietyPlaylist Variety { get; private set; }

        /// <summary>
        /// Indicates whether ZhCN TV episode panel is visible.
        /// </summary>
        public bool IsZhCNTVPanelVisible
        {
            // A language panel shows only when that list exists and has episodes; a TV result can
            // carry any mix of the three languages.
            get { return TV != null && TV.ZhCN != null  && UIHelper.IsCollectionNullOrEmpty(TV.ZhCN.fsps) == false; }
        }

        /// <summary>
        /// Indicates whether ZhHK TV episode panel is visible.
        /// </summary>
        public bool IsZhHKTVPanelVisible
        {
            get { return TV != null && TV.ZhHK != null && UIHelper.IsCollectionNullOrEmpty(TV.ZhHK.fsps) == false; }
        }

        /// <summary>
        /// Indicates whether Neutral TV episode panel is visible.
        /// </summary>
        public bool IsNeutralTVPanelVisible
        {
            get { return TV != null && TV.Neutral != null && UIHelper.IsCollectionNullOrEmpty(TV.Neutral.fsps) == false; }
        }

        /// <summary>
        /// Indicates whether Variety episode panel is visible.
        /// </summary>
        public bool IsVarietyPanelVisible
        {
            get { return Variety != null && Variety.Episodes != null && UIHelper.IsCollectionNullOrEmpty(Variety.Episodes.fsps) == false;}
        }

        /// <summary>   
        /// Indicates whether Download button should be enabled
        /// </summary>   
        public bool IsDownloadButtonAvailable
        {
            get
            {
                if (Data == null)
                {
                    return false;
                }
                else
                {
                    // A movie can be downloaded only if the download manager does not already hold
                    // its hash; series always allow it, since the choice is made per episode.
                    return Data.IsMovie ? !DownloadManager.Instance.ContainsDownload(Data.pinfos.Movie.hashid) : true;
                }
            }
        }

        /// <summary>
        /// Episode list of TV category.
        /// </summary>
        public class TVPlaylist
        {
            /// <summary>
            /// Episode lists.
            /// </summary>
            private MediaLocaleEpisodeList _data;

            /// <summary>
            /// Accessor to episode list.
            /// </summary>
            /// <param name="data"></param>
            public TVPlaylist(MediaLocaleEpisodeList data)
            {
                _data = data;
            }

            /// <summary>
            /// Episode list of the original language.
            /// </summary>
            public MediaEpisodeList Neutral
            {
                get
                {
                    return _data.yslang;
                }
            }

            /// <summary>
            /// Description info of original-language Episode list.
            /// </summary>
            public string UpdateInfoNeutral
            {
                get
                {
                    // No update text is shown when a list is missing or has no update info.
                    if (Neutral == null || string.IsNullOrEmpty(Neutral.uinfo))
                    {
                        return string.Empty;
                    }

                    return (string.Format("原声剧集更新至{0}", Neutral.uinfo));
                }
            }

            /// <summary>
            /// Episode list of Cantonese.
            /// </summary>
            public MediaEpisodeList ZhHK
            {
                get
                {
                    return _data.yylang;
                }
            }

            /// <summary>
            /// Description info of Cantonese Episode list.
            /// </summary>
            public string UpdateInfoZhHK
            {
                get
                {
                    if (ZhHK == null || string.IsNullOrEmpty(ZhHK.uinfo))
                    {
                        return string.Empty;
                    }

                    return (string.Format("粤语剧集更新至{0}", ZhHK.uinfo));
                }
            }

            /// <summary>
            /// Episode list of Mandarin.
            /// </summary>
            public MediaEpisodeList ZhCN
            {
                get
                {
                    return _data.gylang;
                }
            }

            /// <summary>
            /// Description info of Mandarin Episode list.
            /// </summary>
            public string UpdateInfoZhCN
            {
                get
                {
                    if (ZhCN == null || string.IsNullOrEmpty(ZhCN.uinfo))
                    {
                        return string.Empty;
                    }

                    return (string.Format("国语剧集更新至{0}", ZhCN.uinfo));
                }
            }
        }

        /// <summary>
        /// Episode list of Variety category.
        /// </summary>
        public class VarietyPlaylist
        {
            /// <summary>
            /// Episode lists.
            /// </summary>
            private MediaEpisodeList _data;

            /// <summary>
            /// Accessor to episode list.
            /// </summary>
            /// <param name="data"></param>
            public VarietyPlaylist(MediaEpisodeList data)
            {
                _data = data;
            }

            /// <summary>
            /// Episode list.
            /// </summary>
            public MediaEpisodeList Episodes
            {
                get
                {
                    return _data;
                }

            }

            /// <summary>
            /// Description info of Episode list.
            /// </summary>
            public string UpdateInfo
            {
                get
                {
                    // Returned as given, without the prefix used for TV lists; reading it with a
                    // null list throws.
                    return _data.uinfo;
                }
            }
        }
    }
}
