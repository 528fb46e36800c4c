/*
 * Holds the counters, timestamps, stream positions and server address gathered while a media
 * stream buffers and plays, for a buffering report. Position-like fields use -1 to mean not yet
 * known.
 */
namespace Galrinia.UI
{
    /// <summary>
    /// 缓冲报告使用的参数
    /// </summary>
    class BufferingArgus
    {
        //解码器buffering是否成功
        public bool IsBufferingOk = false;
        //总的卡时长
        public int TotalStuckDuration = 0;
        //开始播放时从流中获取的pos
        public int StartPlayPosition = 0;
        //结束播放时从流中获取的pos
        public int EndPlayPosition = 0;
        //卡的次数
        public int StuckTimes = 0;
        //开始播放毫秒数
        public int StartPlayDateTime=0;
        //播放结束戳
        public int EndPlayDateTime = 0;
        //开始卡顿时间戳
        public int StartStuckDateTime = 0;
        //结束卡顿时间戳
        public int EndStuckDateTime = 0;
        //当前流中获取的pos
        public int Position = -1;
        //缓冲时间
        public int BufferingDuration = -1;
        //下载的速率
        public int DownloadRate = -1;
        //上报使用的媒体服务器地址
        public string svrAddress = string.Empty;
        //最后下载时的position
        public int CurrentDownPosition = -1;
        //最后播放的position
        public int CurrentBufPosition = -1;
        //拖动开始时的position
        public int DragStartPosition = -1;
        //第一次buffer状态code
        public Report.FirstBuffering.BufferStatusCode FirstBuffingStatusCode = Report.FirstBuffering.BufferStatusCode.DefaultError;

        /// <summary>
        /// 进行初始化操作
        /// </summary>
        public void Init()
        {
            // Init resets only the per-buffering fields to their unset values. The stuck counts
            // and durations, start and end positions, timestamps and svrAddress keep their values
            // across calls.
            IsBufferingOk = false;
            Position = -1;
            BufferingDuration = -1;
            DownloadRate = -1;
            CurrentDownPosition = -1;
            CurrentBufPosition = -1;
            DragStartPosition = -1;
            // The status starts over at DefaultError until a later buffering result replaces it.
            FirstBuffingStatusCode = Report.FirstBuffering.BufferStatusCode.DefaultError;
        }


    }
}
