/*
 * Holds the filter and paging fields shared by the media list requests. Each subclass builds its
 * URL from its own subset of these fields, but Copy duplicates all of them and then the inherited
 * base fields.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract]
    public abstract class MediaListRequestArgs : RequestArgs
    {
        #region JSON Serializable Properties
        [DataMember]
        public string MediaType { get;set;}

        [DataMember]
        public string OrderBy { get; set; }

        [DataMember]
        public int Page { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string Region { get; set; }

        [DataMember]
        public string RDate { get; set; }

        [DataMember]
        public string Karma { get; set; }

        [DataMember]
        public string Clarity { get; set; }

        [DataMember]
        public string HotRank { get; set; }

        [DataMember]
        public string UDate { get; set; }

        [DataMember]
        public int PageSize { get; set; }

        /// <summary>
        /// The micro-video URL uses this field and the channel URL does not, yet Copy carries it
        /// over for both.
        /// </summary>
        [DataMember]
        public string Date { get; set; }
        #endregion

        public override void Copy(object obj)
        {
            // An argument that is not a MediaListRequestArgs is ignored entirely, base fields
            // included.
            var args = obj as MediaListRequestArgs;
            if (args != null)
            {
                this.MediaType = StringHelper.StringCopy(args.MediaType);
                this.OrderBy = StringHelper.StringCopy(args.OrderBy);
                this.Category = StringHelper.StringCopy(args.Category);
                this.Region = StringHelper.StringCopy(args.Region);
                this.RDate = StringHelper.StringCopy(args.RDate);
                this.Karma = StringHelper.StringCopy(args.Karma);
                this.Clarity = StringHelper.StringCopy(args.Clarity);
                this.HotRank = StringHelper.StringCopy(args.HotRank);
                this.UDate = StringHelper.StringCopy(args.UDate);
                this.Date = StringHelper.StringCopy(args.Date);

                // The integer paging fields are assigned directly; only the string fields go
                // through StringHelper.StringCopy.
                this.Page = args.Page;
                this.PageSize = args.PageSize;
                // Copies the base fields inside the type check, so Client, Version and Device are
                // copied only from a matching source.
                base.Copy(obj);
            }
        }
    }
}
