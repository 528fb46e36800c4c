/*
 * Abstract base for tag list requests that adds the MediaType field shared by channel and
 * micro-video tag requests. Copy ignores an argument of any other type, base fields included.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract]
    public abstract class MediaTagRequestArgs : RequestArgs
    {
        #region JSON Serializable Properties
        [DataMember]
        public string MediaType { get; set;}
        #endregion

        public override void Copy(object obj)
        {
            MediaTagRequestArgs args = obj as MediaTagRequestArgs;
            if (args != null)
            {
                this.MediaType = StringHelper.StringCopy(args.MediaType);
                base.Copy(obj);
            }
        }
    }
}
