/*
 * Abstract base for the request types in this document. It seeds client, version and device from
 * UserAgent at construction and lets subclasses supply RequestUrl. It also defines the Copy and
 * Clone pattern: each Copy copies its own fields and calls base.Copy.
 */
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract]
    public abstract class RequestArgs
    {
        #region JSON Serializable Properties
        [DataMember]
        public string Client { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Device { get; set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestArgs"/> class.
        /// </summary>
        public RequestArgs()
        {
            this.Client = UserAgent.Client;
            this.Version = UserAgent.Version;
            this.Device = UserAgent.Device;
        }

        public virtual string RequestUrl
        {
            // Returns null unless a subclass overrides it, and ToString returns the same value.
            get { return null; }
        }

        public abstract object Clone();

        public virtual void Copy(object obj)
        {
            // This is a soft cast, so an argument that is not a RequestArgs leaves all three
            // fields unchanged.
            var args = obj as RequestArgs;
            if (args != null)
            {
                this.Client = StringHelper.StringCopy(args.Client);
                this.Version = StringHelper.StringCopy(args.Version);
                this.Device = StringHelper.StringCopy(args.Device);
            }
        }

        public override string ToString()
        {
            return RequestUrl;
        }
    }
}
