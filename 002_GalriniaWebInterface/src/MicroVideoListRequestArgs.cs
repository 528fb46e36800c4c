/*
 * Builds a paged micro-video list URL from the shared list filters. The constructor defaults to
 * the entertainments type, order "pl" and empty filters, and Copy and Clone rely on
 * MediaListRequestArgs to duplicate every field.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;
using Newtonsoft.Json;

namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MicroVideoListRequestArgs : MediaListRequestArgs
    {
        private static readonly string requestUrlTemplate =
            @"http://api.video.example/video/?cli={0}&ver={1}&order={2}&page={3}&cate={4}&date={5}&pagesize={6}&videotype={7}";

        [JsonIgnore]
        public override string RequestUrl
        {
            get
            {
                // Uses OrderBy, Page, Category, Date, PageSize and MediaType, which is sent as
                // videotype. The defaults give
                // order=pl&page=1&cate=&date=&pagesize=20&videotype=entertainments.
                return string.Format(requestUrlTemplate,
                    this.Client, this.Version,
                    this.OrderBy, this.Page, this.Category,
                    this.Date, this.PageSize, this.MediaType);
            }
        }

        /// <summary>
        /// The default page size is 20 here, compared with 10 for channel lists. Region, RDate and
        /// the other unused filters stay null.
        /// </summary>
        public MicroVideoListRequestArgs(int pageSize = 20, int page = 1)
        {
            // defaults
            this.SetEntertainmentVideo();
            this.OrderBy = "pl";
            this.Category = string.Empty;
            this.Date = string.Empty;
            this.Page = page;
            this.PageSize = pageSize;
        }

        public void SetEntertainmentVideo()
        {
            this.MediaType = "entertainments";
        }

        public void SetSportVideo()
        {
            this.MediaType = "sport";
        }

        public override void Copy(object obj)
        {
            base.Copy(obj);
        }

        public override object Clone()
        {
            var clone = new MicroVideoListRequestArgs();
            clone.Copy(this);
            return clone;
        }
    }
}
