// Stand-in for the phone's Microsoft.Devices.MediaHistory (the Music + Videos hub's history) and MediaHistoryItem:
// plain declarations, the hub is not there.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Devices
{
    public sealed class MediaHistoryItem
    {
        public MediaHistoryItem()
        {
            PlayerContext = new Dictionary<string, string>();
        }

        public Stream ImageStream { get; set; }

        public string Title { get; set; }

        public IDictionary<string, string> PlayerContext { get; private set; }
    }

    public sealed class MediaHistory
    {
        private static readonly MediaHistory _instance = new MediaHistory();

        public static MediaHistory Instance
        {
            get { return _instance; }
        }

        public void WriteRecentPlay(MediaHistoryItem item)
        {
        }
    }
}
