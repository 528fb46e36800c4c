/*
 * Builds the URL for the src=focus image list from the inherited client and version alone. Clone
 * relies on the base Copy for both values.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract()]
    public class MediaFocusImageRequestArgs : RequestArgs
    {
        #region JSON Serializable Properties
        #endregion

        private static readonly string requestUrlTemplate =
            @"http://api.video.example/?cli={0}&ver={1}&src=focus";

        public override string RequestUrl
        {
            get
            {
                // For example, Client "c" and Version "1.0" produce "?cli=c&ver=1.0&src=focus".
                return string.Format(requestUrlTemplate, this.Client, this.Version);
            }
        }

        public override object Clone()
        {
            MediaFocusImageRequestArgs clone = new MediaFocusImageRequestArgs();
            clone.Copy(this);
            return clone;
        }

        
    }
}
