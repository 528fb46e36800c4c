/*
 * Holds the search page's bindable state: the content source plus two suggestion lists filled from
 * the client's suggestion responses. UpdateSuggestion sends a request and records its arguments.
 * OnSuggestionCompleted uses the Hint of those recorded arguments to choose which list the
 * response replaces. Failed responses leave both lists as they were.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics.Contracts;
using Galrinia.WebInterface;
using Galrinia.Utilities;

namespace Galrinia.Contents
{
    /* 搜索页面数据
     */
    public class SearchPageData : UIHelper.ImplementNotifyPropertyChanged
    {
        public SearchPageData()
        {
            _client = new GalriniaClient();
            _client.SuggestionCompleted += OnSuggestionCompleted;
        }

        public ObservableCollection<SearchTipData> Suggestions
        {
            get
            {
                // Created on first read so bindings always get a collection, even before any
                // response arrives.
                if (_suggestions == null) _suggestions = new ObservableCollection<SearchTipData>();
                return _suggestions;
            }
        }

        public ObservableCollection<SearchTipData> TopKeywords
        {
            get
            {
                if (_topKeywords == null) _topKeywords = new ObservableCollection<SearchTipData>();
                return _topKeywords;
            }
        }

        public SearchContentSource ContentSource
        {
            get { return _contentSource; }
            set
            {
                // Change notification is raised only when a different reference is assigned.
                if (_contentSource != value)
                {
                    _contentSource = value;
                    NotifyPropertyChanged("ContentSource");
                }
            }
        }

        public void UpdateSuggestion(String keywords)
        {
            // The field is overwritten on each call, so a response is routed by the arguments of
            // the most recent call, not by the call that produced it.
            _suggestionArgs = new MediaSearchSuggestionArgs(keywords, "", 8);
            _client.FetchSearchSuggestion(_suggestionArgs);
        }

        public void CancelUpdate()
        {
            GalriniaClient.SafeIoCancel(_client);
        }

        private void OnSuggestionCompleted(GalriniaClient client, MediaSearchSuggestion result)
        {
            if (RequestResult.IsBadRequestResult(result))
            {
                return;
            }

            // An empty or null Hint fills TopKeywords, and anything else fills Suggestions. Each
            // list is cleared and refilled, so a response replaces the old entries rather than
            // adding to them.
            if (String.IsNullOrEmpty(_suggestionArgs.Hint))
            {
                TopKeywords.Clear();
                foreach (SearchTipData keyword in result.data)
                {
                    TopKeywords.Add(keyword);
                }
            }
            else
            {
                Suggestions.Clear();
                foreach (SearchTipData keyword in result.data)
                {
                    Suggestions.Add(keyword);
                }
            }
        }

        private GalriniaClient _client;
        private MediaSearchSuggestionArgs _suggestionArgs;
        private ObservableCollection<SearchTipData> _suggestions;
        private ObservableCollection<SearchTipData> _topKeywords;
        private SearchContentSource _contentSource;
    }
}
