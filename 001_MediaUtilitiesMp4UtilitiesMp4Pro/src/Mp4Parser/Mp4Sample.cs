using System;

namespace MediaUtilities.Mp4Utilities.Mp4Parser
{
    /// <summary> 一个采样: 大小, 在文件中的偏移, 时间戳和时长(100ns) </summary>
    public class Mp4Sample
    {
        public uint Count { get; set; }

        public long Offset { get; set; }

        public long Timestamp { get; set; }

        public long Duration { get; set; }
    }

    /// <summary> stts中一项: 采样数和它们的总时长 </summary>
    public class Mp4SampleTimeSpanEntry
    {
        public uint SampleCount { get; set; }

        public TimeSpan TotalDelta { get; set; }
    }
}
