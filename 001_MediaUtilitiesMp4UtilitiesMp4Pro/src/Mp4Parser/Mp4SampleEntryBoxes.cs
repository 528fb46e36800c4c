/*
 * Reads the sample descriptions in stsd: an avc1 entry yields the H.264 SPS and PPS from its avcC
 * child, and an mp4a entry leads through esds to the AAC AudioSpecificConfig. The esds body is a
 * chain of descriptors, each with a tag byte and a variable-length size. FindDescriptor walks
 * sibling descriptors until it reaches the wanted tag and leaves the stream at its content, which
 * the next constructor parses within an end bound.
 */
using System.Collections.Generic;
using System.Linq;

namespace MediaUtilities.Mp4Utilities.Mp4Parser
{
    /// <summary> stsd: 采样描述(avc1, mp4a等) </summary>
    public class Mp4StsdBox : Mp4Box
    {
        public List<Mp4Box> Entries = new List<Mp4Box>();

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            ReadVersion(stream);
            // The entry count follows the version word, and each entry is a box of its own,
            // limited by the stsd end.
            for (uint i = stream.ReadUInt32(); i > 0; i--)
            {
                Entries.Add(Read(stream, end));
            }
        }
    }

    /// <summary> avc1: H.264视频采样描述, 子box中有avcC </summary>
    public class Mp4Avc1SampleEntry : Mp4ContainerBox
    {
        protected override void ReadBody(Mp4Stream stream, long end)
        {
            // SampleEntry(8) + VisualSampleEntry的固定字段(70)
            stream.Position += 78;
            base.ReadBody(stream, end);
        }
    }

    /// <summary> avcC: AVCDecoderConfigurationRecord中的SPS和PPS </summary>
    public class Mp4AvccBox : Mp4Box
    {
        public List<byte[]> SequenceParameters = new List<byte[]>();

        public List<byte[]> PictureParameters = new List<byte[]>();

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            // Skips configurationVersion, profile, profile compatibility, level and the
            // length-size byte.
            stream.Position += 5;
            // Only the low 5 bits of this byte count the SPS entries; each entry is a 16-bit
            // length followed by that many bytes, and the PPS count below uses its whole byte.
            for (int i = stream.ReadByte() & 0x1F; i > 0; i--)
            {
                SequenceParameters.Add(stream.ReadBytes(stream.ReadUInt16()));
            }
            for (int i = stream.ReadByte(); i > 0; i--)
            {
                PictureParameters.Add(stream.ReadBytes(stream.ReadUInt16()));
            }
        }
    }

    /// <summary> mp4a: AAC音频采样描述, 子box中有esds </summary>
    public class Mp4Mp4aSampleEntry : Mp4ContainerBox
    {
        public Mp4EsdsBox Esds
        {
            get { return Children.OfType<Mp4EsdsBox>().FirstOrDefault(); }
        }

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            // SampleEntry(8) + AudioSampleEntry的固定字段(20)
            stream.Position += 28;
            base.ReadBody(stream, end);
        }
    }

    /// <summary> esds: ES_Descriptor (ISO/IEC 14496-1) </summary>
    public class Mp4EsdsBox : Mp4Box
    {
        public Mp4EsDescriptor EsDescriptor { get; private set; }

        protected override void ReadBody(Mp4Stream stream, long end)
        {
            ReadVersion(stream);
            int tag;
            long size = ReadDescriptorHeader(stream, out tag);
            // Only an ES_Descriptor (tag 3) is parsed; with any other tag EsDescriptor stays null.
            if (tag == 0x03)
            {
                EsDescriptor = new Mp4EsDescriptor(stream, stream.Position + size);
            }
        }

        /// <summary> 读描述符的tag和长度(每字节7位, 最高位表示后面还有) </summary>
        internal static long ReadDescriptorHeader(Mp4Stream stream, out int tag)
        {
            tag = stream.ReadByte();
            long size = 0;
            int b;
            do
            {
                b = stream.ReadByte();
                // Each byte adds 7 bits, most significant first; e.g. 0x81 0x05 gives 1 << 7 | 5 =
                // 133, and the padded form 0x80 0x80 0x80 0x22 gives 34.
                size = size << 7 | (long)(b & 0x7F);
            } while ((b & 0x80) != 0);
            return size;
        }

        /// <summary> 在end之前的子描述符中找tag: 找到时流停在其内容处并返回其长度, 否则返回-1 </summary>
        internal static long FindDescriptor(Mp4Stream stream, long end, int wanted)
        {
            while (stream.Position < end)
            {
                int tag;
                long size = ReadDescriptorHeader(stream, out tag);
                if (tag == wanted)
                {
                    return size;
                }
                // A descriptor that does not match is skipped whole, after its header, so the walk
                // stays on sibling boundaries.
                stream.Position += size;
            }
            return -1;
        }
    }

    public class Mp4EsDescriptor
    {
        public Mp4EsDescriptor(Mp4Stream stream, long end)
        {
            stream.Position += 2;
            int flags = stream.ReadByte();
            // After the 2-byte ES_ID, flag 0x80 adds a 2-byte dependsOn_ES_ID, 0x40 adds a URL
            // given as a length byte plus that many bytes, and 0x20 adds a 2-byte OCR_ES_ID; each
            // field that is present is skipped, in this order.
            if ((flags & 0x80) != 0)
            {
                stream.Position += 2;
            }
            if ((flags & 0x40) != 0)
            {
                stream.Position += stream.ReadByte();
            }
            if ((flags & 0x20) != 0)
            {
                stream.Position += 2;
            }
            // Tag 4 is the DecoderConfigDescriptor; when it is absent, DecoderConfigDescriptor
            // stays null.
            long size = Mp4EsdsBox.FindDescriptor(stream, end, 0x04);
            if (size >= 0)
            {
                DecoderConfigDescriptor = new Mp4DecoderConfigDescriptor(stream, stream.Position + size);
            }
        }

        public Mp4DecoderConfigDescriptor DecoderConfigDescriptor { get; private set; }
    }

    public class Mp4DecoderConfigDescriptor
    {
        public Mp4DecoderConfigDescriptor(Mp4Stream stream, long end)
        {
            // objectTypeIndication, streamType, bufferSizeDB, maxBitrate, avgBitrate
            stream.Position += 13;
            long size = Mp4EsdsBox.FindDescriptor(stream, end, 0x05);
            if (size >= 0)
            {
                // The DecoderSpecificInfo content (tag 5) is read into memory and decoded from
                // there.
                DecoderSpecificInfoDescriptor = new Mp4DecoderSpecificInfoDescriptor(stream.ReadBytes((int)size));
            }
        }

        public Mp4DecoderSpecificInfoDescriptor DecoderSpecificInfoDescriptor { get; private set; }
    }

    /// <summary> AAC的AudioSpecificConfig: 采样率和声道配置 </summary>
    public class Mp4DecoderSpecificInfoDescriptor
    {
        private static readonly int[] Frequencies = { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000, 7350 };

        public Mp4DecoderSpecificInfoDescriptor(byte[] data)
        {
            int bit = 0;
            // Reads count bits most significant first and advances the shared bit cursor across
            // byte boundaries.
            int Bits(int count)
            {
                int value = 0;
                for (; count > 0; count--, bit++)
                {
                    value = value << 1 | (data[bit >> 3] >> (7 - (bit & 7)) & 1);
                }
                return value;
            }

            // Audio object type 31 is an escape followed by 6 more bits, which are read only to
            // move past them.
            if (Bits(5) == 31)
            {
                Bits(6);
            }
            int index = Bits(4);
            // Index 15 means the rate follows as 24 explicit bits; e.g. data 0x12 0x10 gives
            // object type 2, index 4 (44100) and channel configuration 2.
            SamplingFrequency = index == 15 ? Bits(24) : Frequencies[index];
            ChannelConfiguration = (short)Bits(4);
        }

        public short ChannelConfiguration { get; private set; }

        public int SamplingFrequency { get; private set; }
    }
}
