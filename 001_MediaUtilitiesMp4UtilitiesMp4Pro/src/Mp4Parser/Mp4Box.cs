/*
 * Parses the tree of MP4 boxes. Read takes the size and type header at the current position, and
 * Create picks the subclass for that type. That subclass's ReadBody then parses the body, and
 * container boxes call Read again for each child. Every box is bounded by an end position handed
 * down from its parent, and after ReadBody the stream is moved to the box's end, so a body that
 * reads too little or skips fields never shifts the next sibling. Full boxes start their body with
 * ReadVersion, whose result selects between the 32-bit and 64-bit field layouts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaUtilities.Mp4Utilities.Mp4Parser
{
    /// <summary> box基类: 未知类型的box只记下类型和大小 </summary>
    public class Mp4Box
    {
        public uint Type { get; private set; }

        public long Size { get; private set; }

        /// <summary> 在当前位置读一个box(不超过end), 读完后位置在box末尾 </summary>
        public static Mp4Box Read(Mp4Stream stream, long end)
        {
            long start = stream.Position;
            long size = stream.ReadUInt32();
            uint type = stream.ReadUInt32();
            // Size 1 means a 64-bit size follows the type, which makes the header 16 bytes instead
            // of 8.
            if (size == 1)
            {
                size = (long)stream.ReadUInt64();
            }
            else if (size == 0)
            {
                // Size 0 means the box runs to the limit given by the caller; for a top-level box
                // that limit is the end of the stream.
                size = end - start;
            }
            // The size must cover at least the header just read and stay inside end; e.g. with
            // start 100 and end 500, a 16-byte header needs a size from 16 to 400.
            if (size < stream.Position - start || size > end - start)
            {
                throw new InvalidDataException("Invalid MP4 box size");
            }
            Mp4Box box = Create(type);
            box.Type = type;
            box.Size = size;
            box.ReadBody(stream, start + size);
            stream.Position = start + size;
            return box;
        }

        private static Mp4Box Create(uint type)
        {
            switch (type)
            {
                case Mp4BoxType.MOOV: return new Mp4MoovBox();
                case Mp4BoxType.TRAK: return new Mp4TrakBox();
                case Mp4BoxType.MDIA: return new Mp4MdiaBox();
                case Mp4BoxType.MINF: return new Mp4MinfBox();
                case Mp4BoxType.STBL: return new Mp4StblBox();
                case Mp4BoxType.MVHD: return new Mp4MvhdBox();
                case Mp4BoxType.TKHD: return new Mp4TkhdBox();
                case Mp4BoxType.MDHD: return new Mp4MdhdBox();
                case Mp4BoxType.STSD: return new Mp4StsdBox();
                case Mp4BoxType.AVC1: return new Mp4Avc1SampleEntry();
                case Mp4BoxType.AVCC: return new Mp4AvccBox();
                case Mp4BoxType.MP4A: return new Mp4Mp4aSampleEntry();
                case Mp4BoxType.ESDS: return new Mp4EsdsBox();
                case Mp4BoxType.STTS: return new Mp4SttsBox();
                case Mp4BoxType.STSC: return new Mp4StscBox();
                case Mp4BoxType.STSZ: return new Mp4StszBox();
                case Mp4BoxType.STCO: return new Mp4StcoBox();
                case Mp4BoxType.STSS: return new Mp4StssBox();
                default: return new Mp4Box();
            }
        }

        protected virtual void ReadBody(Mp4Stream stream, long end)
        {
        }

        /// <summary> 读full box的version和flags, 返回version </summary>
        protected static int ReadVersion(Mp4Stream stream)
        {
            // The version is the high byte of the 32-bit version-and-flags word and the 24 flag
            // bits are dropped, e.g. 0x01000000 gives 1.
            return (int)(stream.ReadUInt32() >> 24);
        }
    }

    public class Mp4ContainerBox : Mp4Box
    {
        public List<Mp4Box> Children = new List<Mp4Box>();

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            // Fewer than 8 bytes cannot hold a box header, so such a tail is left unread and is
            // skipped by the position reset in Read.
            while (end - stream.Position >= 8)
            {
                Children.Add(Read(stream, end));
            }
        }
    }

    public class Mp4MoovBox : Mp4ContainerBox
    {
        public List<Mp4TrakBox> GetTrackBoxes()
        {
            return Children.OfType<Mp4TrakBox>().ToList();
        }
    }

    public class Mp4TrakBox : Mp4ContainerBox
    {
    }

    public class Mp4MdiaBox : Mp4ContainerBox
    {
    }

    public class Mp4MinfBox : Mp4ContainerBox
    {
    }

    public class Mp4StblBox : Mp4ContainerBox
    {
    }

    public class Mp4MvhdBox : Mp4Box
    {
        public uint TimeScale { get; private set; }

        public ulong Duration { get; private set; }

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            int version = ReadVersion(stream);
            // Version 1 has 64-bit creation and modification times (16 bytes), while version 0 has
            // 32-bit ones (8 bytes).
            stream.Position += version == 1 ? 16 : 8;
            TimeScale = stream.ReadUInt32();
            Duration = version == 1 ? stream.ReadUInt64() : stream.ReadUInt32();
        }
    }

    public class Mp4TkhdBox : Mp4Box
    {
        public ushort Volume { get; private set; }

        /// <summary> 16.16定点数 </summary>
        public uint Width { get; private set; }

        /// <summary> 16.16定点数 </summary>
        public uint Height { get; private set; }

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            int version = ReadVersion(stream);
            // Skips the times, track ID, reserved word and duration (32 bytes in version 1, 20 in
            // version 0), then 8 reserved bytes, the layer and the alternate group.
            stream.Position += (version == 1 ? 32 : 20) + 12;
            Volume = stream.ReadUInt16();
            // Skips 2 reserved bytes and the 36-byte transformation matrix.
            stream.Position += 2 + 36;
            Width = stream.ReadUInt32();
            Height = stream.ReadUInt32();
        }
    }

    public class Mp4MdhdBox : Mp4Box
    {
        public uint TimeScale { get; private set; }

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            int version = ReadVersion(stream);
            stream.Position += version == 1 ? 16 : 8;
            TimeScale = stream.ReadUInt32();
        }
    }
}
