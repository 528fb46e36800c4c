/*
 * Builds the detail URL for a single media id, filling cli, ver and mid.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MediaDetailRequestArgs : RequestArgs
    {
        #region JSON Serializable Properties
        /// <summary>
        /// It has no DataMember attribute, so data-contract serialization leaves it out.
        /// </summary>
        public string MediaID { get; set; }
        #endregion

        public MediaDetailRequestArgs(string mediaID) {
            this.MediaID = mediaID;
        }

        private static readonly string requestUrlTemplate =
            @"http://api.video.example/media/?cli={0}&ver={1}&mid={2}";

        public override string RequestUrl
        {
            get
            {
                return string.Format(requestUrlTemplate, this.Client, this.Version, this.MediaID);
            }
        }

        public override void Copy(object obj)
        {
            // This is a soft cast, so an argument of another type leaves this instance unchanged,
            // base fields included.
            var args = obj as MediaDetailRequestArgs;
            if (args != null)
            {
                this.MediaID = StringHelper.StringCopy(args.MediaID);
                base.Copy(obj);
            }
        }

        public override object Clone()
        {
            var clone = new MediaDetailRequestArgs(this.MediaID);
            clone.Copy(this);
            return clone;
        }
    }
}
