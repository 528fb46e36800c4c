/*
 * Pairs a remote range with its local position; e.g. VitualOffset 5000 and RealOffset 1200 give
 * MidOffset 3800, so remote byte 5100 is local byte 1300. VitualEndPosition is exclusive.
 */
namespace MediaUtilities.Mp4Utilities.Mp4Process
{
    /// <summary> 一段数据: 在远程文件中的位置(Vitual)和在本地临时文件中的位置(Real) </summary>
    public class RangeInfo
    {
        public RangeInfo()
        {
        }

        public RangeInfo(long offset, long size)
        {
            VitualOffset = offset;
            VitualSize = size;
        }

        public long VitualOffset { get; set; }

        public long VitualSize { get; set; }

        public long RealOffset { get; set; }

        public long RealSize { get; set; }

        public long VitualEndPosition
        {
            get { return VitualOffset + VitualSize; }
        }

        /// <summary> 远程偏移减本地偏移: 远程位置减去它即为本地位置 </summary>
        public long MidOffset
        {
            get { return VitualOffset - RealOffset; }
        }
    }
}
