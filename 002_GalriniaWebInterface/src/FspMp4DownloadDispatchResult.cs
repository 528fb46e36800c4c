/*
 * Data-contract result of an MP4 download dispatch, carrying an error message, a name/size
 * attribute block and candidate URLs; IsOK tightens the base success check with these fields.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Galrinia.WebInterface
{
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class FspMp4DownloadDispatchResult : RequestResult
    {
        [DataMember]
        public string errormsg { get; set; }

        [DataContract]
        public class Attribute
        {
            [DataMember]
            public string name { get; set; }
            [DataMember]
            public string size { get; set; }
        }

        [DataMember]
        public Attribute attr { get; set; }
        [DataMember]
        public List<string> urls { get; set; }

        public override bool IsOK
        {
            get
            {
                // True only if the base check passes, errormsg is null or empty and at least one
                // URL exists; an empty urls list gives false.
                return base.IsOK && string.IsNullOrEmpty(errormsg) && urls != null && urls.Count > 0;
            }
        }

    }
}
