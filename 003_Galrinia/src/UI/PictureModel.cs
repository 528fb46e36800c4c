/*
 * Holds the id, page size and picture content source that a picture view binds to. Each setter
 * goes through SetValue, which raises a change notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization.Json;
using Galrinia.Controls;
using Galrinia.WebInterface;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using Newtonsoft.Json;
using Galrinia.Utilities;
using static Galrinia.Utilities.UIHelper;
using Galrinia.Caches;
using Galrinia.Contents;


namespace Galrinia.UI
{
    public class PictureModel : ImplementNotifyPropertyChanged
    {
        private string _id;
        private int _pageSize;
        private PictureContentSource _contentSource;

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                // The property name is passed as a string literal, so renaming a property means
                // changing this literal too, or bound views stop being notified.
                SetValue("Id", ref _id, value);
            }
        }

        public int PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                SetValue("PageSize", ref _pageSize, value);
            }
        }

        public PictureContentSource ContentSource
        {
            get
            {
                return _contentSource;
            }
            set
            {
                SetValue("ContentSource", ref _contentSource, value);
            }
        }
    }
}
