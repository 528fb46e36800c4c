/*
 * Holds the box types that Mp4Box.Create maps to subclasses. Read assembles the four type bytes
 * big-endian with the first character in the highest byte, so each constant has to be written the
 * same way to match; a type not listed here is read as a plain Mp4Box.
 */
namespace MediaUtilities.Mp4Utilities.Mp4Parser
{
    /// <summary> box类型(四字符码按大端序的UInt32) </summary>
    public static class Mp4BoxType
    {
        public const uint MOOV = 0x6D6F6F76;
        public const uint TRAK = 0x7472616B;
        public const uint MDIA = 0x6D646961;
        public const uint MINF = 0x6D696E66;
        public const uint STBL = 0x7374626C;
        public const uint MVHD = 0x6D766864;
        public const uint TKHD = 0x746B6864;
        public const uint MDHD = 0x6D646864;
        public const uint STSD = 0x73747364;
        public const uint AVC1 = 0x61766331;
        public const uint AVCC = 0x61766343;
        public const uint MP4A = 0x6D703461;
        public const uint ESDS = 0x65736473;
        public const uint STTS = 0x73747473;
        public const uint STSC = 0x73747363;
        public const uint STSZ = 0x7374737A;
        public const uint STCO = 0x7374636F;
        public const uint STSS = 0x73747373;
    }
}
