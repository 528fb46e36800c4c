/*
 * Holds serializable state that is passed between pages or kept across runs. IndexHistoryData
 * keeps a most-recent-first list of visited list requests for each channel. Its constructor loads
 * the lists from isolated storage with Sync(false), then hooks every collection's
 * CollectionChanged so each insert or removal writes all lists back through Sync(true). Push moves
 * a matching record to the front, or trims to RecordsLimit and inserts a new one, and Pop removes
 * a match; records match when their request URLs are equal. The remaining classes are plain data
 * contracts for page parameters, tile flags and detail-page report flags.
 */
using Coding4Fun.Phone.Controls;
using Galrinia.Report;
using Galrinia.WebInterface;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Galrinia.Utilities
{
    [DataContract]
    public class IndexHistoryData
    {
        
        // Return the recent list based on current page parameters, we should load data first.
        [JsonIgnore]
        public ObservableCollection<IndexRecord> Records
        {
            // Reads the channel from the global page parameters on each access, so it returns null
            // when that channel is not one of the six known keys.
            get
            {
                return GetChannelRecords(AppGlobalData.Instance.ChannelPageParameters.Channel);
            }
        }

        /// <summary>
        /// Maximum records kept per channel; the constructor sets it to 10.
        /// </summary>
        [DataMember]
        public int RecordsLimit { get; set; }

        // Keep sync with the IndexRecordCollections object and the file.
        [DataMember]
        public DataCollection Data { get; set; }

        public IndexHistoryData()
        {
            this.RecordsLimit = 10;
            // Loading comes first because Sync(false) may replace Data, so the handlers must be
            // attached afterwards to the collections actually in use. Sync(true) never replaces
            // Data, so the hooks stay attached when later writes happen.
            this.Sync(false);
            NotifyCollectionChangedEventHandler AutoSync = (sender, e) =>
                {
                    this.Sync(true);
                };
            Data.Movie.CollectionChanged += AutoSync;
            Data.TV.CollectionChanged += AutoSync;
            Data.Cartoon.CollectionChanged += AutoSync;
            Data.Variety.CollectionChanged += AutoSync;
            Data.Entertainments.CollectionChanged += AutoSync;
            Data.Sport.CollectionChanged += AutoSync;
        }

        /// <summary>
        /// Maps the lower-case channel key to its list; callers get null for any other string,
        /// including the same key in different casing.
        /// </summary>
        public ObservableCollection<IndexRecord> GetChannelRecords(string channel)
        {
            switch (channel)
            {
                case "movie":
                    return this.Data.Movie;
                case "tv":
                    return this.Data.TV;
                case "cartoon":
                    return this.Data.Cartoon;
                case "variety":
                    return this.Data.Variety;
                case "entertainments":
                    return this.Data.Entertainments;
                case "sport":
                    return this.Data.Sport;
                default:
                    return null;
            }
        }

        // It's a bit code due to the lack of LINQ in Silverlight Jsonserialzer,
        // but we can't find a simple alernative. :( 
        public void Sync(bool memToDisk = true)
        {
            var dataSerializer = new DataContractJsonSerializer(typeof(DataCollection));
            try
            {
                // FileMode.Create truncates any existing file, so each write replaces the whole
                // stored history with the current Data.
                if (memToDisk)
                {
                    using (IsolatedStorageFileStream stream =
                        FileHelper.OpenFile(AppSettings.ChannelIndexHistoryFile, FileMode.Create))
                    {
                        // OpenFile may return null, in which case nothing is written.
                        if (stream != null)
                        {
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                writer.Write(Newtonsoft.Json.JsonConvert.SerializeObject(Data));
                            }
                            stream.Close();
                        }
                    }
                }
                else if(FileHelper.IsFileExists(AppSettings.ChannelIndexHistoryFile))
                {
                    using (IsolatedStorageFileStream stream =
                        FileHelper.OpenFile(AppSettings.ChannelIndexHistoryFile, FileMode.Open))
                    {
                        if (stream != null)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                // A successful read replaces Data entirely. Lists missing from the
                                // JSON stay unset and are created empty by the lazy getters in
                                // DataCollection.
                                Data = Newtonsoft.Json.JsonConvert.DeserializeObject<DataCollection>(reader.ReadToEnd());
                            }
                            stream.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // FileIO exception
            }
            // Whether the file is absent, unreadable or holds the JSON literal null, Data is never
            // left null after Sync.
            if (Data == null)
                Data = new DataCollection();
        }

        // Refresh the history list and store it to the local file.
        public void Push(IndexRecord indexRecord)
        {
            // A matching record is moved to the front rather than duplicated. Remove and Insert
            // each fire CollectionChanged and so write the file, but before the new access time is
            // set; the explicit Sync(true) after UpdateAccessTime stores that time.
            var recordsList = GetChannelRecords(indexRecord.Channel);
            // We only record the previous 10 items.
            foreach (var former in recordsList)
            {
                if (former.IsIdenticalWith(indexRecord))
                {
                    recordsList.Remove(former);
                    recordsList.Insert(0, former);
                    former.UpdateAccessTime();
                    this.Sync(true);
                    // Returning right after the change keeps the enumerator from being advanced
                    // over the modified list.
                    return;
                }
            }

            // Trims from the tail so the insert below leaves at most RecordsLimit items: with a
            // limit of 10 and 10 stored records, one is removed and the new one brings the count
            // back to 10. Each RemoveAt and the Insert trigger a file write through the hooked
            // handler.
            while (recordsList.Count >= RecordsLimit)
                recordsList.RemoveAt(recordsList.Count - 1);
            recordsList.Insert(0, indexRecord);
        }

        public void Pop(IndexRecord indexRecord)
        {
            var recordsList = GetChannelRecords(indexRecord.Channel);
            // Removes only the first match, then returns before the loop would continue over the
            // changed list.
            foreach (var former in recordsList)
            {
                if (former.IsIdenticalWith(indexRecord))
                {
                    recordsList.Remove(former);
                    return;
                }
            }
        }

        [DataContract]
        public class IndexRecord
        {
            /// <summary>
            /// TypeNameHandling.Auto makes Json.NET write a $type entry when the runtime type
            /// differs from MediaListRequestArgs, so derived argument types deserialize as
            /// themselves.
            /// </summary>
            [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
            [DataMember]
            public MediaListRequestArgs Args { get; set; }

            [DataMember]
            public string Description { get; set; }

            /// <summary>
            /// Text of DateTime.Now set by UpdateAccessTime, formatted with the current culture.
            /// </summary>
            [DataMember]
            public string AccessTime { get; set; }

            [JsonIgnore]
            public string Channel
            {
                get
                {
                    // The request's MediaType is the key GetChannelRecords uses to choose the
                    // list, so it decides where Push and Pop look.
                    return Args.MediaType;
                }
            }

            [JsonIgnore]
            public string ChannelName
            {
                get
                {
                    return ChannelNameConverter.Convert(Channel);
                }
            }

            /// <summary>
            /// Rejects null args with an AppDiagnostic exception; description must also be non-null
            /// because string.Copy throws on null. Page is reset to 1 on the object returned by
            /// Clone, so every stored entry points at page 1.
            /// </summary>
            public IndexRecord(MediaListRequestArgs args, string description)
            {
                if (args == null)
                {
                    throw new AppDiagnostic.Exception("Can't initialize IndexRecord with null");
                }
                this.Args = (MediaListRequestArgs)args.Clone();
                this.Description = string.Copy(description);
                UpdateAccessTime();
                Args.Page = 1;
            }

            public void UpdateAccessTime()
            {
                this.AccessTime = DateTime.Now.ToString();
            }

            /// <summary>
            /// Two records are identical when their request URLs are equal; Description and
            /// AccessTime are not compared.
            /// </summary>
            public bool IsIdenticalWith(IndexRecord record)
            {
                if (record == null)
                    return false;
                return Args.RequestUrl == record.Args.RequestUrl;
            }
        }

        /// <summary>
        /// Each list getter creates an empty collection on first access when none was set or
        /// deserialized, so the constructor's hooks and callers never receive null.
        /// </summary>
        [DataContract]
        public class DataCollection
        {
            private ObservableCollection<IndexRecord> _movie;
            [DataMember]
            public ObservableCollection<IndexRecord> Movie 
            {
                get { return _movie ?? (_movie = new ObservableCollection<IndexRecord>()); }
                set { _movie = value; }
            }

            private ObservableCollection<IndexRecord> _tv;
            [DataMember]
            public ObservableCollection<IndexRecord> TV
            {
                get { return _tv ?? (_tv = new ObservableCollection<IndexRecord>()); }
                set { _tv = value; }
            }

            private ObservableCollection<IndexRecord> _cartoon;
            [DataMember]
            public ObservableCollection<IndexRecord> Cartoon
            {
                get { return _cartoon ?? (_cartoon = new ObservableCollection<IndexRecord>()); }
                set { _cartoon = value; }
            }

            private ObservableCollection<IndexRecord> _variety;
            [DataMember]
            public ObservableCollection<IndexRecord> Variety
            {
                get { return _variety ?? (_variety = new ObservableCollection<IndexRecord>()); }
                set { _variety = value; }
            }

            private ObservableCollection<IndexRecord> _entertainments;
            [DataMember]
            public ObservableCollection<IndexRecord> Entertainments
            {
                get { return _entertainments ?? (_entertainments = new ObservableCollection<IndexRecord>()); }
                set { _entertainments = value; }
            }

            private ObservableCollection<IndexRecord> _sport;
            [DataMember]
            public ObservableCollection<IndexRecord> Sport
            {
                get { return _sport ?? (_sport = new ObservableCollection<IndexRecord>()); }
                set { _sport = value; }
            }

        }
    }

    // Provide arguments to the manual recommendation page.
    [DataContract]
    public class RecommendedPageParameters
    {
        /// <summary>
        /// Focus images handed to the recommendation page, with InitialImage chosen by the caller.
        /// </summary>
        [DataMember]
        public List<MediaFocusImage> Images { get; set; }

        [DataMember]
        public int InitialImage { get; set; }
    }

    [DataContract]
    public class PictureBrowserPageParameters
    {
        [DataMember]
        public string CurrentSource { get; set; }

        /// <summary>
        /// Serialized with the rest of the parameters, so its items must be data-contract
        /// serializable to round-trip.
        /// </summary>
        [DataMember]
        public ObservableCollection<object> CurrentCollection { get; set; }

        [DataMember]
        public int CollectionLength { get; set; }

        [DataMember]
        public string Id { get; set; }
    }

    /// <summary>
    /// This class stores the parameters used when launching a TopRankingPage by clicking "ranking more".
    /// </summary>
    [DataContract]
    public class TopRankingPageData
    {
        /// <summary>
        /// Channel of current TopRanking content.
        /// </summary>
        [DataMember]
        public string Channel { get; set; }
    }
    


    /// <summary>
    /// This class stored the message of what tile is displaying mostly.
    /// </summary>
    [DataContract]
    public class TileMsg
    {
        /// <summary>
        /// Seven flags: one for each of the six channels plus one for ranking.
        /// </summary>
        [DataMember]
        public bool MovieTile { get; set; }
        [DataMember]
        public bool TVTile { get; set; }
        [DataMember]
        public bool CartoonTile { get; set; }
        [DataMember]
        public bool VarietyTile { get; set; }
        [DataMember]
        public bool EntertainmentTile { get; set; }
        [DataMember]
        public bool SportTile { get; set; }
        [DataMember]
        public bool RankingTile { get; set; }
    }

    /// <summary>
    /// This class stored the MediaDetailPage visit status
    /// </summary>
    [DataContract]
    public class MediaDetailPageParameters
    {
        /// <summary>
        /// Identifies the media item the other two flags refer to.
        /// </summary>
        [DataMember]
        public string MediaId { get; set; }
       
        /// <summary>
        /// true if record the to RequestBrowseReport
        /// </summary>
        [DataMember]
        public bool VodBrowseReported { get; set; }

        /// <summary>
        /// true if record the to RequestPlaybackReport
        /// </summary>
        [DataMember]
        public bool VodPlaybackReported { get; set; }
    }
}
