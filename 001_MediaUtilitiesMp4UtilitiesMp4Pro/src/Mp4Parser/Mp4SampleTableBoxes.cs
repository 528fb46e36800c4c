/*
 * Reads the sample tables of stbl into plain lists, each starting after the version word with an
 * entry count. stts gives runs of samples with equal duration, stsc gives samples per chunk from a
 * first chunk on, stsz gives each sample's size, stco gives each chunk's file offset, and stss
 * gives the key-frame sample numbers. Nothing here combines the tables; each box only holds its
 * own entries in file order.
 */
using System.Collections.Generic;

namespace MediaUtilities.Mp4Utilities.Mp4Parser
{
    /// <summary> stts: 采样时长表 </summary>
    public class Mp4SttsBox : Mp4Box
    {
        public List<Mp4SttsEntry> Entries = new List<Mp4SttsEntry>();

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            ReadVersion(stream);
            for (uint i = stream.ReadUInt32(); i > 0; i--)
            {
                // Each entry covers SampleCount consecutive samples, each lasting SampleDelta
                // units of the media time scale.
                Entries.Add(new Mp4SttsEntry { SampleCount = stream.ReadUInt32(), SampleDelta = stream.ReadUInt32() });
            }
        }
    }

    public class Mp4SttsEntry
    {
        public uint SampleCount { get; set; }

        public uint SampleDelta { get; set; }
    }

    /// <summary> stsc: 每块(chunk)的采样数 </summary>
    public class Mp4StscBox : Mp4Box
    {
        public List<Mp4StscEntry> Entries = new List<Mp4StscEntry>();

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            ReadVersion(stream);
            for (uint i = stream.ReadUInt32(); i > 0; i--)
            {
                Entries.Add(new Mp4StscEntry
                                {
                                    FirstChunk = stream.ReadUInt32(),
                                    SamplesPerChunk = stream.ReadUInt32(),
                                    SampleDescriptionIndex = stream.ReadUInt32()
                                });
            }
        }
    }

    public class Mp4StscEntry
    {
        /// <summary>
        /// Chunk numbers start at 1, and an entry holds until the next entry's FirstChunk.
        /// </summary>
        public uint FirstChunk { get; set; }

        public uint SamplesPerChunk { get; set; }

        public uint SampleDescriptionIndex { get; set; }
    }

    /// <summary> stsz: 每个采样的字节数(大小相同时展开成每个采样一项) </summary>
    public class Mp4StszBox : Mp4Box
    {
        public List<uint> Entries = new List<uint>();

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            ReadVersion(stream);
            uint sampleSize = stream.ReadUInt32();
            for (uint i = stream.ReadUInt32(); i > 0; i--)
            {
                // A nonzero sampleSize means no per-sample table follows, so the common size is
                // repeated count times without reading; e.g. size 512 with count 3 gives 512, 512,
                // 512.
                Entries.Add(sampleSize != 0 ? sampleSize : stream.ReadUInt32());
            }
        }
    }

    /// <summary> 表项为UInt32列表的box </summary>
    public class Mp4UInt32TableBox : Mp4Box
    {
        public List<uint> Entries = new List<uint>();

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            ReadVersion(stream);
            for (uint i = stream.ReadUInt32(); i > 0; i--)
            {
                Entries.Add(stream.ReadUInt32());
            }
        }
    }

    /// <summary> stco: 每块在文件中的偏移 </summary>
    public class Mp4StcoBox : Mp4UInt32TableBox
    {
    }

    /// <summary> stss: 关键帧的采样序号(从1开始) </summary>
    public class Mp4StssBox : Mp4UInt32TableBox
    {
    }
}
