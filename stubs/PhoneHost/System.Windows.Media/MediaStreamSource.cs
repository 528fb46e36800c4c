// Stand-in for Silverlight's System.Windows.Media.MediaStreamSource and the types it is described with.
// The media element's part is played by the caller: OpenMedia, RequestSample and Seek call the source's
// overrides, and what the source reports through the Report* methods and ErrorOccurred is kept for the caller.
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Media
{
    public abstract class MediaStreamSource
    {
        private MediaStreamSample _sample;
        private long _seekTime = -1;

        protected int AudioBufferLength { get; set; } = 1000;

        public IDictionary<MediaSourceAttributesKeys, string> MediaSourceAttributes { get; private set; }

        public IList<MediaStreamDescription> AvailableMediaStreams { get; private set; }

        public string Error { get; private set; }

        protected abstract void OpenMediaAsync();
        protected abstract void GetSampleAsync(MediaStreamType mediaStreamType);
        protected abstract void SeekAsync(long seekToTime);
        protected abstract void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription);
        protected abstract void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind);
        protected abstract void CloseMedia();

        public void OpenMedia()
        {
            OpenMediaAsync();
        }

        /// <summary>Asks for the next sample of a stream; returns the one reported during the call, or null.</summary>
        public MediaStreamSample RequestSample(MediaStreamType mediaStreamType)
        {
            _sample = null;
            GetSampleAsync(mediaStreamType);
            return _sample;
        }

        /// <summary>Seeks; returns the time (ticks) reported during the call, or -1.</summary>
        public long Seek(long seekToTime)
        {
            _seekTime = -1;
            SeekAsync(seekToTime);
            return _seekTime;
        }

        protected void ReportOpenMediaCompleted(IDictionary<MediaSourceAttributesKeys, string> mediaStreamAttributes,
                                                IEnumerable<MediaStreamDescription> availableMediaStreams)
        {
            MediaSourceAttributes = mediaStreamAttributes;
            AvailableMediaStreams = new List<MediaStreamDescription>(availableMediaStreams);
        }

        protected void ReportGetSampleCompleted(MediaStreamSample mediaStreamSample)
        {
            _sample = mediaStreamSample;
        }

        /// <summary>
        /// Buffering progress is dropped here; in Silverlight it is passed on to the media element
        /// as its buffering progress.
        /// </summary>
        protected void ReportGetSampleProgress(double bufferingProgress)
        {
        }

        protected void ReportSeekCompleted(long timeSeekedTo)
        {
            _seekTime = timeSeekedTo;
        }

        protected void ErrorOccurred(string errorDescription)
        {
            Error = errorDescription;
        }
    }

    public class MediaStreamDescription
    {
        public MediaStreamDescription(MediaStreamType type, IDictionary<MediaStreamAttributeKeys, string> mediaStreamAttributes)
        {
            Type = type;
            MediaAttributes = mediaStreamAttributes;
        }

        public MediaStreamType Type { get; private set; }

        public IDictionary<MediaStreamAttributeKeys, string> MediaAttributes { get; private set; }
    }

    public class MediaStreamSample
    {
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count,
                                 long timestamp, IDictionary<MediaSampleAttributeKeys, string> attributes)
            : this(mediaStreamDescription, stream, offset, count, timestamp, 0, attributes)
        {
        }

        /// <summary>
        /// Only the stream, count and timestamp are kept; the description, offset, duration and
        /// attributes, which Silverlight's MediaStreamSample keeps, are dropped, so a reader of
        /// Stream has no offset to start at.
        /// </summary>
        public MediaStreamSample(MediaStreamDescription mediaStreamDescription, Stream stream, long offset, long count,
                                 long timestamp, long duration, IDictionary<MediaSampleAttributeKeys, string> attributes)
        {
            Stream = stream;
            Count = count;
            Timestamp = timestamp;
        }

        public Stream Stream { get; private set; }
        public long Count { get; private set; }
        public long Timestamp { get; private set; }
    }

    public enum MediaStreamType
    {
        Audio,
        Video
    }

    public enum MediaStreamAttributeKeys
    {
        CodecPrivateData,
        VideoFourCC,
        Width,
        Height
    }

    public enum MediaSampleAttributeKeys
    {
        FrameWidth,
        FrameHeight
    }

    public enum MediaSourceAttributesKeys
    {
        CanSeek,
        Duration
    }

    /// <summary>
    /// Empty here, where Silverlight lists buffer-level kinds, so no diagnostic kind can be passed
    /// to GetDiagnosticAsync.
    /// </summary>
    public enum MediaStreamSourceDiagnosticKind
    {
    }
}
