/*
 * Builds the tag-list URL for a video channel and keeps the channel name in the inherited
 * MediaType, which the base Copy chain duplicates.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract()]
    public class ChannelTagRequestArgs : MediaTagRequestArgs
    {
        public ChannelTagRequestArgs(string channel) {
            this.MediaType = channel;
        }

        private static readonly string requestUrlTemplate =
            @"http://api.video.example/list/tags?cli={0}&ver={1}&type={2}";

        public override string RequestUrl
        {
            get
            {
                // Client, Version and MediaType fill cli, ver and type in that order, so MediaType
                // "tv" gives type=tv.
                return string.Format(requestUrlTemplate, this.Client, this.Version, this.MediaType);
            }
        }

        public override object Clone()
        {
            var clone = new ChannelTagRequestArgs(this.MediaType);
            clone.Copy(this);
            return clone;
        }
    }
}
