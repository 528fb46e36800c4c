/*
 * Wraps a seekable Stream and reads unsigned integers most significant byte first, as MP4 stores
 * them. Position and Length pass straight through, so parsers skip fields by moving Position.
 */
using System.IO;

namespace MediaUtilities.Mp4Utilities.Mp4Parser
{
    /// <summary> 按大端序读取MP4数据的流, 读过流末尾时抛出EndOfStreamException </summary>
    public class Mp4Stream
    {
        private readonly Stream _stream;

        public Mp4Stream(Stream stream)
        {
            _stream = stream;
        }

        public long Length
        {
            get { return _stream.Length; }
        }

        public long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        public byte[] ReadBytes(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            // Stream.Read may return fewer bytes than asked, so the loop repeats until count bytes
            // have arrived; a read of 0 means the stream has ended.
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }

        public byte ReadByte()
        {
            return ReadBytes(1)[0];
        }

        public ushort ReadUInt16()
        {
            var b = ReadBytes(2);
            return (ushort)(b[0] << 8 | b[1]);
        }

        public uint ReadUInt32()
        {
            var b = ReadBytes(4);
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        public ulong ReadUInt64()
        {
            // The first word is the high half, and the cast to ulong before the shift keeps its
            // bits.
            return (ulong)ReadUInt32() << 32 | ReadUInt32();
        }
    }
}
