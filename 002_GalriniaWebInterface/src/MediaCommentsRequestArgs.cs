/*
 * Builds a paged vote list URL for one media id, with a vote type that defaults to "mediawonder".
 * Copy duplicates the id, the paging values and the vote type, then the base fields.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;
namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MediaCommentsRequestArgs : RequestArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MediaCommentsRequestArgs(string id, int page = 1, int pagesize = 10)
        {
            // string.Copy throws ArgumentNullException for a null id, so an id must always be
            // supplied.
            this.Id = string.Copy(id);
            this.Page = page;
            this.PageSize = pagesize;
        }
        string _votetype = "mediawonder";
        [DataMember]
        public string VoteType
        {
            get
            {
                return _votetype;
            }
            set
            {
                _votetype = value;
            }
        }
        [DataMember]
        public string Id { set; get; }
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public int PageSize { get; set; }
        public override string RequestUrl
        {
            get
            {
                // Placeholders take Client, Version, VoteType, Id, Page and PageSize in order. For
                // example, id "42" at page 2 gives votetype=mediawonder&id=42&page=2&pagesize=10.
                return string.Format(requestUrlTemplate, this.Client, this.Version, this.VoteType, this.Id, this.Page, this.PageSize);
            }
        }
        private static readonly string requestUrlTemplate =
             @"http://api.video.example/vote/?cli={0}&ver={1}&votetype={2}&id={3}&page={4}&pagesize={5}";

        public override void Copy(object obj)
        {
            var args = (MediaCommentsRequestArgs)obj;
            this.Page = args.Page;
            this.PageSize = args.PageSize;
            // string.Copy throws ArgumentNullException if the source VoteType or Id was set to
            // null.
            this.VoteType = string.Copy(args.VoteType);
            this.Id = string.Copy(args.Id);
            base.Copy(obj);
        }
        public override object Clone()
        {

            // Passing Id satisfies the constructor's non-null requirement, and Copy then
            // overwrites every field.
            var clone = new MediaCommentsRequestArgs(this.Id, this.Page, this.PageSize);
            clone.Copy(this);
            return clone;
        }
    }
}
