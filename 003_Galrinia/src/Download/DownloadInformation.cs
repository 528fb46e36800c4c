/*
 * Holds three counters for downloads: how many there are, the disk space they need and the disk
 * space they use. Each setter stores its value through the base type's SetValue with the property
 * name, and Reset puts all three back to zero.
 */
using Galrinia.Utilities;
using static Galrinia.Utilities.UIHelper;

namespace Galrinia.Download
{
    public class DownloadInformation : ImplementNotifyPropertyChanged
    {
        public long NumberOfDownloads
        {
            get { return _numberOfDownloads; }
            set { SetValue<long>("NumberOfDownloads", ref _numberOfDownloads, value); }
        }

        public long RequiredDiskSpace
        {
            get { return _requiredDiskSpace; }
            set { SetValue<long>("RequiredDiskSpace", ref _requiredDiskSpace, value); }
        }

        public long UsedDiskSpace
        {
            get { return _usedDiskSpace; }
            set { SetValue<long>("UsedDiskSpace", ref _usedDiskSpace, value); }
        }

        /// <summary>
        /// Each assignment below goes through its property setter rather than the field, so a reset
        /// passes through SetValue once per property.
        /// </summary>
        public void Reset()
        {
            NumberOfDownloads = 0;
            RequiredDiskSpace = 0;
            UsedDiskSpace = 0;
        }

        private long _numberOfDownloads;
        private long _requiredDiskSpace;
        private long _usedDiskSpace;
    }
}
