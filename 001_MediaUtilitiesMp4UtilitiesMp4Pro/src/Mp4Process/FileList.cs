/*
 * Keeps the pieces of a remote file already fetched, each a RangeInfo that maps a remote range to
 * its place in the local temporary file, and plans the next range to request. GetNextRequestRange
 * continues the current piece or, after a manual seek into data not yet held, opens a new piece at
 * the end of the local file. GetNextRequestSize stops each request before the next held piece or
 * the file end. MarkJoinedRange takes a snapshot that GetUnfinishDownLoadIndex then uses.
 */
using System;
using System.Collections.Generic;
using MediaUtilities.Mp4Utilities.Mp4Parser;

namespace MediaUtilities.Mp4Utilities.Mp4Process
{
    /// <summary>
    /// 远程文件的已下载片断(Spaces): 各片断在远程文件中的位置和在本地临时文件中的位置(按下载顺序追加),
    /// 以及下一个要请求的range
    /// </summary>
    public class FileList
    {
        /// <summary>
        /// Must be set before GetNextRequestRange is called, because that method writes into this
        /// object and returns a copy.
        /// </summary>
        public RangeInfo NextRequestRange { get; set; }

        public long Filesize { get; set; }

        /// <summary>
        /// Pieces are kept in the order they were added, not in remote order.
        /// </summary>
        public List<RangeInfo> Spaces = new List<RangeInfo>();

        /// <summary> 正在下载(数据追加到其末尾)的片断 </summary>
        public int CurrentDownloadSpaceIndex { get; set; }

        /// <summary> 最近一次CheckSampleInRanges找到样本的片断 </summary>
        public int CurrentPlaySpaceIndex { get; set; }

        public bool HasSeeked { get; set; }

        public bool IsManualSeek { get; set; }

        public List<Mp4Sample> videoSamples;

        public List<Mp4Sample> audioSamples;

        private readonly List<RangeInfo> _joinedSpaces = new List<RangeInfo>();

        public void AddList(RangeInfo range)
        {
            Spaces.Add(range);
        }

        /// <summary>
        /// 计算下一个请求: 手动跳转到未下载的部分时从那里开一个新片断, 否则接着当前片断;
        /// 当前片断已接上下一片断或到文件尾时返回大小为0的range
        /// </summary>
        public RangeInfo GetNextRequestRange(long seekOffset, long nextRequestSize, long localLength)
        {
            var current = Spaces[CurrentDownloadSpaceIndex];
            if (IsManualSeek)
            {
                HasSeeked = true;
                long position = seekOffset;
                int index;
                // Follows pieces that cover the seek point and each other's ends to the first
                // remote position not held; e.g. pieces [0,1000) and [5000,6000) with a seek to
                // 5500 give 6000.
                while ((index = FindSpace(position)) >= 0)
                {
                    position = Spaces[index].VitualEndPosition;
                }
                // A new piece opens only when that position is not where the current piece already
                // ends and lies inside the file. It starts at the sample straddling the position,
                // if any, and its local data goes at localLength.
                if (position != current.VitualEndPosition && position < Filesize)
                {
                    current = new RangeInfo(SampleStart(position), 0) { RealOffset = localLength };
                    Spaces.Add(current);
                    CurrentDownloadSpaceIndex = Spaces.Count - 1;
                }
            }
            NextRequestRange.VitualOffset = current.VitualEndPosition;
            NextRequestRange.VitualSize = GetNextRequestSize(current.VitualEndPosition, nextRequestSize);
            return new RangeInfo(NextRequestRange.VitualOffset, NextRequestRange.VitualSize);
        }

        /// <summary> 从offset起最多请求size, 不超过offset处或其后有数据的片断的起点和文件尾(从offset续传的空片断不算) </summary>
        public long GetNextRequestSize(long offset, long size)
        {
            long limit = Filesize;
            foreach (var space in Spaces)
            {
                // The second test leaves out an empty piece starting at offset, such as one just
                // opened; e.g. offset 1000 and size 4096 with a piece at 3000 give 2000.
                if (space.VitualOffset >= offset && space.VitualEndPosition > offset)
                {
                    limit = Math.Min(limit, space.VitualOffset);
                }
            }
            return Math.Max(0, Math.Min(size, limit - offset));
        }

        /// <summary> 标记末尾已接上另一片断或到达文件尾的片断 </summary>
        public void MarkJoinedRange()
        {
            _joinedSpaces.Clear();
            foreach (var space in Spaces)
            {
                if (space.VitualEndPosition >= Filesize || FindSpace(space.VitualEndPosition) >= 0)
                {
                    _joinedSpaces.Add(space);
                }
            }
        }

        /// <summary> 远程位置最靠前的未接上的片断(其末尾退到样本起点, 以便续传的新片断从样本起点开始), 没有则-1 </summary>
        public int GetUnfinishDownLoadIndex(long fileSize)
        {
            int result = -1;
            for (int i = 0; i < Spaces.Count; i++)
            {
                if (Spaces[i].VitualEndPosition < fileSize && !_joinedSpaces.Contains(Spaces[i])
                    && (result < 0 || Spaces[i].VitualOffset < Spaces[result].VitualOffset))
                {
                    result = i;
                }
            }
            if (result >= 0)
            {
                var space = Spaces[result];
                // Cuts back to the start of a sample that the piece ends inside, from both the
                // remote and the local size; a second call cuts nothing, because the end then sits
                // on a sample start.
                long cut = space.VitualEndPosition - SampleStart(space.VitualEndPosition);
                space.VitualSize -= cut;
                space.RealSize -= cut;
            }
            return result;
        }

        /// <summary> 样本数据是否已在某个片断中, 是则记下该片断为当前播放片断 </summary>
        public bool CheckSampleInRanges(long offset, long count)
        {
            for (int i = 0; i < Spaces.Count; i++)
            {
                if (Spaces[i].VitualOffset <= offset && offset + count <= Spaces[i].VitualEndPosition)
                {
                    CurrentPlaySpaceIndex = i;
                    return true;
                }
            }
            return false;
        }

        private int FindSpace(long position)
        {
            return Spaces.FindIndex(space => space.VitualOffset <= position && position < space.VitualEndPosition);
        }

        /// <summary> position落在某个样本中间时返回该样本的起点 </summary>
        private long SampleStart(long position)
        {
            foreach (var samples in new[] { videoSamples, audioSamples })
            {
                if (samples == null)
                {
                    continue;
                }
                foreach (var sample in samples)
                {
                    // The tests are strict, so a position exactly at a sample start is returned
                    // unchanged; video samples are searched before audio ones.
                    if (sample.Offset < position && position < sample.Offset + sample.Count)
                    {
                        return sample.Offset;
                    }
                }
            }
            return position;
        }
    }
}
