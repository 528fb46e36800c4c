/*
 * Holds one list entry's title, subtitle, rating and picture key, together with its Source object,
 * all as plain settable properties. ImageSource isn't stored; it is fetched from
 * ImagesManager.Instance by Picture on every read.
 */
namespace Galrinia.Controls
{
    using System.Windows.Resources;
    using Galrinia.Contents;
    using Galrinia.Caches;

    public class MediaListViewItemModel
    {
        public object Source
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Subtitle
        {
            get;
            set;
        }

        public string Rating
        {
            get;
            set;
        }

        public string Picture
        {
            get;
            set;
        }

        public System.Windows.Media.ImageSource ImageSource 
        {
            get { return ImagesManager.Instance.GetImage(this.Picture); }
        }
    }
}
