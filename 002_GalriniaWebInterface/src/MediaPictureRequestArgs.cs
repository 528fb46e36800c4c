/*
 * Builds a paged picture list URL for one id. The picture type is stored as a string that the
 * Pictype property converts to and from PicType. Copy and Clone duplicate the id, the paging
 * values and the type.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;
namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MediaPictureRequestArgs : RequestArgs
    {
        public MediaPictureRequestArgs(string id, int page = 1, int pagesize = 10)
        {
            // string.Copy throws ArgumentNullException for a null id.
            this.Id = string.Copy(id);
            this.Page = page;
            this.PageSize = pagesize;
        }
        /// <summary>
        /// Only the Pictype setter writes this field. The field therefore always holds "poster",
        /// "still" or "mediaall", and any other PicType value is stored as "mediaall".
        /// </summary>
        string _pictype = "mediaall";
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public int PageSize { get; set; }
        [DataMember]
        public PicType Pictype
        {
            get
            {
                switch (_pictype)
                {
                    case "poster":
                        return PicType.poster;
                    case "still":
                        return PicType.still;
                    default:
                        return PicType.mediaall;
                }

            }
            set {
                switch (value)
                {
                    case PicType.poster:
                        _pictype = "poster";
                        break;
                    case PicType.still:
                        _pictype="still";
                        break;
                    default:
                        _pictype="mediaall";
                        break;
                }
               
            
            }
        }
        [DataMember]
        public override string RequestUrl
        {
            get
            {
                // Placeholders take Client, Version, Page, PageSize, the enum name and Id in
                // order. For example, PicType.poster gives pictype=poster.
                return string.Format(requestUrlTemplate, this.Client, this.Version, this.Page, this.PageSize, Pictype.ToString(), this.Id);
            }
        }

        private static readonly string requestUrlTemplate =
              @"http://api.video.example/picture/?cli={0}&ver={1}&page={2}&pagesize={3}&pictype={4}&id={5}";
        public override void Copy(object obj)
        {
            var args = (MediaPictureRequestArgs)obj;
            this.Page = args.Page;
            this.PageSize = args.PageSize;
            // Assigning through the property stores one of the three type strings again.
            this.Pictype = args.Pictype;
            this.Id = StringHelper.StringCopy(args.Id);
            base.Copy(obj);
        }
        public override object Clone()
        {
            // Passing Id keeps the constructor's string.Copy from throwing, and Copy then
            // overwrites every field.
            var clone = new MediaPictureRequestArgs(this.Id, this.Page, this.PageSize);
            clone.Copy(this);
            return clone;
        }
    }
}
