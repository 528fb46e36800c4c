/*
 * Models one tag filter category for data binding: its TagList, the chosen KeyTitle, and a
 * dictionary of selected tag keys indexed by category key. Choosing a tag writes its key into that
 * dictionary under this category's Key. Tags reads another category's entry from the same
 * dictionary to pick a dependent tag list from TagMaps, and falls back to the plain list.
 */
using Galrinia.WebInterface;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Galrinia.UI
{
    public class TagDirectory : INotifyPropertyChanged
    {
        public delegate void SelectionChanged(TagDirectory dir);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The underscore-named members are public auto-properties and are therefore serialized by
        /// Json.NET, while the computed members are marked JsonIgnore.
        /// </summary>
        public TagList _list { set; get; }

        public KeyTitle _selected { set; get; }

        public string Key { set; get; }

        public Dictionary<string, string> _binding { set; get; }

        public MediaTagRequestResult _allTags { set; get; }

        /// <summary>
        /// Nothing is initialised here, so Title, Selected and Tags throw until _list is assigned.
        /// </summary>
        public TagDirectory() { }

        public TagDirectory(string key, TagList tags, Dictionary<string, string> binding, MediaTagRequestResult allTags)
        {
            _list = tags;
            this.Key = string.Copy(key);
            _binding = binding;
            // The binding must already hold an entry for key or the indexer throws. Select keeps
            // that choice if it names a tag in the list, otherwise falls back to the first tag,
            // and writes the result back into the binding.
            Select(_binding[this.Key]);
            _allTags = allTags;
        }

        [JsonIgnore]
        public string Title
        {
            get { return _list.type_title; }
        }

        [JsonIgnore]
        public KeyTitle Selected
        {
            get
            {
                // The first read with nothing selected picks the first tag and records it in the
                // binding without raising change events; an empty list throws here.
                if (_selected == null)
                {
                    _selected = _list.list[0];
                    UpdateBinding();
                }
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    this._selected = value;
                    UpdateBinding();

                    NotifyPropertyChanged("Selected");
                    NotifyPropertyChanged("SelectedKey");
                    NotifyPropertyChanged("SelectedTitle");
                }
            }
        }

        [JsonIgnore]
        public string SelectedKey
        {
            get { return this.Selected.key; }
        }

        [JsonIgnore]
        public string SelectedTitle
        {
            get { return this.Selected.title; }
        }

        [JsonIgnore]
        public List<KeyTitle> Tags
        {
            get { return GetSelectedTagsList(); }
        }

        /// <summary>
        /// Return bridged taglist
        /// </summary>
        /// <returns></returns>
        List<KeyTitle> GetSelectedTagsList()
        {
            if (this._list.TagMaps == null || !(this._list.TagMaps.Count > 0))
                return this._list.list;
            // Looks, in sort order, for another category whose tag keys are exactly the keys of
            // TagMaps. For example, if category area lists keys a and b and TagMaps holds a and b,
            // the tags mapped under area's bound key are returned. The first match wins, and that
            // category must have a binding entry.
            foreach (string ky in _allTags.data.sort)
            {
                if (ky != this.Key)
                {
                    TagList otherList = _allTags.data.Content[ky];
                    if (otherList.list.Count == this._list.TagMaps.Count)
                    {
                        bool keysMatch = true;
                        foreach (KeyTitle item in otherList.list)
                            if (!this._list.TagMaps.ContainsKey(item.key))
                            {
                                keysMatch = false;
                                break;
                            }
                        if (keysMatch)
                            return this._list.TagMaps[_binding[ky]].Tags;
                    }
                }
            }
            return this._list.list;
        }

        void UpdateBinding()
        {
            _binding[this.Key] = string.Copy(_selected.key);
        }

        public void Select(string key)
        {
            // A null or empty key, or one not in the list, selects the first tag.
            if (!string.IsNullOrEmpty(key))
                foreach (KeyTitle item in _list.list)
                    if (item.key == key)
                    {
                        Selected = item;
                        return;
                    }
            this.Selected = _list.list[0];
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps an unsubscribe between the test and the call from
            // causing a null invocation.
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return SelectedTitle;
        }
    }
}
