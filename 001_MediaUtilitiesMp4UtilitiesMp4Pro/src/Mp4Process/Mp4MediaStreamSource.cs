/*
 * Plays an MP4 file while it is still being downloaded, acting as a platform MediaStreamSource
 * over a temporary isolated-storage file. The host receives RequestMoreData with the next byte
 * range, downloads that range and hands it back through ApendStream, which appends it to the temp
 * file, updates PlayRangeList and asks for the following range. Once the moov box is present,
 * OpenMediaAsync parses the track tables into per-sample lists of offset, size and time.
 * GetSampleAsync then reads samples from the temp file, and waits or buffers when a sample's bytes
 * have not arrived. Seeks snap to a video key sample and compute the file offset where downloading
 * should resume. _streamLock guards the temp file and range list, _sampleIndexLock guards the
 * sample indices, and Dispose deletes the temp file unless a newer instance took it over.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Threading;
using System.Text;
using Object = System.Object;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using System.Threading;
using Microsoft.Phone.Info;
using MediaUtilities.Mp4Utilities.Mp4Parser;


namespace MediaUtilities.Mp4Utilities.Mp4Process
{
    public class Mp4MediaStreamSource : MediaStreamSource, IDisposable
    {
        /// <summary>
        /// Three-byte start-code prefix. It is written before the SPS, the PPS and every NAL unit,
        /// both in the video CodecPrivateData and in each video sample, in place of the length
        /// prefixes the file stores.
        /// </summary>
        private static readonly byte[] startCode = new[]
                              {
                                  (byte) 0x00,
                                  (byte) 0x00,
                                  (byte) 0x01
                              };

        /// <summary> 临时文件名 </summary>
        private const string _tempFilePath = "_tmp_playback_storage_file";

        /// <summary> 播放的MP4文件流 </summary>
        private IsolatedStorageFileStream mediaStream;

        /// <summary> 媒体文件总大小 </summary>
        public readonly long TotalFileSize;

        /// <summary>
        /// Size in bytes of the first range the constructor requests (204800 = 200 KiB). Because it
        /// is static, changing it affects every instance created afterwards.
        /// </summary>
        public static long FirstRequestSize = 204800;

        public ManualResetEvent PlayEndEvent = new ManualResetEvent(false);

        #region "public properties"

        /// <summary>
        /// Movie length, computed in OpenMediaAsync from the mvhd box. SeekAsync compares positions
        /// against it, and the CurrentPosition setter clamps to it.
        /// </summary>
        public TimeSpan TotalTime { get; set; }

        //当前播放位置
        private readonly PositionLock _positionLock = new PositionLock();
        /// <summary>
        /// Private marker type whose only instance serves as the monitor for _currentPosition.
        /// </summary>
        private class PositionLock { };

        #endregion

        #region "event requestmoredata"

        /// <summary>
        /// Event data for RequestMoreData, carrying the range the host should download next. The
        /// object passed is PlayRangeList.NextRequestRange itself, not a copy, so later changes to
        /// that range are visible through it.
        /// </summary>
        public class RequestMoreDataEventArgs : EventArgs
        {
            public RequestMoreDataEventArgs(RangeInfo range)
            {
                RequesRange = range;
            }

            public RangeInfo RequesRange { get; private set; }
        }

        // 请求更多下载数据(执行过程中无法停止)
        public event EventHandler<RequestMoreDataEventArgs> RequestMoreData;

        #endregion

        #region "当前文档加载状态信息"

        /// <summary>
        /// Cleared by the transfer constructor, so disposing the older instance leaves the temp
        /// file in place for the new owner.
        /// </summary>
        private bool _needDeleteFileWhenDisposing = true;

        private class StreamLock { };
        /// <summary>
        /// Guards the position and contents of mediaStream and the state of PlayRangeList while
        /// data is appended, ranges are checked, samples are read or a seek is applied.
        /// </summary>
        private StreamLock _streamLock = new StreamLock();

        private class SampleLock { };
        /// <summary>
        /// Guards videoSampleIndex, audioSampleIndex and the buffering queues across GetSampleAsync
        /// and SeekAsync.
        /// </summary>
        private SampleLock _sampleIndexLock = new SampleLock();

        private RangeInfo _playFileRange = new RangeInfo();
        #endregion

        #region "当前文件信息"

        // 视频音频轨
        private TrackInfo _videoTrack = new TrackInfo();

        private TrackInfo _audioTrack = new TrackInfo();
        /// <summary> 音频样本 </summary>
        private List<Mp4Sample> audioSamples;

        /// <summary> 音频样本时间信息 </summary>
        private List<Mp4SampleTimeSpanEntry> _audioSamplesTimeSpanEntry;

        /// <summary> 音频 流描述 </summary>
        private MediaStreamDescription audioStreamDescription;

        /// <summary> 视频样本 </summary>
        private List<Mp4Sample> videoSamples;

        /// <summary> 视频样本时间信息 </summary>
        private List<Mp4SampleTimeSpanEntry> _videoSamplesTimeSpanEntry;

        /// <summary> 视频 流描述 </summary>
        private MediaStreamDescription videoStreamDescription;

        /// <summary> MP4文件类 </summary>
        private Mp4File _mp4File;

        /// <summary> 当前音频样本 </summary>
        private int audioSampleIndex;

        /// <summary> 当前视频样本 </summary>
        private int videoSampleIndex;

        #endregion

        #region "缓冲/预读 动作相关变量"

        /// <summary>
        /// Set initially and by every seek, so the next GetSampleAsync fills the buffer from the
        /// current indices before it returns a sample.
        /// </summary>
        private bool _needBuffer = true;

        // 是否处于缓冲状态
        private bool _isInBuffering;
        /// <summary>
        /// True while BufferSample still has video samples to read. While it is true,
        /// GetVideoSample reads from the file instead of dequeuing, which is how BufferSample fills
        /// the queue through that same method.
        /// </summary>
        private bool _isBufferingVideo;
        /// <summary>
        /// Audio counterpart of _isBufferingVideo, read the same way by GetAudioSample.
        /// </summary>
        private bool _isBufferingAudio;

        // 缓冲好的视频
        private Queue<MediaStreamSample> _videoBuffer = new Queue<MediaStreamSample>();

        // 缓冲好的音频
        private Queue<MediaStreamSample> _audioBuffer = new Queue<MediaStreamSample>();

        private class BufferLock { };

        /// <summary>
        /// Monitor for _stopBuffering, shared by StopBuffering and WaitToCanReadSample.
        /// </summary>
        private readonly BufferLock _bufferLock = new BufferLock();

        // 缓冲进度的通知
        public event Action<double> BufferingReport;

        // 取消缓冲
        private bool _stopBuffering;

        #endregion

        #region "标记 是否已经释放和异常"

        /// <summary>
        /// Set by Dispose. ApendStream checks it under _streamLock, so data arriving after disposal
        /// is dropped.
        /// </summary>
        private bool _isDisposed;

        // 是否出错
        private bool _isError;

        #endregion

        #region "Seek seektime 当前播放位置"

        // Seek的目的位置
        private long _seekToOffset;

        //当前播放时间
        private TimeSpan _currentPosition;

        // 重新获取一批新的数据
        public long _nextRequestSize = 204800;

        /// <summary>
        /// False until the first seek. The first seek is not flagged as manual, and each later seek
        /// sets PlayRangeList.IsManualSeek.
        /// </summary>
        public bool firstSeeked = false;

        #endregion

        #region "获得下一个下载请求的数据给WebRequset"

        /// <summary>
        /// 传送时需要一起复制
        /// </summary>
        public FileList PlayRangeList = new FileList();

        /// <summary>
        /// Set by Sleep and cleared by WakeUp. While it is true, the sample getters return empty
        /// samples and WaitToCanReadSample stops waiting.
        /// </summary>
        public bool MediaStoped = false;

        /// <summary>
        /// When set, the next wait for missing data throws NeedBufferException even if playback has
        /// not reached the last delivered frame. The flag is cleared when that happens.
        /// </summary>
        public bool IsStucked = false;

        /// <summary>
        /// True while a range is still outstanding, meaning the next request range has a nonzero
        /// size. NotifyToRequestMoreData raises its event only in that case.
        /// </summary>
        private bool _needRequestMoreData
        {
            get
            {
                return PlayRangeList.NextRequestRange.VitualSize > 0;
            }
        }

        /// <summary>
        /// Size of the pending request range, or zero when nothing more is to be requested.
        /// </summary>
        public long GetNextRequestRangeSize()
        {
            return PlayRangeList.NextRequestRange.VitualSize;
        }

        /// <summary>
        /// Resets the size of the pending request to _nextRequestSize without changing its offset.
        /// </summary>
        public void SetNextRequestRangeSize()
        {
            PlayRangeList.NextRequestRange.VitualSize = _nextRequestSize;
        }

        /// <summary>
        /// Frame width and height attributes, filled in OpenMediaAsync. The same dictionary
        /// instance is passed to every MediaStreamSample.
        /// </summary>
        private Dictionary<MediaSampleAttributeKeys, string> sampleAttributes = new Dictionary<MediaSampleAttributeKeys, string>();
        #endregion

        #region "ctor MSS"
        /// <summary>
        /// Starts with a request for the first FirstRequestSize bytes of the file and one empty
        /// download space at index 0, which ApendStream fills. FileMode.Create truncates any temp
        /// file left by an earlier run, so the temp file starts empty and its length equals the
        /// bytes appended to it.
        /// </summary>
        public Mp4MediaStreamSource(long fileSize)
        {
            TotalFileSize = fileSize;
            PlayRangeList.NextRequestRange = new RangeInfo(0, FirstRequestSize);
            PlayRangeList.Filesize = TotalFileSize;
            PlayRangeList.AddList(new RangeInfo());
            PlayRangeList.CurrentDownloadSpaceIndex = 0;
            using (IsolatedStorageFile storeForApplication = IsolatedStorageFile.GetUserStoreForApplication())
            {
                mediaStream = storeForApplication.OpenFile(_tempFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            }
        }
        /// <summary>
        /// Takes over a running download from another instance. The range list, the open temp file
        /// and the event subscribers move here and are nulled on the source, and the source no
        /// longer deletes the file on Dispose. The file is rewound so that OpenMediaAsync on this
        /// instance parses from the start again. Parsed tracks, sample indices and the error flag
        /// are not carried over.
        /// </summary>
        public Mp4MediaStreamSource(Mp4MediaStreamSource source)
        {
            this.TotalFileSize = source.TotalFileSize;

            this.PlayRangeList = source.PlayRangeList;
            source.PlayRangeList = null;


            this.mediaStream = source.mediaStream;
            this.mediaStream.Position = 0;
            source.mediaStream = null;
            // 在原来的类型中禁止释放
            source._needDeleteFileWhenDisposing = false;


            this.RequestMoreData = source.RequestMoreData;
            source.RequestMoreData = null;
            this.BufferingReport = source.BufferingReport;
            source.BufferingReport = null;

            this.IsSleep = source.IsSleep;

            this.MediaStoped = source.MediaStoped;

        }

        #endregion

        #region "发送数据请求，获取下一负轮数据"

        /// <summary>
        /// Raises RequestMoreData only while a nonzero range is pending. The handler is copied
        /// first, so a concurrent unsubscribe cannot null it between the check and the call.
        /// </summary>
        private void NotifyToRequestMoreData()
        {
            if (_needRequestMoreData)
            {
                var handler = RequestMoreData;
                if (handler != null)
                {
                    handler(this, new RequestMoreDataEventArgs(PlayRangeList.NextRequestRange));
                }
            }
        }

        #endregion

        /// <summary> 注入下载后的内存流 </summary>
        public void ApendStream(Stream stream)
        {
            // Once an error has occurred, every later append is dropped silently.
            if (_isError)
            {
                return;
            }
            lock (_streamLock)
            {
                if (_isDisposed)
                {
                    return;
                }
                // The chunk must be exactly the requested size, because the space bookkeeping
                // below adds the requested size. Any other length throws.
                if (stream.Length != PlayRangeList.NextRequestRange.VitualSize)
                {
                    throw new Exception();
                }
                // Appending moves the file position that sample reads use, so the position is
                // saved here and restored after the copy.
                var positon = mediaStream.Position;
                //添加数据到流末尾，然后复原当前流指针位置
                mediaStream.Position = mediaStream.Seek(0, SeekOrigin.End);
                stream.Position = 0;
                //添加数据到流末尾
                stream.CopyTo(mediaStream);
                //复原当前流指针位置
                mediaStream.Position = positon;
                //计算当前缓冲区中已下载的数据总量 实际长度等于流长度减去片断起始偏移
                var currentDownloadSpaceOffset = PlayRangeList.Spaces[PlayRangeList.CurrentDownloadSpaceIndex].RealOffset;
                // RealSize counts the bytes of this space that are actually in the temp file,
                // which is the file length minus where the space starts. VitualSize grows by the
                // requested size. Example: a space starting at 0 after two 204800-byte chunks has
                // RealSize 409600.
                PlayRangeList.Spaces[PlayRangeList.CurrentDownloadSpaceIndex].RealSize = mediaStream.Length - currentDownloadSpaceOffset;
                PlayRangeList.Spaces[PlayRangeList.CurrentDownloadSpaceIndex].VitualSize += PlayRangeList.NextRequestRange.VitualSize;
                // The next range is planned and announced before the seek flags are cleared, so
                // the planning still sees the seek offset.
                ComputeAndRequestMoreData(_seekToOffset);
                if (PlayRangeList.HasSeeked)
                {
                    // Once PlayRangeList reports that the seek was handled, the offset and flags
                    // reset so later requests continue sequentially.
                    _seekToOffset = 0;
                    PlayRangeList.IsManualSeek = false;
                    PlayRangeList.HasSeeked = false;
                }
            }

        }
        #region "计算下一个range，并请求数据"
        /// <summary>
        /// Asks PlayRangeList for the next range, taking into account the seek offset and the
        /// current temp file length. A zero-size result means the current space cannot grow
        /// further. In that case adjacent spaces are merged, and if GetUnfinishDownLoadIndex finds
        /// a space that is still incomplete, the request continues from that space's end in a new,
        /// empty space. That new space becomes the download target.
        /// </summary>
        private void ComputeAndRequestMoreData(long seekoffset)
        {
            var range = PlayRangeList.GetNextRequestRange(_seekToOffset, _nextRequestSize, mediaStream.Length);
            if (range.VitualSize == 0)
            {
                PlayRangeList.MarkJoinedRange();
                int index = PlayRangeList.GetUnfinishDownLoadIndex(TotalFileSize);
                if (index >= 0)
                {
                    PlayRangeList.NextRequestRange.VitualOffset = PlayRangeList.Spaces[index].VitualEndPosition;
                    PlayRangeList.NextRequestRange.VitualSize = PlayRangeList.GetNextRequestSize(PlayRangeList.NextRequestRange.VitualOffset, _nextRequestSize);
                    // The new space's bytes will be appended after everything already in the temp
                    // file. Its real offset is therefore the current file length, while its
                    // virtual offset is its place in the MP4.
                    range.RealOffset = mediaStream.Length;
                    range.VitualOffset = PlayRangeList.NextRequestRange.VitualOffset;
                    range.RealSize = 0;
                    range.VitualSize = 0;
                    PlayRangeList.Spaces.Add(range);
                    PlayRangeList.CurrentDownloadSpaceIndex = PlayRangeList.Spaces.Count - 1;
                }
            }

            // 通知请求新数据
            NotifyToRequestMoreData();
        }
        #endregion
        #region "moov box need length"
        /// <summary>
        /// Walks the top-level boxes from the start of the stream to find how many bytes are needed
        /// to hold the whole moov box. Each box header is a 32-bit size followed by a type, and a
        /// size of 1 means a 64-bit size follows. Example: ftyp of size 24, then moov of size 5000.
        /// After skipping ftyp the position is 24. Reading the moov header leaves it at 32 with
        /// readLength 8, so length = 32 - 8 + 5000 = 5024.
        /// </summary>
        public static bool GetMovieHeadInfoNeedLength(System.IO.Stream stream, out long length)
        {
            length = -1;
            if (stream.Length < 0)
            {
                return false;
            }

            stream.Position = 0;
            Mp4Stream inputStream = new Mp4Stream(stream);
            ulong currentLegnth = 0;
            UInt32 boxType = 0;
            int readLength = 0;
            try
            {


                while (true)
                {
                    readLength = 0;
                    currentLegnth = inputStream.ReadUInt32();
                    readLength += 4;

                    boxType = inputStream.ReadUInt32();
                    readLength += 4;

                    if (currentLegnth == 1)
                    {
                        currentLegnth = inputStream.ReadUInt64();
                        readLength += 8;
                    }

                    // 找到moov
                    if (boxType == Mp4BoxType.MOOV || inputStream.Length - inputStream.Position < (long)currentLegnth - readLength)
                    {
                        break;
                    }

                    // 后移
                    inputStream.Position += (long)currentLegnth - readLength;
                }
            }
            catch (Exception)
            {
                // A read past the end of the data lands here, so a truncated header yields false
                // rather than a length.
                return false;
            }

            if (boxType == Mp4BoxType.MOOV)
            {
                // The position is just past the moov header. Subtracting the header size gives the
                // box's start, and adding its full size gives its end.
                length = inputStream.Position - readLength + (long)currentLegnth;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 解析头部信息并初始化播放所需的StreamDescription
        /// </summary>
        /// <remarks>客户端播放器不知道所播放视频的大小，为了避免加载整个文件才开始播放，我们让播放器一开始就请求文件中的movie box（包括sample的描述文件），然后立即获取播放器开始播放</remarks>
        protected override void OpenMediaAsync()
        {
            // Filled with the audio track's mdhd time scale. It is used as the sample rate only
            // when no esds descriptor is found.
            int samplesPerSec = 0;
            Mp4MvhdBox mvhd = null;
            lock (_streamLock)
            {
                var inputStream = new Mp4Stream(mediaStream);
                try
                {
                    //打开moov box
                    _mp4File = new Mp4File(inputStream);
                    mvhd = ParseMp4MovieHeadInfo(ref samplesPerSec);
                    if (_audioTrack.stsdBox == null)
                        throw new MediaStreamExcepction("没有音频轨");
                }
                catch (Exception ex)
                {
                    // On failure the error is reported to the pipeline and
                    // ReportOpenMediaCompleted is never called. A file without an audio track
                    // counts as a failure.
                    MediaError(ex.Message);
                    return;
                }
            }

            #region "音频描述信息"

            #region "MP4a"

            // The audio format is passed as CodecPrivateData through ToHexString. Channels and
            // sample rate come from the esds decoder-specific info when it is present; otherwise
            // the format uses stereo at the mdhd rate.
            var audioFormat = new WaveFormatExtensible();
            audioFormat.FormatTag = 0xff;
            audioFormat.BlockAlign = 4;
            // 其他参数使用默认值(左右声道，16bit)
            audioFormat.BitsPerSample = 16;
            // 根据 mp4a box里帮的esds计算
            var mp4aBox = _audioTrack.stsdBox.Entries.SingleOrDefault(box => box is Mp4Mp4aSampleEntry) as Mp4Mp4aSampleEntry;
            if (mp4aBox == null || mp4aBox.Esds == null)
            {
                audioFormat.Channels = 2;
                audioFormat.SamplesPerSec = samplesPerSec;
            }

            else
            {

                audioFormat.Channels = mp4aBox.Esds.EsDescriptor.DecoderConfigDescriptor.DecoderSpecificInfoDescriptor.ChannelConfiguration;
                audioFormat.SamplesPerSec = mp4aBox.Esds.EsDescriptor.DecoderConfigDescriptor.DecoderSpecificInfoDescriptor.SamplingFrequency;
            }
            // Example: 44100 Hz, 2 channels and 16 bits give 44100 * 2 * 16 / 8 = 176400 bytes per
            // second.
            audioFormat.AverageBytesPerSecond = audioFormat.SamplesPerSec * audioFormat.Channels * audioFormat.BitsPerSample / 8;
            audioFormat.Size = 0;

            string audioCodecPrivateData = audioFormat.ToHexString();

            //音频视频的Attributes
            int videoWidth = 800;
            int videoHeigth = 480;
            // Only on devices whose name contains this model string are the track's real
            // dimensions used; every other device gets the fixed 800 by 480. The tkhd width and
            // height are 16.16 fixed point, so shifting right by 16 keeps the integer part
            // (0x02800000 >> 16 = 640).
            if (DeviceStatus.DeviceName.ToUpper().Contains("LG-E900"))
            {
                videoWidth = (int)_videoTrack.tkhdBox.Width >> 16;
                videoHeigth = (int)_videoTrack.tkhdBox.Height >> 16;
            }

            sampleAttributes[MediaSampleAttributeKeys.FrameWidth] = videoWidth.ToString();
            sampleAttributes[MediaSampleAttributeKeys.FrameHeight] = videoHeigth.ToString();

            var audioDict = new Dictionary<MediaStreamAttributeKeys, string>();
            audioDict[MediaStreamAttributeKeys.CodecPrivateData] = audioCodecPrivateData;

            audioStreamDescription = new MediaStreamDescription(MediaStreamType.Audio, audioDict);

            #endregion

            #endregion

            #region "H264"                      
            var attributes = new Dictionary<MediaStreamAttributeKeys, string>();
            // Only the first SPS and the first PPS are used. CodecPrivateData becomes the
            // uppercase hex of start code, SPS, start code, PPS, the same bytes GetVideoSample
            // prepends to sample 0.
            var seqParams = _videoTrack.avccBox.SequenceParameters[0];
            var ppsParams = _videoTrack.avccBox.PictureParameters[0];

            StringBuilder strb = new StringBuilder();
            MemoryStream streamb = new MemoryStream();
            streamb.Write(startCode, 0, startCode.Length);
            streamb.Write(seqParams, 0, seqParams.Length);
            streamb.Write(startCode, 0, startCode.Length);
            streamb.Write(ppsParams, 0, ppsParams.Length);
            byte[] head = new byte[streamb.Length];
            streamb.Position = 0;
            streamb.Read(head, 0, head.Length);
            foreach (var code in head)
            {
                strb.Append(code.ToString("X2"));
            }

            attributes[MediaStreamAttributeKeys.CodecPrivateData] = strb.ToString();      //通过配置设置视频信息  
            attributes[MediaStreamAttributeKeys.VideoFourCC] = "H264";
            attributes[MediaStreamAttributeKeys.Width] = videoWidth.ToString();
            attributes[MediaStreamAttributeKeys.Height] = videoHeigth.ToString();

            //视频流描述
            videoStreamDescription = new MediaStreamDescription(MediaStreamType.Video, attributes);
            #endregion
            #region "global params"
            var initialMediaStreamAttributes = new Dictionary<MediaSourceAttributesKeys, string>();

            #region "duration"
            // mvhd Duration is in time-scale units, e.g. 90000 / 600 = 150 seconds. The platform's
            // Duration attribute takes the value in 100-nanosecond ticks.
            TotalTime = TimeSpan.FromSeconds(mvhd.Duration / mvhd.TimeScale);
            initialMediaStreamAttributes[MediaSourceAttributesKeys.Duration] = TotalTime.Ticks.ToString(CultureInfo.InvariantCulture);     //视频信息头
            initialMediaStreamAttributes[MediaSourceAttributesKeys.CanSeek] = true.ToString();
            #endregion
            // 音频视频流
            var mediaStreamDescriptions = new List<MediaStreamDescription>();
            mediaStreamDescriptions.Add(audioStreamDescription);
            mediaStreamDescriptions.Add(videoStreamDescription);

            // 100 ms of buffering. _bufferTimeLength reads the same property, so this value also
            // sets how far ahead BufferSample reads.
            AudioBufferLength = 100;
            #endregion
            //初始化等等
            ParseMp4SamplesInfo();

            // 通知解析信息完成，开始播放
            ReportOpenMediaCompleted(initialMediaStreamAttributes, mediaStreamDescriptions);
        }

        #region "解析头部信息"
        /// <summary>
        /// Classifies each track by its tkhd box. A track is kept if it has nonzero width and
        /// height or a nonzero volume; volume 0 means video and anything else means audio, and a
        /// later track of the same kind replaces an earlier one. For each kept track, the chain
        /// mdia, minf, stbl is followed down to the sample tables, and a missing level leaves the
        /// boxes below it null. The stts runs are then turned into per-run duration totals, which
        /// are used later to map times to sample indices.
        /// </summary>
        private Mp4MvhdBox ParseMp4MovieHeadInfo(ref int samplesPerSec)
        {
            Mp4MvhdBox mvhd = (Mp4MvhdBox)_mp4File.Movie.MoovBox.Children.SingleOrDefault(box => box is Mp4MvhdBox);
            List<Mp4TrakBox> trakBoxList = _mp4File.Movie.MoovBox.GetTrackBoxes();

            #region "分析视音频轨中的时间刻度和采样大小"

            foreach (Mp4TrakBox trakBox in trakBoxList)
            {
                Mp4TkhdBox tkhdBox = (Mp4TkhdBox)trakBox.Children.SingleOrDefault(box => box is Mp4TkhdBox);

                if (tkhdBox.Width != 0 && tkhdBox.Height != 0 || tkhdBox.Volume != 0)
                {
                    TrackInfo trackInfo = tkhdBox.Volume == 0 ? _videoTrack : _audioTrack;
                    trackInfo.tkhdBox = tkhdBox;
                    trackInfo.mdiaBox = (Mp4MdiaBox)trakBox.Children.SingleOrDefault(box => box is Mp4MdiaBox);
                    if (trackInfo.mdiaBox != null)
                    {
                        trackInfo.mdhdBox = (Mp4MdhdBox)trackInfo.mdiaBox.Children.SingleOrDefault(box => box is Mp4MdhdBox);
                        trackInfo.minfBox = (Mp4MinfBox)trackInfo.mdiaBox.Children.SingleOrDefault(box => box is Mp4MinfBox);
                        if (trackInfo.minfBox != null)
                        {
                            trackInfo.stblBox = (Mp4StblBox)trackInfo.minfBox.Children.SingleOrDefault(box => box is Mp4StblBox);
                            if (trackInfo.stblBox != null)
                            {
                                trackInfo.stsdBox = (Mp4StsdBox)trackInfo.stblBox.Children.SingleOrDefault(box => box is Mp4StsdBox);
                                if (trackInfo.stblBox != null)
                                {
                                    trackInfo.avc1Box = (Mp4Avc1SampleEntry)trackInfo.stsdBox.Entries.SingleOrDefault(
                                                     box => box is Mp4Avc1SampleEntry);
                                    if (trackInfo.avc1Box != null)
                                    {
                                        trackInfo.avccBox = (Mp4AvccBox)trackInfo.avc1Box.Children.SingleOrDefault(
                                                            box => box is Mp4AvccBox);
                                    }
                                }
                                trackInfo.sttsBox = (Mp4SttsBox)trackInfo.stblBox.Children.SingleOrDefault(
                                    box => box is Mp4SttsBox);
                                trackInfo.stscBox = (Mp4StscBox)trackInfo.stblBox.Children.SingleOrDefault(
                                    box => box is Mp4StscBox);
                                trackInfo.stszBox = (Mp4StszBox)trackInfo.stblBox.Children.SingleOrDefault(
                                    box => box is Mp4StszBox);
                                trackInfo.stcoBox = (Mp4StcoBox)trackInfo.stblBox.Children.SingleOrDefault(
                                    box => box is Mp4StcoBox);
                                trackInfo.stssBox = (Mp4StssBox)trackInfo.stblBox.Children.SingleOrDefault(
                                    box => box is Mp4StssBox);

                                // One entry per stts run, holding the run's total duration.
                                // Example: 250 samples of delta 512 at time scale 12800 give 250 *
                                // 512 / 12800 = 10 seconds.
                                var sampleTimeSpanEntrys = new List<Mp4SampleTimeSpanEntry>();
                                for (int j = 0; j < trackInfo.sttsBox.Entries.Count; j++)
                                {
                                    sampleTimeSpanEntrys.Add(new Mp4SampleTimeSpanEntry
                                    {
                                        SampleCount = trackInfo.sttsBox.Entries[j].SampleCount,
                                        TotalDelta = TimeSpan.FromSeconds((double)(trackInfo.sttsBox.Entries[j].SampleDelta * trackInfo.sttsBox.Entries[j].SampleCount)
                                        / trackInfo.mdhdBox.TimeScale)
                                    });
                                }

                                // 如果是音频轨,初始化音频所需的数据
                                if (tkhdBox.Volume != 0)
                                {
                                    // The audio track's time scale is passed back as the fallback
                                    // sample rate.
                                    samplesPerSec = (int)trackInfo.mdhdBox.TimeScale;
                                    _audioSamplesTimeSpanEntry = sampleTimeSpanEntrys;
                                    // These lists are only sized from stsz here;
                                    // ParseMp4SamplesInfo fills them later.
                                    this.audioSamples = new List<Mp4Sample>(trackInfo.stszBox.Entries.Count);
                                }
                                else
                                {
                                    // 视频轨
                                    _videoSamplesTimeSpanEntry = sampleTimeSpanEntrys;
                                    this.videoSamples = new List<Mp4Sample>(trackInfo.stszBox.Entries.Count);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            return mvhd;
        }

        #endregion

        #region "解析所有sample信息"

        /// <summary>
        /// Fills the video list, then the audio list, and hands references to both lists to
        /// PlayRangeList.
        /// </summary>
        private void ParseMp4SamplesInfo()
        {
            ParseVideoTrackSamplesInfo(_videoTrack);
            ParseAudioTrackSamplesInfo(_audioTrack);
        }

        /// <summary>
        /// 解析视频track的信息
        /// </summary>
        /// <param name="state"></param>
        private void ParseVideoTrackSamplesInfo(Object state)
        {
            var trackInfo = state as TrackInfo;
            ParseTrackSamplesInfo(trackInfo, videoSamples);
            PlayRangeList.videoSamples = videoSamples;
        }

        /// <summary>
        /// 解析音频track的信息
        /// </summary>
        /// <param name="state"></param>
        private void ParseAudioTrackSamplesInfo(Object state)
        {
            var trackInfo = state as TrackInfo;
            ParseTrackSamplesInfo(trackInfo, audioSamples);
            PlayRangeList.audioSamples = audioSamples;
        }

        /// <summary>
        /// Builds one Mp4Sample per stsz entry, holding its file offset, size, timestamp and
        /// duration, the last two in 100-nanosecond ticks. Times come from expanding stts. Offsets
        /// come from walking the chunks in stco order, where each chunk holds the sample count of
        /// its stsc run, and adding up sample sizes within each chunk. Nothing is added when stbl
        /// or mdhd is missing.
        /// </summary>
        private static void ParseTrackSamplesInfo(TrackInfo trackInfo, List<Mp4Sample> mp4Samples)
        {
            int countsum = 0;

            if (trackInfo.stblBox != null && trackInfo.mdhdBox != null)
            {
                Mp4SttsBox stts = trackInfo.sttsBox;   //记录了采样率信息
                Mp4StscBox stsc = trackInfo.stscBox;   //记录了每块（chunk）所用的采样总量
                Mp4StszBox stsz = trackInfo.stszBox;   //记录了每个sample（采样）的字节大小
                Mp4StcoBox stco = trackInfo.stcoBox;   //记录了每个块在文件中的索引(此处是位置）

                int sampleCount = stsz.Entries.Count; // 采样总量
                int chunkCount = stco.Entries.Count;  // 片断总量

                long currentSampleOffset = 0;
                long currentTicks = 0;

                //预先分析出各个采样的时间和时长
                var timeEntries = new List<long>(sampleCount);
                var durationEntries = new List<long>(sampleCount);
                //stts 采样间隔统计表
                for (int i = 0; i < stts.Entries.Count && timeEntries.Count < sampleCount; i++)
                {
                    for (int j = 0; j < stts.Entries[i].SampleCount && timeEntries.Count < sampleCount; j++)
                    {
                        timeEntries.Add(TimeSpan.FromSeconds((double) currentTicks / trackInfo.mdhdBox.TimeScale).Ticks);
                        durationEntries.Add(TimeSpan.FromSeconds((double)(stts.Entries[i].SampleDelta) / trackInfo.mdhdBox.TimeScale).Ticks);
                        currentTicks += stts.Entries[i].SampleDelta;
                    }
                }
                //stsc 片段采样统表 按顺序排列 总共有sampleCount个采样
                stsc.Entries.Sort((s1, s2) => (int)(s1.FirstChunk - s2.FirstChunk));
                int currentStscEntryIndex = 0;
                //遍历记录了位置的chunk
                for (int i = 0; i < chunkCount; i++)
                {
                    Mp4StscEntry currentStsc = stsc.Entries[currentStscEntryIndex];
                    currentSampleOffset = stco.Entries[i];

                    //这片采样里，有这些基础信息
                    for (int j = 0; j < currentStsc.SamplesPerChunk; j++)
                    {
                        // Chunk capacity beyond the sample counts of stsz or stts is ignored.
                        if (countsum >= sampleCount || countsum >= timeEntries.Count) break;
                        var sample = new Mp4Sample
                                         {
                                             Count = stsz.Entries[countsum],
                                             Offset = currentSampleOffset,
                                             Timestamp = timeEntries[countsum],
                                             Duration = durationEntries[countsum]
                                         };

                        mp4Samples.Add(sample);
                        // 下一个sample的偏移 = 当前offset+当前sample的大小
                        currentSampleOffset += stsz.Entries[countsum];
                        countsum += 1;
                    }
                    // FirstChunk is 1-based while i is 0-based, so i + 2 is the 1-based number of
                    // the next chunk. Example: runs {first chunk 1, 2 per chunk} and {first chunk
                    // 3, 1 per chunk}. Chunks 0 and 1 take 2 samples each; after chunk 1 the test
                    // 1 + 2 >= 3 switches runs, so chunk 2 takes 1 sample.
                    if (currentStscEntryIndex < stsc.Entries.Count - 1 && i + 2 >= stsc.Entries[currentStscEntryIndex + 1].FirstChunk)
                    {
                        currentStscEntryIndex += 1;
                    }
                }
            }
        }
        #endregion

        #region "缓冲SampleStream 提供样本GetSample"

        /// <summary>
        /// The buffer window equals AudioBufferLength in milliseconds, which is 100 after
        /// OpenMediaAsync.
        /// </summary>
        private TimeSpan _bufferTimeLength { get { return TimeSpan.FromMilliseconds(AudioBufferLength); } }

        /// <summary>获取下载片断结束位置所对应的MP4样本播放时间</summary>
        public TimeSpan GetCurrentDownloadPosition()
        {
            long currentDownloadPosition = 0;

            // The temp file length is compared directly with MP4 offsets. The result is the
            // timestamp of the first video sample at or past that length, or of the last sample
            // when every sample lies below it.
            currentDownloadPosition = mediaStream.Length;


            // 查找下载结束点位置对应的视频样本
            int videoIndex = 0;
            foreach (var videoSample in this.videoSamples)
            {
                if (videoSample.Offset >= currentDownloadPosition)
                {
                    break;
                }
                videoIndex++;
            }

            if (videoIndex >= this.videoSamples.Count)
            {
                videoIndex = this.videoSamples.Count - 1;
            }

            return TimeSpan.FromTicks(this.videoSamples[videoIndex].Timestamp);
        }


        /// <summary>获取下一样本</summary>
        protected override void GetSampleAsync(MediaStreamType mediaStreamType)
        {
            bool isLocked = false;

            // MediaStreamExcepction and BufferEndException end the request without reporting a
            // sample. Any other exception is reported as a media error.
            try
            {
                // Serialises sample delivery with SeekAsync, which resets the indices and
                // _needBuffer under the same lock.
                Monitor.Enter(_sampleIndexLock, ref isLocked);
                if (_needBuffer)
                {
                    // After open or a seek, the buffer is filled before the first sample is
                    // reported.
                    BufferSample(videoSampleIndex, audioSampleIndex);
                    _needBuffer = false;
                }

                GetSample(mediaStreamType);
            }
            catch (MediaStreamExcepction)
            {
            }
            catch (BufferEndException)
            {
            }
            catch (Exception ex)
            {
                MediaError(ex.Message);
            }
            finally
            {
                if (isLocked)
                {
                    Monitor.Exit(_sampleIndexLock);
                }
            }
        }


        /// <summary>
        /// Each call consumes the current index of the requested type. If that sample's data is
        /// missing and playback has caught up, WaitToCanReadSample throws NeedBufferException. The
        /// increment is then undone, the buffer is filled from that point, and the request is
        /// retried, taking the sample from the newly filled queue when it is not empty.
        /// </summary>
        private void GetSample(MediaStreamType mediaStreamType)
        {
            try
            {
                // After disposal, or once a transfer constructor has taken the stream, requests
                // return without reporting a sample.
                if (mediaStream == null)
                {
                    return;
                }
                MediaStreamSample msSamples = null;

                if (mediaStreamType == MediaStreamType.Audio)
                {
                    msSamples = GetAudioSample(audioSampleIndex++);
                }
                else if (mediaStreamType == MediaStreamType.Video)
                {
                    msSamples = GetVideoSample(videoSampleIndex++);
                }
                ReportGetSampleCompleted(msSamples);
            }
            catch (NeedBufferException)
            {
                if (mediaStreamType == MediaStreamType.Audio)
                {
                    audioSampleIndex--;
                }
                else if (mediaStreamType == MediaStreamType.Video)
                {
                    videoSampleIndex--;
                }
                BufferSample(videoSampleIndex, audioSampleIndex);
                GetSample(mediaStreamType);
            }
        }

        /// <summary>缓冲一段时间的数据</summary>
        private void BufferSample(int currentVideoIndex, int currentAudioIndex)
        {
            // While this is set, WaitToCanReadSample waits for missing data instead of throwing
            // NeedBufferException. Buffering therefore blocks until the samples arrive, Sleep is
            // called or StopBuffering is called.
            _isInBuffering = true;

            // The target indices are the samples at the current timestamps plus the buffer window,
            // clamped to the last sample. No key-sample snapping applies here.
            var videoEndTime = TimeSpan.FromTicks(videoSamples[currentVideoIndex].Timestamp) + _bufferTimeLength;
            var audioEndTime = TimeSpan.FromTicks(audioSamples[currentAudioIndex].Timestamp) + _bufferTimeLength;
            int videoIndex = GetPositionSampleIndex(videoEndTime, this._videoSamplesTimeSpanEntry, _videoTrack.stssBox, false);
            videoIndex = Math.Min(videoIndex, videoSamples.Count - 1);
            int audioIndex = GetPositionSampleIndex(audioEndTime, this._audioSamplesTimeSpanEntry, _audioTrack.stssBox, false);
            audioIndex = Math.Min(audioIndex, audioSamples.Count - 1);
            //缓冲区开始为空
            _videoBuffer.Clear();
            _audioBuffer.Clear();
            // Example: from video index 10 with target 13, samples 10, 11 and 12 are queued, and
            // video progress goes 1/3, 2/3, 1. The reported progress is the lower of the video and
            // audio values, and a side with nothing to buffer counts as 1.
            int videoBufferIndex = currentVideoIndex;
            int audioBufferIndex = currentAudioIndex;

            double bufferVideoProgress = 1;
            double bufferAudioProgress = 1;
            _isBufferingVideo = videoIndex > videoBufferIndex;
            _isBufferingAudio = audioIndex > audioBufferIndex;
            bool needStartReport = true;
            // Samples are queued in index order. Because videoSampleIndex and audioSampleIndex are
            // not advanced here, the following GetSample calls dequeue the queued samples one per
            // index.
            while (_isBufferingVideo || _isBufferingAudio)
            {
                if (needStartReport)
                {
                    // Zero progress is reported once to both the pipeline and BufferingReport
                    // before the first read, and only when there is something to buffer.
                    ReportGetSampleProgress(0);
                    OnBufferingReport(0);
                    Thread.Sleep(0);
                    needStartReport = false;
                }
                #region "buffering video Sample"
                if (_isBufferingVideo)
                {
                    _videoBuffer.Enqueue(GetVideoSample(videoBufferIndex++));
                    _isBufferingVideo = videoIndex > videoBufferIndex;

                    //缓冲进度=已缓冲的长度/总共要缓冲的长度
                    bufferVideoProgress = (double)_videoBuffer.Count / (videoIndex - currentVideoIndex);
                }
                #endregion
                #region "buffering audio sample"
                if (_isBufferingAudio)
                {
                    _audioBuffer.Enqueue(GetAudioSample(audioBufferIndex++));
                    _isBufferingAudio = audioIndex > audioBufferIndex;

                    //缓冲进度=已缓冲的长度/总共要缓冲的长度
                    bufferAudioProgress = (double)_audioBuffer.Count / (audioIndex - currentAudioIndex);
                }

                #endregion

                double progress = Math.Min(bufferVideoProgress, bufferAudioProgress);

                ReportGetSampleProgress(progress);
                OnBufferingReport(progress);
                Thread.Sleep(0);
            }

            _isInBuffering = false;
        }
        private void OnBufferingReport(double progress)
        {
            // Reads the event's delegate atomically and raises it asynchronously on the UI
            // dispatcher, so handlers run on the UI thread without blocking the buffering loop.
            Action<double> handler = Interlocked.CompareExchange(ref BufferingReport, null, null);
            if (handler != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(progress));
            }
        }
        /// <summary> 获取下一音频样本 </summary>
        private MediaStreamSample GetAudioSample(int index)
        {
            // Past the last sample, or while stopped, a sample with a null stream is returned,
            // which the platform takes as the end of that stream.
            if (index >= audioSamples.Count || MediaStoped)
            {
                return new MediaStreamSample(audioStreamDescription, null, 0, 0, 0, sampleAttributes);
            }
            try
            {
                // Outside buffering, queued samples are served before anything is read from the
                // file. The queue was filled from this same index onward, so its head stands for
                // index.
                if (_audioBuffer.Count > 0 && !this._isBufferingAudio)
                {
                    return _audioBuffer.Dequeue();
                }
                Mp4Sample sampleInfo = audioSamples[index];

                // Polls once a second until the sample's bytes are in the downloaded ranges. Sleep
                // during the wait ends it, and an empty sample is returned instead.
                WaitToCanReadSample(sampleInfo);
                if(MediaStoped)
                    return new MediaStreamSample(audioStreamDescription, null, 0, 0, 0, sampleAttributes);

                MemoryStream ms;

                lock (_streamLock)
                {
                    // Sample offsets are positions in the MP4. Subtracting the current play
                    // space's MidOffset gives the read position in the temp file.
                    long position = sampleInfo.Offset - PlayRangeList.Spaces[PlayRangeList.CurrentPlaySpaceIndex].MidOffset;
                    mediaStream.Seek(position, SeekOrigin.Begin);

                    BinaryReader reader = new BinaryReader(mediaStream);
                    // Reads exactly the sample's size; the audio data is passed on unchanged.
                    ms = new MemoryStream(reader.ReadBytes((int)(sampleInfo.Count)));
                }

                return new MediaStreamSample(audioStreamDescription, ms, 0, ms.Length,
                                                        sampleInfo.Timestamp, sampleInfo.Duration, sampleAttributes);
            }
            catch(MediaStreamExcepction)
            {
                return new MediaStreamSample(audioStreamDescription, null, 0, 0, 0, sampleAttributes);
            }
        }

        /// <summary> 获取下一视频样本 </summary>
        private MediaStreamSample GetVideoSample(int index)
        {
            if (index >= videoSamples.Count || MediaStoped)
            {
                return new MediaStreamSample(videoStreamDescription, null, 0, 0, 0, sampleAttributes);
            }
            try
            {
                if (this._videoBuffer.Count > 0 && !_isBufferingVideo)
                {
                    return _videoBuffer.Dequeue();
                }
                Mp4Sample sampleInfo = videoSamples[index];

                //播放第一个IFFrame的时候 需要头信息
                MemoryStream ms = new MemoryStream();

                // Sample 0 carries the SPS and PPS ahead of its frame data.
                if (index == 0)
                {
                    var seqParams = _videoTrack.avccBox.SequenceParameters[0];
                    var ppsParams = _videoTrack.avccBox.PictureParameters[0];

                    ms.Write(startCode, 0, startCode.Length);
                    ms.Write(seqParams, 0, seqParams.Length);
                    ms.Write(startCode, 0, startCode.Length);
                    ms.Write(ppsParams, 0, ppsParams.Length);
                }

                WaitToCanReadSample(sampleInfo);
                if (MediaStoped)
                    return new MediaStreamSample(videoStreamDescription, null, 0, 0, 0, sampleAttributes);
                lock (_streamLock)
                {
                    long position = sampleInfo.Offset - PlayRangeList.Spaces[PlayRangeList.CurrentPlaySpaceIndex].MidOffset;
                    mediaStream.Seek(position, SeekOrigin.Begin);
                    //视频数据流 根标识是 1.内嵌了视频的头信息 2.H264规定的数据头0x 00 00 00 01
                    long frameLength = sampleInfo.Count;
                    BinaryReader reader =
                        new BinaryReader(mediaStream);
                    byte[] buffer;

                    // Each NAL unit in the sample is stored after a 4-byte length, which goes
                    // through OldSkool.swaplong before use and is replaced in the output by the
                    // start code. Example: a 30-byte sample holding NAL units of 10 and 12 bytes
                    // leaves 30 - 14 = 16 bytes, then 0, and yields two prefixed units. A length
                    // larger than what remains stops the conversion and keeps what was already
                    // written.
                    while (frameLength > 4)
                    {
                        ulong NALlength = reader.ReadUInt32();
                        NALlength = OldSkool.swaplong(NALlength);
                        if (NALlength > (ulong)(frameLength - 4))
                        {
                            break;
                        }
                        ms.Write(startCode, 0, startCode.Length);
                        buffer = reader.ReadBytes((int)(NALlength));
                        ms.Write(buffer, 0, buffer.Length);
                        frameLength -= 4 + (long)NALlength;
                    }
                }
                return new MediaStreamSample(videoStreamDescription, ms, 0, ms.Length,sampleInfo.Timestamp, sampleInfo.Duration, sampleAttributes);
            }
            catch (MediaStreamExcepction)
            {
                return new MediaStreamSample(videoStreamDescription, null, 0, 0, 0, sampleAttributes);
            }
        }

        /// <summary>停止一个可以进行的缓冲</summary>
        public void StopBuffering()
        {
            // Once this is set, any wait for missing data throws BufferEndException, which ends
            // the current request without a sample. No code here resets it.
            lock (_bufferLock)
            {
                _stopBuffering = true;
            }
        }

        /// <summary>
        /// 等待一段数据可以录入
        /// </summary>
        /// <param name="sample">需要查找的样本</param>
        private void WaitToCanReadSample(Mp4Sample sample)
        {
            // Loops until PlayRangeList reports that the sample's byte range has been downloaded,
            // checking once per second. While the data is missing and neither buffering nor a stop
            // is in progress, it throws NeedBufferException if CurrentPosition has reached the
            // previous video sample's timestamp or IsStucked is set. The loop also ends when the
            // source is stopped, and after an error IsError throws MediaStreamExcepction.
            bool sampleInRanges = false;
            var offset = sample.Offset;
            var count = sample.Count;
            do
            {
                Monitor.Enter(_streamLock);
                {
                    //加锁为了防止在查询的过程中，流数据发生变动
                    sampleInRanges = PlayRangeList.CheckSampleInRanges(offset, count);
                }
                Monitor.Exit(_streamLock);

                // Keeps the index usable for the timestamp lookup below after the last video
                // sample has been taken.
                if (videoSampleIndex >= videoSamples.Count)
                {
                    videoSampleIndex = videoSamples.Count - 1;
                }

                // 数据不足的情况
                if (sampleInRanges == false)
                {
                    if (!_isInBuffering && !MediaStoped)
                    {
                        if ((CurrentPosition.Ticks >= videoSamples[Math.Max(videoSampleIndex - 1, 0)].Timestamp) || IsStucked)
                        {
                            IsStucked = false;
                            throw new NeedBufferException();
                        }
                    }
                    lock (_bufferLock)
                    {
                        if (_stopBuffering)
                        {
                            throw new BufferEndException();
                        }
                    }
                    Thread.Sleep(1000);
                }
            } while (!sampleInRanges && (IsError() == false && !MediaStoped));
        }
        #endregion

        #region "按指定时间位置跳转"
        /// <summary>
        /// The target comes from CurrentPosition, not from the seekToTime argument, so
        /// CurrentPosition must hold the target when the platform calls this. seekToTime is then
        /// overwritten with the position actually reached.
        /// </summary>
        protected override void SeekAsync(long seekToTime)
        {
            // Seek的值必须小于总值

            lock (_sampleIndexLock)
            lock (_streamLock)
            {
                // Within the movie, the indices snap to a key frame, the download offset is
                // recomputed and buffering is forced; the reported time is that key frame's
                // timestamp. At or past the end, the indices move past the last samples so further
                // requests return end-of-stream samples. A negative position changes nothing, and
                // seekToTime is reported as it was passed.
                if (this.CurrentPosition >= TimeSpan.FromMilliseconds(0) && this.CurrentPosition < TotalTime)
                {
                    lock (_sampleIndexLock)
                    {
                        _seekToOffset = ComputeSeekOffsetAndSampleIndex(this.CurrentPosition);
                        _needBuffer = true;
                        if (firstSeeked)
                        {
                            PlayRangeList.IsManualSeek = true;
                        }
                        else
                        {
                            firstSeeked = true;
                        }
                    }
                    seekToTime = CurrentPosition.Ticks;
                }
                else if (this.CurrentPosition >= TotalTime)
                {
                    this.videoSampleIndex = videoSamples.Count; //乐观估计
                    this.audioSampleIndex = audioSamples.Count;
                    // Points the download offset at the end of the file.
                    _seekToOffset = this.TotalFileSize;
                    this.CurrentPosition = TotalTime;
                    seekToTime = TotalTime.Ticks;
                }
            }

            // 通知偏移完成
            ReportSeekCompleted(seekToTime);
        }
        #endregion

        /// <summary>计算Seek To指定时间的偏移量，并相应的偏移sample的相关偏移</summary>
        private long ComputeSeekOffsetAndSampleIndex(TimeSpan position)
        {
            //计算
            this.videoSampleIndex = GetPositionSampleIndex(position, this._videoSamplesTimeSpanEntry, _videoTrack.stssBox, true);
            // The video index is snapped back to a key sample first, and the position moves to
            // that sample's time, so audio starts from the same moment. Example: a target of 5 s
            // maps to video sample 125, which snaps to key sample 120 at 4.8 s; audio is then
            // located at 4.8 s.
            CurrentPosition = TimeSpan.FromTicks(videoSamples[this.videoSampleIndex].Timestamp);
            this.audioSampleIndex = GetPositionSampleIndex(CurrentPosition, this._audioSamplesTimeSpanEntry, _audioTrack.stssBox, true);
            // Downloading resumes from whichever of the two samples comes first in the file, so
            // data for both tracks is covered.
            return Math.Min(videoSamples[this.videoSampleIndex].Offset, audioSamples[this.audioSampleIndex].Offset);
        }
        /// <summary>根据播放时间位置计算出当前sample的偏移量</summary>
        private int GetPositionSampleIndex(TimeSpan position, List<Mp4SampleTimeSpanEntry> entrys, Mp4StssBox stss, bool needSearchKeySample = true)
        {
            // Walks the stts runs, subtracting each run's total duration until the position falls
            // inside a run, then interpolates linearly within it. Example: runs {100 samples, 4 s}
            // and {50 samples, 2 s} with position 5 s give 100 + floor(1 / 2 * 50) = 125. A
            // position beyond all runs yields the total sample count, which BufferSample clamps.
            uint sampleOffset = 0;
            TimeSpan currentSampleTime = position;

            //定位postion所在的范围(相同时长样本节点) 计算当前所在的样本偏移
            foreach (var entry in entrys)
            {
                if (currentSampleTime < entry.TotalDelta)
                {
                    sampleOffset = sampleOffset + (uint)Math.Floor((double)currentSampleTime.Ticks / entry.TotalDelta.Ticks * entry.SampleCount);
                    break;
                }
                sampleOffset += entry.SampleCount;
                currentSampleTime -= entry.TotalDelta;
            }


            // stss holds 1-based key sample numbers in ascending order. The index moves back to
            // the last key sample at or before it, or forward to the first key sample when it
            // comes before all of them. Example: stss {1, 61, 121} and index 125 (number 126) give
            // 120. A track without stss keeps the computed index.
            if (needSearchKeySample && stss != null)
            {
                // 暂定继续向前
                for (int i = 0; i < stss.Entries.Count; i++)
                {
                    if ((sampleOffset + 1) == stss.Entries[i])
                    {
                        break;
                    }
                    else if (i == stss.Entries.Count - 1 || (sampleOffset + 1) < stss.Entries[i + 1])
                    {
                        sampleOffset = stss.Entries[i] - 1;
                        break;
                    }
                }
            }
            return (int)sampleOffset;
        }
        #region "IDisposable 释放资源"
        /// <summary>
        /// Sleep and WakeUp set this together with MediaStoped, and the transfer constructor copies
        /// it.
        /// </summary>
        public bool IsSleep { get; private set; }
        public void Sleep()
        {
            IsSleep = true;
            MediaStoped = true;
        }
        /// <summary>
        /// Resumes playback and immediately raises RequestMoreData again for any range still
        /// pending.
        /// </summary>
        public void WakeUp()
        {
            MediaStoped = false;
            IsSleep = false;
            NotifyToRequestMoreData();
        }

        /// <summary>释放对象</summary>
        public void Dispose()
        {
            // Closes the temp file and deletes it, unless ownership moved to another instance
            // through the transfer constructor. The body runs only once, and the finalizer also
            // calls this method.
            if (!_isDisposed)
            {
                if (mediaStream != null)
                {
                    mediaStream.Close();
                    mediaStream = null;
                }
                if (_needDeleteFileWhenDisposing)
                {
                    using (IsolatedStorageFile storeForApplication = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storeForApplication.FileExists(_tempFilePath))
                        {
                            storeForApplication.DeleteFile(_tempFilePath);
                        }
                    }
                }
                _isDisposed = true;
                GC.SuppressFinalize(this);
            }
        }
        ~Mp4MediaStreamSource()
        {
            Dispose();
        }
        #endregion

        #region "关闭媒体"
        /// <summary>
        /// Does nothing; the temp file is released only by Dispose.
        /// </summary>
        protected override void CloseMedia()
        {
        }
        #endregion

        #region "error"
        /// <summary>
        /// Never returns true. After an error it throws MediaStreamExcepction, which the sample
        /// getters turn into an end-of-stream sample.
        /// </summary>
        private bool IsError()
        {
            if (_isError)
            {
                throw new MediaStreamExcepction("发生错误"); ;
            }
            return false;
        }
        /// <summary>
        /// Reports the failure through the platform's ErrorOccurred, then sets the flag that makes
        /// ApendStream drop data and ends any sample wait.
        /// </summary>
        public void MediaError(string message)
        {
            ErrorOccurred(message);
            _isError = true;
        }
        #endregion


        #region "没用到初始化为空"
        /// <summary>
        /// Stream switching and diagnostics are not supported; these overrides do nothing.
        /// </summary>
        protected override void SwitchMediaStreamAsync(MediaStreamDescription mediaStreamDescription)
        {
        }

        protected override void GetDiagnosticAsync(MediaStreamSourceDiagnosticKind diagnosticKind)
        {
        }

        #endregion
        /// <summary>
        /// Thrown by WaitToCanReadSample when playback has caught up with the downloaded data.
        /// GetSample catches it, buffers and retries.
        /// </summary>
        private class NeedBufferException : Exception { }
        /// <summary>
        /// Thrown after StopBuffering. GetSampleAsync swallows it, so the request gets no sample.
        /// </summary>
        private class BufferEndException : Exception { }
        /// <summary>
        /// Carries parse or playback failures. GetAudioSample and GetVideoSample turn it into an
        /// empty sample, and GetSampleAsync swallows it.
        /// </summary>
        private class MediaStreamExcepction : Exception
        {
            public MediaStreamExcepction(String message) : base(message) { }
        }
        #region "当前的样本sample的播放时间位置读写委托"
        /// <summary>
        /// Playback position shared between the host and the seek logic. The setter clamps values
        /// above TotalTime, so 200 s on a 150 s movie is stored as 150 s. Both accessors take
        /// _positionLock, so reads and writes of the TimeSpan do not interleave.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_positionLock, ref lockTaken);
                    if (value > TotalTime)
                    {
                        _currentPosition = TotalTime;
                    }
                    else
                    {
                        _currentPosition = value;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_positionLock);
                    }
                }
            }
            get
            {
                TimeSpan localCurrentPosition;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_positionLock, ref lockTaken);
                    localCurrentPosition = _currentPosition;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_positionLock);
                    }
                }
                return localCurrentPosition;
            }
        }
        #endregion


        #region "TrackInfo AvccInfo"
        /// <summary>
        /// Boxes of one track, collected by ParseMp4MovieHeadInfo. Any of them stays null when the
        /// file lacks it, and avc1Box and avccBox are only set for a track with an avc1 sample
        /// entry.
        /// </summary>
        private class TrackInfo
        {
            public Mp4TkhdBox tkhdBox;
            public Mp4MdiaBox mdiaBox;
            public Mp4MdhdBox mdhdBox;
            public Mp4MinfBox minfBox;
            public Mp4StblBox stblBox;
            public Mp4StsdBox stsdBox;
            public Mp4Avc1SampleEntry avc1Box;
            public Mp4AvccBox avccBox;
            public Mp4SttsBox sttsBox;
            public Mp4StscBox stscBox;
            public Mp4StszBox stszBox;
            public Mp4StcoBox stcoBox;
            public Mp4StssBox stssBox;
        }
        #endregion
    }
}
