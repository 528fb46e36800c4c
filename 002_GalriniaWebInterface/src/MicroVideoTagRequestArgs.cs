/*
 * Builds the tag-list URL for a micro-video type, which is held in the inherited MediaType and
 * sent as videotype.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MicroVideoTagRequestArgs : MediaTagRequestArgs
    {
        public MicroVideoTagRequestArgs(string type)
        {
            this.MediaType = type;
        }

        private static readonly string requestUrlTemplate =
            @"http://api.video.example/video/tags?cli={0}&ver={1}&videotype={2}";

        public override string RequestUrl
        {
            get
            {
                return string.Format(requestUrlTemplate, this.Client, this.Version, this.MediaType);
            }
        }

        public override object Clone()
        {
            // Copy then refreshes MediaType and the base fields from this instance.
            var clone = new MicroVideoTagRequestArgs(this.MediaType);
            clone.Copy(this);
            return clone;
        }
    }
}
