/*
 * Declares delegates for the start and completion of content requests, enums for play or download
 * mode and for grid, list or custom styles, and the contract for a content source. A source
 * reports its length and home position, prepares, starts and cancels requests, converts data
 * objects, and raises property changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Galrinia.Download;
using Microsoft.Phone.Controls;
using Galrinia.Report;
using Galrinia.Utilities;

namespace Galrinia.Controls
{
    public delegate void BeginContentRequestHandler(object sender, ContentRequestArgs e);

    public delegate void ContentRequestCompleteHandler(object sender, ContentRequestCompletedArgs e);

    public enum EpisodePickerMode { PlayMode, DownloadMode }

    public enum EpisodePickerVisualStyle
    {
        GridStyle,
        ListStyle,
        CustomizedStyle
    }

    public interface IMediaListViewContentSource : INotifyPropertyChanged
    {
        /// <summary>
        /// RequestContent returns nothing, so results reach listeners only through this event.
        /// </summary>
        event ContentRequestCompleteHandler ContentRequestComplete;

        int Length { get; }

        int HomePosition { get; }

        void PrepareRequest(ContentRequestArgs e, PrepareContentRequestResult result);

        void RequestContent(ContentRequestArgs e);

        void CancelRequest();

        object Convert(object dataSource);
    }

    public enum MediaListViewVisualStyle
    {
        GridStyle,
        ListStyle,
        CustomizedStyle
    }
}
