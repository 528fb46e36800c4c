/*
 * Tests drive Mp4MediaStreamSource the way a playback page would. Each test first hands it the
 * file's leading bytes, then answers every RequestMoreData event with exactly the byte range it
 * names, cut from the same sample file. The handler set up in the constructor records each asked
 * offset and counts every byte asked for, so tests can check where requests go and that no byte is
 * asked twice. Samples pulled with RequestSample are compared against values read straight from
 * the file's stsz and stco boxes by the helpers at the end. Calls expected to block run on their
 * own thread until they wait, and then the data is supplied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using MediaUtilities.Mp4Utilities.Mp4Process;
using Xunit;

namespace Mp4.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so every test gets a
    /// fresh source, request log and byte counts.
    /// </summary>
    public class Mp4MediaStreamSourceTests : IDisposable
    {
        // H.264 160x120 25 fps (key frames at 0, 1, 2, 3 s) + AAC 44100 Hz stereo, 4 s, moov before mdat
        private static readonly byte[] Mp4 = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "sample.mp4"));
        /// <summary>
        /// Number of leading bytes handed over as the header before any range is answered; the seek
        /// test checks single requests only from this offset on.
        /// </summary>
        private const int HeadLength = 4096;

        /// <summary>
        /// The source is given the whole file's length up front, and _nextRequestSize is set on the
        /// field before any data is handed over.
        /// </summary>
        private readonly Mp4MediaStreamSource _source = new Mp4MediaStreamSource(Mp4.Length) { _nextRequestSize = 8192 };
        /// <summary>
        /// Offset of every range asked for, in order; tests index into it to find the request
        /// raised after a seek.
        /// </summary>
        private readonly List<long> _requests = new List<long>();
        /// <summary>
        /// For each byte of the file, how many asked ranges covered it; sized to the file so any
        /// asked offset is a valid index.
        /// </summary>
        private readonly int[] _asked = new int[Mp4.Length];
        /// <summary>
        /// Latest range asked for; Download answers it and stops once it is null or has size 0.
        /// </summary>
        private RangeInfo _request;

        /// <summary>
        /// Runs once when the module loads, before any test, so anything the code keeps under
        /// XDG_DATA_HOME lands in a new temporary folder, which is deleted with its contents when
        /// the process exits.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTempStore()
        {
            string store = Directory.CreateTempSubdirectory("mp4tests").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", store);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(store, true);
        }

        public Mp4MediaStreamSourceTests()
        {
            // A range of size 0 still appends its offset but counts no bytes.
            _source.RequestMoreData += (s, e) =>
            {
                _request = e.RequesRange;
                _requests.Add(_request.VitualOffset);
                for (long p = _request.VitualOffset; p < _request.VitualOffset + _request.VitualSize; p++)
                {
                    _asked[p]++;
                }
            };
        }

        public void Dispose()
        {
            _source.MediaStoped = true;
            _source.Dispose();
        }

        [Fact]
        public void PlaysTheFileHandedOverInTheRangesItAsksFor()
        {
            Header(Mp4, HeadLength);
            // The whole file is supplied before OpenMedia, so no sample read below has to wait.
            Download();
            _source.OpenMedia();

            Assert.Null(_source.Error);
            // The duration is the 4 s length in ticks written as a decimal string, "40000000".
            Assert.Equal(TimeSpan.FromSeconds(4).Ticks.ToString(), _source.MediaSourceAttributes[MediaSourceAttributesKeys.Duration]);
            var audio = _source.AvailableMediaStreams.Single(d => d.Type == MediaStreamType.Audio);
            var video = _source.AvailableMediaStreams.Single(d => d.Type == MediaStreamType.Video);
            // WAVEFORMATEX: AAC, 2 channels, 44100 Hz, 176400 average bytes per second, block align 4, 16 bit, cbSize 0
            Assert.Equal("FF00" + "0200" + "44AC0000" + "10B10200" + "0400" + "1000" + "0000", audio.MediaAttributes[MediaStreamAttributeKeys.CodecPrivateData]);
            // Hex of the H.264 parameter sets, each behind a 00 00 00 01 start code: a header byte
            // 0x67 has NAL type 7 (SPS), 0x68 has type 8 (PPS).
            string spsPps = video.MediaAttributes[MediaStreamAttributeKeys.CodecPrivateData];
            Assert.StartsWith("00000167", spsPps);
            Assert.Contains("00000168", spsPps);

            Assert.Equal(0, _source.Seek(0));
            // The video trak comes first in the file, so the first stsz table holds its sample
            // sizes and sets how many samples are read.
            var videoSamples = Read(MediaStreamType.Video, Table("stsz", 0).Length);
            var audioSamples = Read(MediaStreamType.Audio, Table("stsz", 1).Length);
            // The first video sample is the SPS/PPS block followed by the first key frame in
            // start-code form; the first stco entry is the offset where that sample begins.
            Assert.Equal(spsPps + Convert.ToHexString(AnnexB(Table("stco", 0)[0], Table("stsz", 0)[0])), Convert.ToHexString(Bytes(videoSamples[0])));
            Assert.Equal(Table("stsz", 1).Select(n => (long)n), audioSamples.Select(s => s.Count));
            Assert.True(InOrder(videoSamples) && InOrder(audioSamples));

            // 3.5 s is in the last group of pictures: the seek goes back to its key frame at 3 s
            _source.CurrentPosition = TimeSpan.FromSeconds(3.5);
            // 3.5 s falls in the group of pictures that starts at 3 s, so Seek returns 30000000
            // ticks.
            Assert.Equal(TimeSpan.FromSeconds(3).Ticks, _source.Seek(TimeSpan.FromSeconds(3.5).Ticks));
            byte[] keyFrame = Bytes(_source.RequestSample(MediaStreamType.Video));
            // Byte 3 follows a three-byte start code; its low five bits equal to 5 mark an IDR
            // slice, so this sample begins directly with the key frame and carries no parameter
            // sets in front.
            Assert.Equal(5, keyFrame[3] & 0x1F);
        }

        [Fact]
        public void MovieHeadNeedLengthIsFalseOnACutHeaderAndTheMoovEndOnAWholeOne()
        {
            long length;
            // ftyp and the first half of moov's box header
            Assert.False(Mp4MediaStreamSource.GetMovieHeadInfoNeedLength(new MemoryStream(Mp4, 0, 36), out length));
            Assert.True(Mp4MediaStreamSource.GetMovieHeadInfoNeedLength(new MemoryStream(Mp4), out length));
            // Find returns where the type name sits; the box begins 4 bytes earlier, at its
            // big-endian size, so the moov end is that start plus the size.
            int moov = Find("moov", 0) - 4;
            Assert.Equal(moov + U32(moov), length);
        }

        [Fact]
        public async Task ASampleNotYetDownloadedWaitsUntilItArrives()
        {
            Header(Mp4, HeadLength);
            _source.OpenMedia();
            _source.Seek(0);

            var pending = Task.Run(() => _source.RequestSample(MediaStreamType.Video));
            // With only the header held, the first video sample is still missing after 1.5 s.
            await Task.Delay(1500);
            Assert.False(pending.IsCompleted);
            // Answering the ranges from this thread must release the pending RequestSample.
            Download();
            var sample = await pending.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(0, sample.Timestamp);
            Assert.NotNull(sample.Stream);
        }

        [Fact]
        public void ASeekWhileASampleWaitsForItsDataGoesOnWhenTheDataArrives()
        {
            Header(Mp4, HeadLength);
            _source.OpenMedia();
            _source.Seek(0);

            var sample = Waiting(() => _source.RequestSample(MediaStreamType.Video));
            // The seek is started while the sample is already waiting; both then wait, for data or
            // a lock.
            var seek = Waiting(() => _source.Seek(0));
            // Download must finish within 5 s even though two threads are waiting inside the
            // source, and both must end once the data is in.
            Assert.True(Task.Run(() => Download()).Wait(5000));
            Assert.True(sample.Join(5000) && seek.Join(5000));
        }

        [Fact]
        public void AnAudioSampleNotYetDownloadedBeforeAnyVideoSampleWaitsUntilItArrives()
        {
            Header(Mp4, HeadLength);
            _source.OpenMedia();
            _source.Seek(0);
            // Only the first asked range is answered, so the file is held up to the offset of the
            // next request.
            Download(1);
            var audio = _source.PlayRangeList.audioSamples;
            // Audio samples that end at or before that offset are wholly held; the next one is
            // not.
            int held = audio.TakeWhile(s => s.Offset + s.Count <= _request.VitualOffset).Count();
            // All held audio samples are read without taking any video sample first.
            Read(MediaStreamType.Audio, held);

            MediaStreamSample sample = null;
            var pending = Waiting(() => sample = _source.RequestSample(MediaStreamType.Audio));
            Assert.Null(_source.Error);
            Download();
            Assert.True(pending.Join(5000));
            Assert.Equal(audio[held].Timestamp, sample.Timestamp);
        }

        [Fact]
        public void ASeekIntoAPartNotDownloadedMovesTheNextRequestThere()
        {
            Header(Mp4, HeadLength);
            _source.OpenMedia();
            _source.Seek(0);
            Download(3);
            long downloaded = _request.VitualOffset + _request.VitualSize;

            _source.CurrentPosition = TimeSpan.FromSeconds(3);
            _source.Seek(TimeSpan.FromSeconds(3).Ticks);
            // At 25 fps, index 75 is the frame at 3 s, the key frame the seek lands on.
            var keyFrame = _source.PlayRangeList.videoSamples[75];
            Download(1);
            int seekRequest = _requests.Count - 1;
            // The first request after the seek skips past the held bytes but starts no later than
            // the key frame.
            Assert.InRange(_requests[seekRequest], downloaded + 1, keyFrame.Offset);

            // from the seek point to the end, then back to the gap, until nothing is missing
            Download();
            // the gap starts at the sample that the seek cut short
            long gap = _requests.Skip(seekRequest).First(o => o < _requests[seekRequest]);
            // That start is a sample that straddles the end of the earlier held range.
            Assert.Contains(_source.PlayRangeList.audioSamples.Concat(_source.PlayRangeList.videoSamples), s => s.Offset == gap && gap < downloaded && downloaded < gap + s.Count);
            // The last request has size 0: nothing is left to ask for.
            Assert.Equal(0, _request.VitualSize);
            // every byte after the header is asked for once, but for that sample's part already held
            Assert.Empty(Enumerable.Range(HeadLength, Mp4.Length - HeadLength).Where(p => _asked[p] != 1 && (p < gap || p >= downloaded)));
            var sample = _source.RequestSample(MediaStreamType.Video);
            Assert.Equal(TimeSpan.FromSeconds(3).Ticks, sample.Timestamp);
            // After a seek the key frame comes without the SPS/PPS block in front.
            Assert.Equal(AnnexB(keyFrame.Offset, keyFrame.Count), Bytes(sample));
        }

        [Fact]
        public void AFileThatIsNotMp4ReportsThroughErrorOccurred()
        {
            // All 39 bytes of an HTML page are handed over as the header; OpenMedia reports
            // through Error and lists no streams.
            Header(Encoding.ASCII.GetBytes("<html><body>404 Not Found</body></html>"), 39);
            _source.OpenMedia();

            Assert.NotNull(_source.Error);
            Assert.Null(_source.AvailableMediaStreams);
        }

        [Fact]
        public void AFileWithoutAnAudioTrackReportsThroughErrorOccurred()
        {
            // the audio trak (the second) made a free box
            byte[] videoOnly = (byte[])Mp4.Clone();
            // Renaming the second trak to free makes a reader skip that box, leaving the file with
            // a video track only.
            Encoding.ASCII.GetBytes("free").CopyTo(videoOnly, Find("trak", Find("trak", 0) + 4));
            Header(videoOnly, HeadLength);
            _source.OpenMedia();

            Assert.NotNull(_source.Error);
            Assert.Null(_source.AvailableMediaStreams);
        }

        // as PlaybackPage.OnMediaRequestComplete hands over the header
        private void Header(byte[] data, int length)
        {
            // Sets the size of the range being answered before handing over its bytes.
            _source.PlayRangeList.NextRequestRange.VitualSize = length;
            _source.ApendStream(new MemoryStream(data, 0, length));
        }

        // answers the ranges that RequestMoreData asks for, as ReqWebMediaData and the page do
        private void Download(int count = int.MaxValue)
        {
            // Each ApendStream is expected to raise the next RequestMoreData and replace _request;
            // if it does not, the same range is sent again until count runs out.
            for (; count > 0 && _request != null && _request.VitualSize > 0; count--)
            {
                _source.ApendStream(new MemoryStream(Mp4, (int)_request.VitualOffset, (int)_request.VitualSize));
            }
        }

        // runs a call on a thread of its own until it waits (for data or a lock) or ends
        private static Thread Waiting(Action call)
        {
            var thread = new Thread(() => call()) { IsBackground = true };
            thread.Start();
            // WaitSleepJoin means the thread is blocked; the assertion fails if it neither blocks
            // nor ends within 5 s.
            Assert.True(SpinWait.SpinUntil(() => (thread.ThreadState & (ThreadState.WaitSleepJoin | ThreadState.Stopped)) != 0, 5000));
            return thread;
        }

        private List<MediaStreamSample> Read(MediaStreamType type, int count)
        {
            return Enumerable.Range(0, count).Select(i => _source.RequestSample(type)).ToList();
        }

        private static bool InOrder(List<MediaStreamSample> samples)
        {
            // Pairs each sample with the next one; an empty or one-item list counts as in order.
            return samples.Zip(samples.Skip(1), (a, b) => a.Timestamp < b.Timestamp).All(x => x);
        }

        private static byte[] Bytes(MediaStreamSample sample)
        {
            // ToArray copies the whole stream, whatever its Position.
            return ((MemoryStream)sample.Stream).ToArray();
        }

        // a sample's NAL units from the file, each behind a 00 00 01 start code
        private static byte[] AnnexB(long offset, long size)
        {
            var ms = new MemoryStream();
            // In the file each NAL unit has a 4-byte big-endian length; the loop steps over length
            // and prefix together, so a 20-byte sample holding two 6-byte units gives p = offset,
            // then offset+10, then stops at offset+20, and writes 18 bytes.
            for (long p = offset; p < offset + size; p += 4 + U32(p))
            {
                ms.Write(new byte[] { 0, 0, 1 }, 0, 3);
                ms.Write(Mp4, (int)p + 4, (int)U32(p));
            }
            return ms.ToArray();
        }

        // the entries of the nth box of a type (stsz keeps its sample size before the count)
        private static uint[] Table(string type, int nth)
        {
            // Starting at -4 makes the first Find begin at offset 0; each later one begins just
            // past the previous match.
            int at = -4;
            for (int i = 0; i <= nth; i++)
            {
                at = Find(type, at + 4);
            }
            // The type is followed by 4 bytes of version and flags; stco's entry count comes next,
            // while stsz has a sample size first, so its count sits 4 bytes further on.
            int count = at + 8 + (type == "stsz" ? 4 : 0);
            return Enumerable.Range(0, (int)U32(count)).Select(i => U32(count + 4 + 4 * i)).ToArray();
        }

        private static int Find(string type, int from)
        {
            return from + Mp4.AsSpan(from).IndexOf(Encoding.ASCII.GetBytes(type));
        }

        private static uint U32(long p)
        {
            // Reads a big-endian unsigned 32-bit value at p.
            return (uint)(Mp4[p] << 24 | Mp4[p + 1] << 16 | Mp4[p + 2] << 8 | Mp4[p + 3]);
        }
    }
}
