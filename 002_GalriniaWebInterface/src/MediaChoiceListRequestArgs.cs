/*
 * Builds the URL for the src=media list, which needs only the inherited client and version.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MediaChoiceListRequestArgs : RequestArgs
    {
        #region JSON Serializable Properties
        #endregion

        private static readonly string requestUrlTemplate =
            @"http://api.video.example/?cli={0}&ver={1}&src=media";

        public override string RequestUrl
        {
            get
            {
                return string.Format(requestUrlTemplate, this.Client, this.Version);
            }
        }

        public override object Clone()
        {
            // There is no request-specific state, so the base Copy covers everything.
            MediaChoiceListRequestArgs clone = new MediaChoiceListRequestArgs();
            clone.Copy(this);
            return clone;
        }
    }
}
