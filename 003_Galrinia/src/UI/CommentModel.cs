using Galrinia.Utilities;
using Galrinia.WebInterface;
using Galrinia.Contents;

namespace Galrinia.UI
{
    /// <summary>
    /// Holds the id, page size and content source for one comments list; InitializeComments builds
    /// a fresh one for every reload.
    /// </summary>
    public class CommentModel : UIHelper.ImplementNotifyPropertyChanged
    {
        /// <summary>
        /// Accessor to comment Id.
        /// </summary>
        private string _id;

        /// <summary>
        /// Accessor to comment counts in one page.
        /// </summary>
        private int _pageSize;

        /// <summary>
        /// Backing store of ContentSource;
        /// </summary>
        private CommentContentSource _contentSource;
        
        /// <summary>
        /// Get / set comment Id.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                // Raised through SetValue so bound views are told when the id changes.
                SetValue("Id", ref _id, value);
            }
        }

        /// <summary>
        /// Get / set comment count in one page.
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
            set 
            {
                SetValue("PageSize", ref _pageSize, value);
            }
        }

        /// <summary>
        /// Get / set media ContentSource registered.
        /// </summary>
        public CommentContentSource ContentSource
        {
            get { return _contentSource; }
            set { SetValue("ContentSource", ref _contentSource, value); }
        }
    }
}
