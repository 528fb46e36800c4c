/*
 * Builds a search-suggestion URL from an escaped hint, an optional id and a result count. The
 * count is kept as a string and copied like the other fields.
 */
using System;
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    public enum SuggestionRequestType
    {
        Guess,
        Hotwords,
    }

    [DataContract()]
    public class MediaSearchSuggestionArgs : RequestArgs
    {
        [DataMember]
        public string Hint { get; set; }

        [DataMember]
        public string SID { get; set; }

        [DataMember]
        public string RequestItems { get; set; }

        public MediaSearchSuggestionArgs(string hint, string sid = "", int items=8)
        {
            // A null hint throws ArgumentNullException. Otherwise "new show" is stored as
            // "new%20show".
            this.Hint = Uri.EscapeDataString(hint);
            this.SID = StringHelper.StringCopy(sid);
            // The default of 8 gives size=8 in the URL.
            this.RequestItems = items.ToString();
        }

        private static readonly string requestUrlTemplate =
            @"http://api.video.example/search/tip?cli={0}&ver={1}&key={2}&sid={3}&size={4}";

        public override string RequestUrl
        {
            get
            {
                return string.Format(requestUrlTemplate,
                                     this.Client, this.Version, this.Hint, this.SID, this.RequestItems);
            }
        }

        public override void Copy(object obj)
        {
            MediaSearchSuggestionArgs args = obj as MediaSearchSuggestionArgs;
            if ( args != null )
            {
                this.Hint = StringHelper.StringCopy(args.Hint);
                this.SID = StringHelper.StringCopy(args.SID);
                this.RequestItems = StringHelper.StringCopy(args.RequestItems);
                base.Copy(obj);
            }
        }

        public override object Clone()
        {
            // The constructor escapes the stored hint a second time, but Copy then overwrites Hint
            // with the stored value, so the double escaping does not remain.
            var clone = new MediaSearchSuggestionArgs(this.Hint);
            clone.Copy(this);
            return clone;
        }
    }
}
