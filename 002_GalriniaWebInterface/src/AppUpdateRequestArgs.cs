/*
 * Builds the query URL for an app update check from a user identifier, an OS version, an optional
 * channel and the client and version inherited from RequestArgs. Copy and Clone duplicate all of
 * these fields. The constructor sets only the three request-specific fields, because the base
 * constructor has already filled Client, Version and Device.
 */
using System;
using System.Runtime.Serialization;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    [DataContract]
    public class AppUpdateRequestArgs : RequestArgs 
    {
        public override string RequestUrl
        {
            // Placeholders map in order to uid, Version, ChannelID, Client and OSVersion. Values
            // go in unescaped, and a null one becomes an empty parameter.
            get { return string.Format(requestUrlTemplate, this.UserIdentifier, 
                                       this.Version, this.ChannelID, this.Client, this.OSVersion); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppUpdateRequestArgs"/> class.
        /// </summary>
        public AppUpdateRequestArgs(string uid, string osVersion, string channelID = "")
        {
            this.UserIdentifier = uid;
            this.OSVersion = osVersion;
            this.ChannelID = channelID;
        }

        [DataMember]
        public string UserIdentifier { get; set; }

        /// <summary>
        /// Reads and writes go straight through to the inherited Version, so both data members
        /// carry the same value.
        /// </summary>
        [DataMember]
        public string MyVersion
        {
            get
            {
                return this.Version;
            }
            set
            {
                this.Version = value;
            }
        }

        [DataMember]
        public string ChannelID { get; set; }

        [DataMember]
        public string OSVersion { get; set; }

        public override void Copy(object obj)
        {
            // This is a direct cast, so any argument that is not an AppUpdateRequestArgs throws
            // InvalidCastException.
            var args = (AppUpdateRequestArgs)obj;
            this.UserIdentifier = StringHelper.StringCopy(args.UserIdentifier);
            this.MyVersion = StringHelper.StringCopy(args.MyVersion);
            this.ChannelID = StringHelper.StringCopy(args.ChannelID);
            this.OSVersion = StringHelper.StringCopy(args.OSVersion);
            base.Copy(obj);
        }

        public override object Clone()
        {
            // The null constructor arguments do no harm, because Copy then overwrites every field
            // from this instance.
            var clone = new AppUpdateRequestArgs(null, null);
            clone.Copy(this);
            return clone;
        }

        private static readonly string requestUrlTemplate =
            @"http://update.video.example/update/check_winphone.php?uid={0}&v={1}&id={2}&client={3}&os_ver={4}";
    }
}
