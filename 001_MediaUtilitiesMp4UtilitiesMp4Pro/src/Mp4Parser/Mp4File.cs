/*
 * Rewinds the stream and reads top-level boxes one after another until one is a moov box, which is
 * wrapped in an Mp4Movie. With no moov box, the loop ends only when a read throws at the end of
 * the stream.
 */
namespace MediaUtilities.Mp4Utilities.Mp4Parser
{
    /// <summary> MP4文件: 从头读顶层box直到moov, 不再往后读(其后是未下载完的mdat和按下载顺序追加的数据) </summary>
    public class Mp4File
    {
        public Mp4File(Mp4Stream stream)
        {
            stream.Position = 0;
            while (Movie == null)
            {
                var moov = Mp4Box.Read(stream, stream.Length) as Mp4MoovBox;
                if (moov != null)
                {
                    Movie = new Mp4Movie(moov);
                }
            }
        }

        public Mp4Movie Movie { get; private set; }
    }

    public class Mp4Movie
    {
        public Mp4Movie(Mp4MoovBox moovBox)
        {
            MoovBox = moovBox;
        }

        public Mp4MoovBox MoovBox { get; private set; }
    }
}
