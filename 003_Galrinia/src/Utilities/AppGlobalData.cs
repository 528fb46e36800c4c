/*
 * Keeps the app's page parameters in one static AppPersistData, reached through a lazily created
 * AppGlobalData instance. Instance creates the data on first use by calling Load with isReboot
 * true, which builds default parameter objects. Load with isReboot false reads the JSON file from
 * isolated storage instead, and Save writes the current data back to the same file. The
 * DataContract classes below are the parameter objects passed between pages; only their DataMember
 * properties go into the saved JSON.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Galrinia.WebInterface;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Galrinia.Report;
using Galrinia.UI;

// This file declares types that will be serialized. All references to these types must be founded here.

namespace Galrinia.Utilities
{
    /// <summary>
    /// The instance holds no state of its own. Every accessor reads the static _data, so every
    /// caller sees the same objects.
    /// </summary>
    public class AppGlobalData
    {
        private static AppGlobalData _instance;
        static AppPersistData _data = null;

        public static AppGlobalData Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppGlobalData();
                }

                // Load runs whenever _data is null, and with isReboot true this path builds
                // defaults rather than reading the saved file.
                if (_data == null)
                {
                    Load(true);
                }
                return AppGlobalData._instance;
            }
        }

        public static bool Load(bool isReboot = true)
        {
            bool result = true;
            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // Either branch leaves 3GPrompt stored as true on every Load.
            if (settings.Contains("3GPrompt"))
            {
                settings["3GPrompt"] = true;
            }
            else
            {
                settings.Add("3GPrompt", true);
            }

            // The file is read only when isReboot is false. A missing file leaves _data as it was,
            // and any read or parse exception makes Load return false.
            if (!isReboot)
            {
                try
                {
                    if (appStorage.FileExists(AppSettings.AppPersistedDataFile))
                    {
                        IsolatedStorageFileStream fileStream = appStorage.OpenFile(AppSettings.AppPersistedDataFile, FileMode.Open);
                        // Disposing the reader also closes the file stream it wraps.
                        using (StreamReader reader = new StreamReader(fileStream))
                        {
                            _data = JsonConvert.DeserializeObject<AppPersistData>(reader.ReadToEnd());
                        }
                    }
                }
                catch (Exception)
                {
                    result = false; // failed.
                }
            }

            // Defaults are built only when nothing is loaded yet, so data that already exists
            // survives a later Load that reads nothing.
            if (_data == null)
            {
                _data = new AppPersistData();
                _data.ChannelIndexParameters = new ChannelIndexParameters();
                _data.PlayPageParameters = new PlayPageParameters();
                _data.ChannelIndexPageParameters = new ChannelIndexPageParameters();
                _data.ChannelPageParameters = new ChannelPageParameters();
                _data.RecommendedPageParameters = new RecommendedPageParameters();
                _data.TopRankingPageData = new TopRankingPageData();
                _data.PictureBrowserPageParameters = new PictureBrowserPageParameters();
                _data.MediaDetailPageParameters = new MediaDetailPageParameters();
                _data.MediaCategoryTrace = new MediaCategoryTrace();
            }

            // IndexHistoryData is not a DataMember, so it is never saved and starts empty after
            // every Load.
            _data.IndexHistoryData = new IndexHistoryData();

            // The store is disposed after a caught failure too, since the catch does not rethrow.
            appStorage.Dispose();
            return result;
        }

        public static bool Save()
        {
            bool result = true;
            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
            try
            {
                // FileMode.Create truncates an existing file, so each Save replaces the whole
                // saved state. A failure returns false and leaves _data unchanged.
                IsolatedStorageFileStream fileStream = appStorage.OpenFile(AppSettings.AppPersistedDataFile, FileMode.Create);
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    writer.Write(JsonConvert.SerializeObject(_data));
                }
            }
            catch (Exception)
            {
                result = false; //failed.
            }

            appStorage.Dispose();
            return result;
        }
        /// <summary>
        /// 获得当前播出记录
        /// </summary>
        /// <returns></returns>
        public static PlayRecord GetPlayBackList()
        {
            // The play history lives on the running App object, not in the persisted data.
            App app = Application.Current as App;
            return app.PlayBackList;
        }

        /// <summary>
        /// 获得本地媒体文件路径
        /// </summary>
        /// <returns>成功则返回路径串，失败则返回null</returns>
        public static string GetLocalMediaFilePath(string hashID)
        {
            // Local media files sit under /download/ named by their hash ID. For example, "abc"
            // yields "/download/abc" when that file exists, and null otherwise.
            using (IsolatedStorageFile store =
                    IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("/download/"+hashID))
                {
                    return "/download/" + hashID;
                }
                else
                {
                    return null;
                }
            }
        }

        #region app data accessor

        /// <summary>
        /// The accessors return the live shared objects, so changes made through them are what the
        /// next Save writes.
        /// </summary>
        public PlayPageParameters PlayPageParameters
        {
            get { return AppGlobalData._data.PlayPageParameters; }
        }

        public ChannelPageParameters ChannelPageParameters
        {
            get { return AppGlobalData._data.ChannelPageParameters; }
        }

        public ChannelIndexPageParameters ChannelIndexPageParameters
        {
            get { return AppGlobalData._data.ChannelIndexPageParameters; }
        }

        public ChannelIndexParameters ChannelIndexParameters
        {
            get { return AppGlobalData._data.ChannelIndexParameters; }
        }

        public IndexHistoryData IndexHistoryData
        {
            get { return AppGlobalData._data.IndexHistoryData; }
        }

        public RecommendedPageParameters RecommendedPageParameters
        {
            get { return AppGlobalData._data.RecommendedPageParameters; }
        }

        public PictureBrowserPageParameters PictureBrowserPageParameters
        {
            get { return AppGlobalData._data.PictureBrowserPageParameters; }
        }

        public TopRankingPageData TopRankingPageData
        {
            get { return AppGlobalData._data.TopRankingPageData; }
        }

        public MediaDetailPageParameters MediaDetailPageParameters
        {
            get { return AppGlobalData._data.MediaDetailPageParameters; }
        }

        public MediaCategoryTrace MediaCategoryTrace
        {
            get { return AppGlobalData._data.MediaCategoryTrace; }
        }
        #endregion
    }

    // not static class cannot be serialized
    [DataContract]
    public class AppPersistData
    {
        [DataMember]
        public PlayPageParameters PlayPageParameters { get; set; }
        [DataMember]
        public ChannelPageParameters ChannelPageParameters { get; set; }
        [DataMember]
        public ChannelIndexPageParameters ChannelIndexPageParameters { get; set; }
        [DataMember]
        public ChannelIndexParameters ChannelIndexParameters { get; set; }
        /// <summary>
        /// Without DataMember this property is left out of the saved JSON.
        /// </summary>
        public IndexHistoryData IndexHistoryData { get; set; }
        [DataMember]
        public RecommendedPageParameters RecommendedPageParameters { get; set; }
        [DataMember]
        public PictureBrowserPageParameters PictureBrowserPageParameters { get; set; }
        [DataMember]
        public TopRankingPageData TopRankingPageData { get; set; }
        [DataMember]
        public MediaDetailPageParameters MediaDetailPageParameters { get; set; }
        [DataMember]
        public MediaCategoryTrace MediaCategoryTrace { get; set; }
    }

    [DataContract]
    public class ChannelPageParameters
    {
        [DataMember]
        public string Channel { get; set; }
    }

    [DataContract]
    public class ChannelIndexPageParameters
    {
        /// <summary>
        /// determine whether channel page refreshes its items.
        /// </summary>
        [DataMember]
        public bool Refresh { get; set; }
        /// <summary>
        /// TypeNameHandling.Auto writes a type name when the stored object's type differs from
        /// MediaListRequestArgs, so a derived args object is restored as its own type.
        /// </summary>
        [JsonPropertyAttribute(TypeNameHandling = TypeNameHandling.Auto)]
        [DataMember]
        public MediaListRequestArgs InitialArgs { get; set; }

        /// <summary>
        /// Not saved: the channel is read from the shared ChannelPageParameters through Instance on
        /// each access.
        /// </summary>
        [JsonIgnore]
        public string Channel
        {
            get
            {
                return AppGlobalData.Instance.ChannelPageParameters.Channel;
            }
        }

        public ChannelIndexPageParameters()
        {
            Refresh = false;
        }
    }

    [DataContract]
    public class ChannelIndexParameters
    {
        /// <summary>
        /// indicating the index configuration has been made, but mayn't be a meaningful one.(compared with IndexConfirmed)
        /// </summary>
        [DataMember]
        public bool IndexConfirmed { get; set; }
        [DataMember]
        [JsonPropertyAttribute(TypeNameHandling = TypeNameHandling.Auto)]
        public MediaListRequestArgs IndexArgs { get; set; }
        [DataMember]
        public string IndexDescription { get; set; }
        /// <summary>
        /// preserves the tag selections after user presses BACK button and eventually causes this object serialized off.
        /// </summary>
        [DataMember]
        public ObservableCollection<TagDirectory> TagDirectories { get; set; }

        public ChannelIndexParameters()
        {
            // A new object starts in the same state that Reset produces.
            this.Reset();
        }

        /// <summary>
        /// discards all content.
        /// </summary>
        public void Reset()
        {
            // After a reset, TagDirectories and IndexArgs are null, not empty, so readers must
            // check for null.
            this.IndexConfirmed = false;
            this.IndexDescription = string.Empty;
            this.TagDirectories = null;
            this.IndexArgs = null;
        }


    }

    [DataContract]
    public class PlayPageParameters
    {/// <summary>
        /// Episode list for on line play
        /// Locale file list for local play
        /// </summary>
        [DataMember]
        public MediaEpisodeList EpisodeList { get; set; }
        [DataMember]
        public MediaLocaleEpisodeList LocaleList { get; set; }

        /// <summary>
        /// Derived, not saved: the mid of the first fsps entry, or an empty string when that list
        /// is null or empty.
        /// </summary>
        [JsonIgnore]
        public string MediaID
        {
            get
            {
                if (this.EpisodeList.fsps != null
                    && this.EpisodeList.fsps.Count != 0)
                {
                    return this.EpisodeList.fsps[0].mid;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        [DataMember]
        public int InitialEpisode { get; set; }
        /// <summary>
        /// 点播步长
        /// </summary>
        [DataMember]
        public int Step { get; set; }
        /// <summary>
        /// brief indication about whether it's local play.
        /// </summary>
        [DataMember]
        public bool IsLocalMedia { get; set; }
        /// <summary>
        /// 是否保存本次查看的播放记录
        /// </summary>
        [DataMember]
        public bool KeepHistoryRecord { get; set; }

        public PlayPageParameters()
        {
            // Defaults: the first episode, step 1, online play, and the viewing record kept.
            InitialEpisode = 0;
            IsLocalMedia = false;
            Step = 1;
            IsLocalMedia = false;
            this.KeepHistoryRecord = true;
        }

        /// <summary>
        /// Copies by reference, so both objects share the same episode lists afterward. MediaID
        /// follows from EpisodeList and needs no copy.
        /// </summary>
        public void Copy(PlayPageParameters other)
        {
            this.EpisodeList = other.EpisodeList;
            this.LocaleList = other.LocaleList;
            this.InitialEpisode = other.InitialEpisode;
            this.IsLocalMedia = other.IsLocalMedia;
            this.KeepHistoryRecord = other.KeepHistoryRecord;
            this.Step = other.Step;
        }
    }

    /// <summary>
    /// 从播放页面返回的结果
    /// </summary>
    [DataContract]
    public class PlayPageResult
    {
        /// <summary>
        /// 是否播放失败
        /// </summary>
        [DataMember]
        public bool PlayFailed { get; set; }

        /// <summary>
        /// 播放是失败时候需要退出的标记
        /// </summary>
        [DataMember]
        public double PlayTiming { get; set; }

        /// <summary>
        /// 播放影片FigID
        /// </summary>
        [DataMember]
        public string HashID { get; set; }

        /// <summary>
        /// 播放失败的错误信息
        /// </summary>
        [DataMember]
        public string ErrorInfo { get; set; }

        /// <summary>
        /// 播放失败的拖动位置
        /// </summary>
        [DataMember]
        public double FailPosition { get; set; }

        public PlayPageResult()
        {
            // Strings start empty rather than null, while PlayFailed and the numeric fields start
            // at false and zero.
            ErrorInfo = string.Empty;
            HashID    = string.Empty;
        }
    }
}
