/*
 * Builds a paged channel video list URL from the shared filter fields of MediaListRequestArgs. The
 * constructor gives every placeholder a default value, and the Set*Channel methods switch
 * MediaType between the four channel names. Copy and Clone rely on the base chain to duplicate
 * every field.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;
using Newtonsoft.Json;

namespace Galrinia.WebInterface
{
    [DataContract()]
    public class ChannelVideoListRequestArgs : MediaListRequestArgs
    {
        private static readonly string requestUrlTemplate =
            @"http://api.video.example/list/?cli={0}&ver={1}&type={2}&order={3}&page={4}&cate={5}&region={6}&rdate={7}&karma={8}&pagesize={9}&clarity={10}&hotrank={11}&udate={12}";

        /// <summary>
        /// JsonIgnore keeps the computed URL out of any JSON that Newtonsoft.Json writes for this
        /// object.
        /// </summary>
        [JsonIgnore]
        public override string RequestUrl
        {
            get
            {
                // The thirteen arguments fill {0} to {12} in order. With the defaults the query
                // reads type=movie&order=pl&page=1&cate=&region=&…&pagesize=10, with every filter
                // left empty.
                return string.Format(requestUrlTemplate,
                                     this.Client, this.Version, this.MediaType,
                                     this.OrderBy, this.Page, this.Category,
                                     this.Region, this.RDate, this.Karma,
                                     this.PageSize, this.Clarity, this.HotRank, this.UDate);
            }
        }

        /// <summary>
        /// Starts on the movie channel, ordered by "pl", with empty-string filters instead of
        /// nulls. Date is also set, although this URL never uses it.
        /// </summary>
        public ChannelVideoListRequestArgs(int pageSize = 10, int page = 1)
        {
            // defaults
            this.SetMovieChannel();
            this.OrderBy = "pl";
            this.Category = string.Empty;
            this.Region = string.Empty;
            this.RDate = string.Empty;
            this.Karma = string.Empty;
            this.Clarity = string.Empty;
            this.HotRank = string.Empty;
            this.UDate = string.Empty;
            this.Date = string.Empty;
            this.Page = page;
            this.PageSize = pageSize;
        }

        public void SetMovieChannel()
        {
            this.MediaType = "movie";
        }

        public void SetTVChannel()
        {
            this.MediaType = "tv";
        }

        public void SetCartoonChannel()
        {
            this.MediaType = "cartoon";
        }

        public void SetVarietyChannel()
        {
            this.MediaType = "variety";
        }

        public override void Copy(object obj)
        {
            base.Copy(obj);
        }

        public override object Clone()
        {
            // Copy replaces all of the default values, so the clone matches this instance field
            // for field.
            var clone = new ChannelVideoListRequestArgs();
            clone.Copy(this);
            return clone;
        }
    }
}
