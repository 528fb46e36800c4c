/*
 * Builds a paged search URL. The keywords are URL-escaped once in the constructor and stored
 * escaped, so RequestUrl and Copy use them as they are.
 */
using System;
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MediaSearchArgs : RequestArgs
    {
        #region JSON Serializable Properties
        [DataMember]
        public string Keywords { get; set; }

        [DataMember]
        public int Page { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public string SearchType { get; set; }
        #endregion

        public MediaSearchArgs(string keywords, int pageSize = 10, int page = 1, string type = "all")
        {
            this.Page = page;
            this.PageSize = pageSize;
            // A null keyword throws ArgumentNullException. Otherwise escaping turns "a b" into
            // "a%20b".
            this.Keywords = Uri.EscapeDataString(keywords);
            this.SearchType = StringHelper.StringCopy(type);
        }

        private static readonly string requestUrlTemplate =
            @"http://api.video.example/search/?cli={0}&ver={1}&key={2}&page={3}&pagesize={4}&type={5}";

        public override string RequestUrl
        {
            get
            {
                // SearchType defaults to "all", and Page and PageSize are formatted as plain
                // integers.
                return string.Format(requestUrlTemplate,
                                     this.Client, this.Version, this.Keywords,
                                     this.Page, this.PageSize, this.SearchType);
            }
        }

        public override void Copy(object obj)
        {
            MediaSearchArgs args = obj as MediaSearchArgs;
            if ( args != null )
            {
                this.Keywords = StringHelper.StringCopy(args.Keywords);
                this.Page = args.Page;
                this.PageSize = args.PageSize;
                this.SearchType = StringHelper.StringCopy(args.SearchType);
                base.Copy(obj);
            }
        }

        public override object Clone()
        {
            // Passing the stored Keywords escapes them a second time, for example "%20" becomes
            // "%2520". Copy then restores the original value, so the clone still matches this
            // instance.
            var clone = new MediaSearchArgs(this.Keywords);
            clone.Copy(this);
            return clone;
        }
    }
}
