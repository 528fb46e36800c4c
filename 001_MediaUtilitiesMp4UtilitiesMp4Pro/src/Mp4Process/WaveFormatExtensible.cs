/*
 * BinaryWriter writes the seven fields little-endian in declaration order, 18 bytes in all.
 * BitConverter's dashed uppercase hex then has its dashes removed, giving 36 characters; e.g.
 * FormatTag 0x00FF begins the string with FF00.
 */
using System;
using System.IO;

namespace MediaUtilities.Mp4Utilities.Mp4Process
{
    /// <summary> WAVEFORMATEX, 作为音频的CodecPrivateData </summary>
    public class WaveFormatExtensible
    {
        public short FormatTag { get; set; }

        public short Channels { get; set; }

        public int SamplesPerSec { get; set; }

        public int AverageBytesPerSecond { get; set; }

        public short BlockAlign { get; set; }

        public short BitsPerSample { get; set; }

        public short Size { get; set; }

        /// <summary> 按小端序排列的结构体的十六进制串 </summary>
        public string ToHexString()
        {
            var ms = new MemoryStream();
            var writer = new BinaryWriter(ms);
            writer.Write(FormatTag);
            writer.Write(Channels);
            writer.Write(SamplesPerSec);
            writer.Write(AverageBytesPerSecond);
            writer.Write(BlockAlign);
            writer.Write(BitsPerSample);
            writer.Write(Size);
            return BitConverter.ToString(ms.ToArray()).Replace("-", "");
        }
    }
}
