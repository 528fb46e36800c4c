/*
 * Models one grid row for MediaListView: an item in Left, an optional second item in Right, or a
 * prompt text when it is the trailing message row. Each setter raises PropertyChanged with its
 * property name only when the value differs. This lets bound row templates update as slots fill or
 * a prompt is cleared.
 */
namespace Galrinia.Controls
{
    using System.ComponentModel;

    public class MediaListViewLineModel : INotifyPropertyChanged
    {
        private string _prompts;
        private MediaListViewItemModel _left;
        private MediaListViewItemModel _right;
        
        public string Prompts 
        {
            get
            {
                return _prompts;
            }
            set
            {
                // Strings compare by value here, so setting the same text again raises nothing;
                // the item slots compare by reference.
                if (_prompts != value)
                {
                    _prompts = value;
                    this.OnPropertyChanged("Prompts");
                }
            }
        }

        public MediaListViewItemModel Left
        {
            get
            {
                return _left;
            }
            set
            {
                if (_left != value)
                {
                    _left = value;
                    this.OnPropertyChanged("Left");
                }
            }
        }

        public MediaListViewItemModel Right
        {
            get
            {
                return _right;
            }
            set
            {
                if (_right != value)
                {
                    _right = value;
                    this.OnPropertyChanged("Right");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
