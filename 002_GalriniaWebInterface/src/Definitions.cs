/*
 * Defines the JSON response models of a web API and a helper that parses them from a stream.
 * Json.Deserialize picks the parser from the target type: types marked with
 * Attributes.UseThirdpartyJsonParse are read with Json.NET, and all others with
 * DataContractJsonSerializer. Each *RequestResult or *Result class derives from RequestResult,
 * adds a typed data payload, and overrides IsOK so that success also requires the payload to be
 * present. RequestResult.IsBadRequestResult turns a parsed object, or a null, into a single
 * pass/fail check. A few models add derived views over their raw strings: MediaPlayingInfo builds
 * cached Movie, TV and Variety shapes, and AppUpdateInformation and MediaRankingListItem turn text
 * flags into enum values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Json;

using Newtonsoft.Json;

namespace Galrinia.WebInterface
{
    public class Json
    {
        /// <summary>
        /// The attribute is looked up with inherit set to false, so only an attribute placed
        /// directly on T selects Json.NET, and one on a base class does not. Parse errors from
        /// either library are not caught here and reach the caller.
        /// </summary>
        public static T Deserialize<T>(Stream stream)
        {
            if (typeof(T).IsDefined(typeof(Attributes.UseThirdpartyJsonParseAttribute), false))
            {
                // Disposing the StreamReader also closes the stream passed in, while the
                // DataContractJsonSerializer branch leaves the stream open.
                using (var reader = new StreamReader(stream))
                {
                    // Json.NET honours [DataContract] and [DataMember(Name = ...)], so names such
                    // as "mapping" and "content" are mapped the same way on both paths. Json.NET
                    // also reads a plain JSON object into a Dictionary, whereas
                    // DataContractJsonSerializer by default expects an array of Key/Value pairs.
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
            else
            {
                // A new serializer is created on every call, so nothing is shared between calls.
                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));
                return (T)deserializer.ReadObject(stream);
            }
        }
    }

    [DataContract]
    public abstract class RequestResult
    {
        public const string ErrorString = "error";

        [DataMember]
        public string result { get; set; }
        [DataMember]
        public string errinfo { get; set; }

        /// <summary>
        /// Only errinfo is checked, not result. A missing errinfo passes, but an empty string
        /// counts as failure because only null passes. For example, {"result":"x"} is OK and
        /// {"errinfo":""} is not.
        /// </summary>
        public virtual bool IsOK { get { return errinfo == null; } }

        /// <summary>
        /// Because IsOK is virtual, this check runs the subclass override, so the payload
        /// requirement of each result type applies. A null argument, such as a body that parsed to
        /// null, also counts as bad.
        /// </summary>
        public static bool IsBadRequestResult(RequestResult result)
        {
            return (result == null) || !result.IsOK;
        }
    }

    [DataContract]
    public class MediaFocusImage
    {
        [DataMember]
        public string mid { get; set; }
        [DataMember]
        public string image { get; set; }
    }

    [DataContract]
    public class MediaFocusImageRequestResult : RequestResult
    {
        [DataMember]
        public List<MediaFocusImage> data { get; set; }

        /// <summary>
        /// Success also needs the data list to be present. An empty list still passes.
        /// </summary>
        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class MediaChoiceList
    {
        [DataMember]
        public string type_title { get; set; }
        [DataMember]
        public List<MediaItem> media_list { get; set; }
    }

    [DataContract]
    public class MediaChoiceListRequestResult : RequestResult
    {
        [DataMember]
        public List<MediaChoiceList> data { get; set; }

        public override bool IsOK
        {
            // Same rule as the other list results: the list must be non-null, but it may be empty.
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class KeyTitle
    {
        [DataMember]
        public string key { get; set; }
        [DataMember]
        public string title { get; set; }

        /// <summary>
        /// Converting a KeyTitle to a string gives its title, which is null if the JSON had none.
        /// </summary>
        public override string ToString()
        {
            return title;
        }
    }

    /// <summary>
    /// Implementing ICollection&lt;KeyTitle&gt; with a public parameterless constructor and Add
    /// lets both JSON libraries fill a TagMap from a JSON array of key/title objects. Each element
    /// goes through Add into Tags. Contains and Remove compare by reference, because KeyTitle does
    /// not override Equals.
    /// </summary>
    public class TagMap : ICollection<KeyTitle>
    {
        /// <summary>
        /// Tags is not a data member itself. It is reached only through the collection interface,
        /// and assigning it replaces the backing list that every member uses.
        /// </summary>
        public List<KeyTitle> Tags { get; set; }

        public TagMap()
        {
            Tags = new List<KeyTitle>();
        }

        public void Add(KeyTitle item)
        {
            Tags.Add(item);
        }

        public void Clear()
        {
            Tags.Clear();
        }

        public bool Contains(KeyTitle item)
        {
            return Tags.Contains(item);
        }

        public void CopyTo(KeyTitle[] array, int arrayIndex)
        {
            Tags.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return Tags.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyTitle item)
        {
            return Tags.Remove(item);
        }

        public IEnumerator<KeyTitle> GetEnumerator()
        {
            return Tags.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Tags.GetEnumerator();
        }
    }

    [DataContract]
    public class TagList
    {
        [DataMember]
        public string type_title { get; set; }
        [DataMember]
        public List<KeyTitle> list { get; set; }
        /// <summary>
        /// The JSON property "mapping" maps to this dictionary. Each value is a JSON array that is
        /// read into a TagMap.
        /// </summary>
        [DataMember(Name = "mapping")]
        public Dictionary<string, TagMap> TagMaps { get; set; }
    }

    [DataContract]
    public class TagData
    {
        [DataMember]
        public List<string> sort { get; set; }
        [DataMember(Name = "content")]
        public Dictionary<string, TagList> Content { get; set; }
    }

    /// <summary>
    /// This type holds TagData, whose members are Dictionary instances. The attribute sends it
    /// through Json.NET, which reads those members from plain JSON objects.
    /// </summary>
    [DataContract]
    [Attributes.UseThirdpartyJsonParse]
    public class MediaTagRequestResult : RequestResult
    {
        [DataMember]
        public TagData data { get; set; }

        public override bool IsOK
        {
            // Success needs the TagData object. Its sort and Content members are not checked.
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class MediaItem
    {
        [DataMember]
        public string mid { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string pic { get; set; }
        [DataMember]
        public string tinf { get; set; }
        [DataMember]
        public string vinf { get; set; }

        [DataMember]
        public string purl { get; set; }
        [DataMember]
        public string mpurl { get; set; }
    }

    [DataContract]
    public class MediaListData
    {
        [DataMember]
        public string num { get; set; }
        [DataMember]
        public string pagenum { get; set; }
        [DataMember]
        public List<MediaItem> lists { get; set; }
    }

    [DataContract]
    public class MediaListRequestResult : RequestResult
    {
        [DataMember]
        public MediaListData data { get; set; }

        public override bool IsOK
        {
            // Only the presence of the data object is required. Its lists member may still be
            // null.
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class MediaEpisode
    {
        [DataMember]
        public string mid { get; set; }
        [DataMember]
        public string medianame { get; set; }
        [DataMember]
        public string hashid { get; set; }
        [DataMember]
        public string plots { get; set; }
        [DataMember]
        public string taskname { get; set; }
        [DataMember]
        public string picurl { get; set; }
        [DataMember]
        public string fsp { get; set; }

        [DataMember]
        public string purl { get; set; }
        [DataMember]
        public string durl { get; set; }
        [DataMember]
        public string mpurl { get; set; }
    }

    [DataContract]
    public class MediaEpisodeList
    {
        [DataMember]
        public string uinfo { get; set; }
        [DataMember]
        public List<MediaEpisode> fsps { get; set; }
    }

    [DataContract]
    public class MediaLocaleEpisodeList
    {
        [DataMember]
        public MediaEpisodeList gylang { get; set; }
        [DataMember]
        public MediaEpisodeList yylang { get; set; }
        [DataMember]
        public MediaEpisodeList yslang { get; set; }

        /// <summary>
        /// Counts how many of the three language lists are present, giving 0 to 3. A list whose
        /// fsps is null or empty still counts.
        /// </summary>
        public int Languages
        {
            get
            {
                int nLang = 0;
                if (gylang != null)
                {
                    nLang++;
                }
                if (yylang != null)
                {
                    nLang++;
                }
                if (yslang != null)
                {
                    nLang++;
                }
                return nLang;
            }
        }

        /// <summary>
        /// Searches the lists in a fixed order, gylang then yylang then yslang, and returns the
        /// first list holding an episode whose hashid equals the argument. index is that episode's
        /// position within that list's fsps. For example, if gylang has no match and yylang.fsps
        /// has hashids [a, b, c], searching for "c" returns yylang with index 2. If nothing
        /// matches, the result is null with index -1. A null hashid matches an episode whose hashid
        /// is null.
        /// </summary>
        public MediaEpisodeList FindEpisode(string hashid, out int index)
        {
            MediaEpisodeList[] listArray = new MediaEpisodeList[3] { gylang, yylang, yslang };
            foreach (var item in listArray)
            {
                // Null lists and empty fsps are skipped. index is reset to 0 at the start of each
                // scanned list, so it always counts within the list that is returned.
                if (item != null && item.fsps != null && item.fsps.Count > 0)
                {
                    index = 0;
                    foreach (var episode in item.fsps)
                    {
                        if (episode.hashid == hashid)
                        {
                            return item;
                        }
                        index++;
                    }
                }
            }
            index = -1;
            return null;
        }
    }

    [DataContract]
    public class MediaPlayingInfo
    {
        [DataMember]
        public string mid { get; set; }
        [DataMember]
        public string medianame { get; set; }
        [DataMember]
        public string hashid { get; set; }
        [DataMember]
        public string fsp { get; set; }

        [DataMember]
        public string purl { get; set; }
        [DataMember]
        public string mpurl { get; set; }
        [DataMember]
        public string durl { get; set; }

        [DataMember]
        public List<string> sort { get; set; }
        [DataMember]
        public MediaLocaleEpisodeList content { get; set; }
        [DataMember]
        public string uinfo { get; set; }
        [DataMember]
        public List<MediaEpisode> fsps { get; set; }

        /// <summary>
        /// Cache for Movie. Only mid decides whether to rebuild it: if another field such as purl
        /// changes while mid stays the same, the previously built copy is returned unchanged.
        /// </summary>
        private MediaEpisode _movie;
        /// <summary>
        /// Repackages the flat movie fields as a MediaEpisode. plots, taskname and picurl are left
        /// null on the copy.
        /// </summary>
        public MediaEpisode Movie
        {
            get
            {
                if ((_movie == null) || !string.Equals(_movie.mid, this.mid))
                {
                    _movie = new MediaEpisode();
                    _movie.mid = this.mid;
                    _movie.medianame = this.medianame;
                    _movie.hashid = this.hashid;
                    _movie.fsp = this.fsp;
                    _movie.purl = this.purl;
                    _movie.mpurl = this.mpurl;
                    _movie.durl = this.durl;
                }
                return _movie;
            }
        }

        /// <summary>
        /// Cache for TV. It is rebuilt when content refers to a different object.
        /// MediaLocaleEpisodeList does not override Equals, so this is a reference comparison.
        /// Replacing sort alone does not trigger a rebuild.
        /// </summary>
        private TVPlayingInfo _tv;
        public TVPlayingInfo TV
        {
            get
            {
                if ((_tv == null) || !object.Equals(_tv.content, this.content))
                {
                    _tv = new TVPlayingInfo();
                    _tv.sort = this.sort;
                    // The view holds the same sort list and content object as this instance, not
                    // copies, so later changes to them are visible through TV.
                    _tv.content = this.content;
                }
                return _tv;
            }
        }
        /// <summary>
        /// Not a data contract. Instances are built only from the parent's sort and content by the
        /// TV property.
        /// </summary>
        public class TVPlayingInfo
        {
            public List<string> sort { get; set; }
            public MediaLocaleEpisodeList content { get; set; }

            /// <summary>
            /// Throws NullReferenceException when sort is null.
            /// </summary>
            public int Locales
            {
                get
                {
                    return sort.Count;
                }
            }
            /// <summary>
            /// The first entry of sort chooses the list. The strings are the JSON member names of
            /// MediaLocaleEpisodeList. For example, sort ["yylang", "gylang"] returns
            /// content.yylang. An empty sort or an unrecognised first key gives null. A recognised
            /// key with a null content throws.
            /// </summary>
            public MediaEpisodeList DefaultLocale
            {
                get
                {
                    if (Locales > 0)
                    {
                        switch (sort[0])
                        {
                            case "gylang":
                                return content.gylang;
                            case "yylang":
                                return content.yylang;
                            case "yslang":
                                return content.yslang;
                            default:
                                break;
                        }
                    }
                    return null;
                }
            }
        }

        private MediaEpisodeList _variety;
        public MediaEpisodeList Variety
        {
            get
            {
                // Rebuilt only when fsps refers to a different list object. A change to uinfo
                // alone keeps the old view, and the view shares the same fsps list.
                if ((_variety == null) || !object.Equals(_variety.fsps, this.fsps))
                {
                    _variety = new MediaEpisodeList();
                    _variety.fsps = fsps;
                    _variety.uinfo = uinfo;
                }
                return _variety;
            }
        }
    }

    [DataContract]
    public class MediaDetailData
    {
        [DataMember]
        public string mid { get; set; }
        [DataMember]
        public string mtype { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string name_en { get; set; }
        [DataMember]
        public List<string> name_ot { get; set; }
        [DataMember]
        public string picture { get; set; }
        [DataMember]
        public string poster { get; set; }
        [DataMember]
        public string karma { get; set; }
        [DataMember]
        public string votenum { get; set; }
        [DataMember]
        public List<string> lactor { get; set; }
        [DataMember]
        public List<string> compere { get; set; }
        [DataMember]
        public List<string> director { get; set; }
        [DataMember]
        public List<string> cates { get; set; }
        [DataMember]
        public string rinfo { get; set; }
        [DataMember]
        public string plots { get; set; }
        [DataMember]
        public string behind { get; set; }
        [DataMember]
        public MediaPlayingInfo pinfos { get; set; }
        [DataMember]
        public string stars { get; set; }

        /// <summary>
        /// Exact, case-sensitive matches on mtype. Any other value, or null, leaves all four flags
        /// false.
        /// </summary>
        public bool IsMovie { get { return mtype == "movie"; } }
        public bool IsTV { get { return mtype == "tv"; } }
        public bool IsCartoon { get { return mtype == "cartoon"; } }
        public bool IsVariety { get { return mtype == "variety"; } }
    }

    [DataContract]
    public class MediaDetailRequestResult : RequestResult
    {
        [DataMember]
        public MediaDetailData data { get; set; }

        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class MediaSearchResultItem
    {
        [DataMember]
        public string mid { get; set; }
        [DataMember]
        public string mtype { get; set; }
        [DataMember]
        public string cname { get; set; }
        [DataMember]
        public string ename { get; set; }
        [DataMember]
        public List<string> oname { get; set; }
        [DataMember]
        public string picture { get; set; }
        [DataMember]
        public string poster { get; set; }
        [DataMember]
        public string karma { get; set; }
        [DataMember]
        public string votenum { get; set; }
        [DataMember]
        public string totalplaynum { get; set; }
        [DataMember]
        public string year { get; set; }
        [DataMember]
        public List<string> compere { get; set; }
        [DataMember]
        public List<string> lactor { get; set; }
        [DataMember]
        public List<string> director { get; set; }
        [DataMember]
        public string country { get; set; }
        [DataMember]
        public string plots { get; set; }
        [DataMember]
        public string vinf { get; set; }
        [DataMember]
        public string rtime { get; set; }
        [DataMember]
        public List<string> cates { get; set; }
    }

    [DataContract]
    public class MediaSearchResultData
    {
        [DataMember]
        public string num { get; set; }
        [DataMember]
        public string pagenum { get; set; }
        [DataMember]
        public List<MediaSearchResultItem> lists { get; set; }

        /// <summary>
        /// Both values are parsed from their strings on every access. A null string throws
        /// ArgumentNullException, non-digits throw FormatException, and negative or too-large
        /// values throw OverflowException. For example, pagenum "12" gives 12.
        /// </summary>
        public uint Pages { get { return uint.Parse(pagenum); } }
        public uint Records { get { return uint.Parse(num); } }
    }

    [DataContract]
    public class MediaSearchResult : RequestResult
    {
        [DataMember]
        public MediaSearchResultData data { get; set; }

        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class MediaSearchSuggestion : RequestResult
    {
        [DataMember]
        public List<SearchTipData> data { get; set; }

        /// <summary>
        /// Success needs the suggestion list to be present. An empty list passes.
        /// </summary>
        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class SearchTipData
    {
        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string key { get; set; }
        [DataMember]
        public List<string> extra { get; set; }

        /// <summary>
        /// The string values of type that the Is*Type flags below compare against,
        /// case-sensitively.
        /// </summary>
        public class KeyType
        {
            public const string All = "all";
            public const string Movie = "movie";
            public const string Staff = "staff";
        }

        /// <summary>
        /// Converting a suggestion to a string gives its key text.
        /// </summary>
        public override string ToString()
        {
            return key;
        }

        public bool IsAllType { get { return type == KeyType.All; } }
        public bool IsMovieType { get { return type == KeyType.Movie; } }
        public bool IsStaffType { get { return type == KeyType.Staff; } }
    }

    [DataContract]
    public class MediaPictureResultItem
    {
        [DataMember]
        public string cut_pic { get; set; }
        [DataMember]
        public string small_pic { get; set; }
        [DataMember]
        public string middle_pic { get; set; }
        [DataMember]
        public string large_pic { get; set; }
    }

    [DataContract]
    public class MediaPictureResultData
    {
        [DataMember]
        public string num { get; set; }
        [DataMember]
        public string pagenum { get; set; }
        [DataMember]
        public List<MediaPictureResultItem> content { get; set; }
    }

    [DataContract]
    public class MediaPictureRequestResult : RequestResult
    {
        [DataMember]
        public MediaPictureResultData data { get; set; }

        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class MediaCommentsResultItem
    {
        [DataMember]
        public string uhpic { get; set; }
        [DataMember]
        public string uname { get; set; }
        [DataMember]
        public string score { get; set; }
        [DataMember]
        public string ctime { get; set; }
        [DataMember]
        public string content { get; set; }
        [DataMember]
        public string stars { get; set; }
    }

    [DataContract]
    public class MediaCommentsResultData
    {
        [DataMember]
        public string num { get; set; }
        [DataMember]
        public string pagenum { get; set; }
        [DataMember]
        public List<MediaCommentsResultItem> content { get; set; }
    }

    [DataContract]
    public class MediaCommentsRequestResult : RequestResult
    {
        [DataMember]
        public MediaCommentsResultData data { get; set; }

        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class AppUpdateInformation
    {
        [DataMember]
        //检测更新
        public string flag { get; set; }
        [DataMember]
        public string version { get; set; }
        [DataMember]
        public string url { get; set; }

        /// <summary>
        /// A null or empty flag gives None, exactly "force" gives Force, and any other non-empty
        /// value gives Prompt. For example, "0" gives Prompt.
        /// </summary>
        public UpdateType UpdateType
        {
            get
            {
                if (string.IsNullOrEmpty(flag))
                {
                    return UpdateType.None;
                }
                else
                {
                    if (flag == "force")
                    {
                        return UpdateType.Force;
                    }
                    return UpdateType.Prompt;
                }
            }
        }

        public string LatestVersion
        {
            // Never null: a missing version becomes an empty string, which also feeds
            // NewerThanVersion.
            get { return (version == null) ? string.Empty : version; }
        }

        public string UpdateAddress
        {
            // Never null. Percent-escapes are decoded, so "a%2Fb" becomes "a/b".
            get { return (url == null) ? string.Empty : Uri.UnescapeDataString(url); }
        }

        /// <summary>
        /// Two numeric versions are compared part by part, so 1.10 counts as newer than 1.9.
        /// Otherwise this is a culture-sensitive text comparison: a null myVersion sorts before
        /// any non-empty LatestVersion and gives true.
        /// </summary>
        public bool NewerThanVersion(string myVersion)
        {
            Version latest, mine;
            if (Version.TryParse(LatestVersion, out latest) && Version.TryParse(myVersion, out mine))
            {
                return latest > mine;
            }
            // Version.TryParse needs at least major.minor, so single-part strings fall back to the
            // text comparison. For example, latest "10" against mine "9" compares '1' with '9' and
            // returns false. An empty LatestVersion against "1.0" also returns false.
            return (string.Compare(LatestVersion, myVersion) > 0);
        }
    }

    [DataContract]
    public class MediaRankingListItem
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string mediaid { get; set; }
        [DataMember]
        public string watch_num { get; set; }
        [DataMember]
        public string trend { get; set; }

        /// <summary>
        /// Maps the trend text "1", "0" and "-1" to Ascend, Steady and Descend. Anything else,
        /// including null or " 1", gives Unknown.
        /// </summary>
        public RankingTrend RankingTrend
        {
            get
            {
                switch (trend)
                {
                    case "1":
                        return RankingTrend.Ascend;
                    case "0":
                        return RankingTrend.Steady;
                    case "-1":
                        return RankingTrend.Descend;
                    default:
                        return RankingTrend.Unknown;
                }
            }
        }
    }

    [DataContract]
    public class MediaRankingRequestResult : RequestResult
    {
        [DataMember]
        public List<MediaRankingListItem> data { get; set; }

        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    [Attributes.UseThirdpartyJsonParse]
    public class EntertainmentTagRequestResult : RequestResult
    {
        [DataMember]
        public TagData data { get; set; }

        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class EntertainmentListItem
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string pic { get; set; }
        [DataMember]
        public string tinf { get; set; }
        [DataMember]
        public string vinf { get; set; }
        [DataMember]
        public string purl { get; set; }

        /// <summary>
        /// True only when purl has text. A null or empty purl means the item cannot be played.
        /// </summary>
        public bool Available
        {
            get { return !string.IsNullOrEmpty(purl); }
        }
    }

    [DataContract]
    public class EntertainmentListData
    {
        /// <summary>
        /// Declared as int, unlike the string-typed counts of the other list models, so they need
        /// no parsing when read.
        /// </summary>
        [DataMember]
        public int num { get; set; }
        [DataMember]
        public int pagenum { get; set; }
        [DataMember]
        public List<EntertainmentListItem> lists { get; set; }
    }

    [DataContract]
    public class EntertainmentListRequestResult : RequestResult
    {
        [DataMember]
        public EntertainmentListData data { get; set; }

        public override bool IsOK
        {
            get { return base.IsOK && (data != null); }
        }
    }

    [DataContract]
    public class FspDispatchAddress
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string url { get; set; }
    }

    [DataContract]
    public class FspDispatchResult : RequestResult
    {
        /// <summary>
        /// A second error field besides the inherited errinfo. IsOK below requires errinfo to be
        /// null and errorinfo to be null or empty.
        /// </summary>
        [DataMember]
        public string errorinfo { get; set; }
        [DataMember]
        public List<FspDispatchAddress> data { get; set; }

        public override bool IsOK
        {
            get
            {
                // All three checks must hold: no errinfo, a present data list (which may be
                // empty), and an empty or missing errorinfo.
                return base.IsOK && (data != null) && string.IsNullOrEmpty(errorinfo);
            }
        }
    }

    [DataContract]
    public class FspMp4PlayingDispatchResult : RequestResult
    {
        [DataMember]
        public string errormsg { get; set; }
        [DataMember]
        public ClientInfo client { get; set; }
        [DataMember]
        public List<EntryPoint> playlist { get; set; }

        public override bool IsOK
        {
            get
            {
                // Unlike the other results, an empty playlist fails here: at least one entry is
                // required, along with null errinfo and empty or missing errormsg.
                return base.IsOK && string.IsNullOrEmpty(errormsg) && (playlist != null) && (playlist.Count > 0);
            }
        }

        /// <summary>
        /// Client details nested under "client". They are not checked by IsOK.
        /// </summary>
        [DataContract]
        public class ClientInfo
        {
            [DataMember]
            public string ip { get; set; }
            [DataMember]
            public string sp { get; set; }
            [DataMember]
            public string loc { get; set; }
        }

        /// <summary>
        /// One playlist entry. All fields, including the list of urls, are kept as raw JSON strings
        /// without parsing.
        /// </summary>
        [DataContract]
        public class EntryPoint
        {
            [DataMember]
            public string bits { get; set; }
            [DataMember]
            public string tname { get; set; }
            [DataMember]
            public string size { get; set; }
            [DataMember]
            public List<string> urls { get; set; }
        }
    }
}
