/*
 * Checks the rules that the app's caching, downloading, playback and log upload depend on, each
 * run against the shared server fixture. Every class starts the single App in its constructor.
 * Work that touches the App goes through Phone.Ui, lost network is simulated with Phone.Offline,
 * and each wait is bounded by Phone.Timeout. Server switches such as MediaUnavailable and Delay
 * are reset in finally blocks, so a failing test leaves the server in its normal state for the
 * next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Galrinia.Caches;
using Galrinia.Download;
using Galrinia.Report;
using Galrinia.UI;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Galrinia.WebInterface.Interfaces;
using MediaUtilities.Mp4Utilities.Mp4Process;
using Microsoft.Phone.BackgroundTransfer;
using Xunit;

/// <summary>The rules the jobs rest on, where a fault would break a job.</summary>
[Collection("server")]
public class CacheRules
{
    public CacheRules(ServerFixture server) { Phone.Start(); }

    /// <summary>
    /// Each fetch goes through its own utility over the one cache store, as each page holds its own: a utility's
    /// client refuses a request made while its completion handler still runs.
    /// </summary>
    static MediaDetailRequestResult Fetch(TimeSpan expiration, List<string> updates, string mid)
    {
        // A new utility is created for each fetch, but all of them use the same store. The
        // expiration decides whether an entry already stored can answer the fetch.
        var cache = new CacheManageUtility<MediaDetailRequestArgs, MediaDetailRequestResult>(typeof(IMediaDetailFetch), expiration);
        // UpdateCompleted is raised when a fetch replaces a cached entry; the old entry's mid is
        // recorded, so the list shows which entries were refreshed.
        cache.UpdateCompleted += (old, now) => updates.Add(old.data.mid);
        var done = new TaskCompletionSource<MediaDetailRequestResult>();
        // TrySetResult means a second completion cannot throw inside the utility's handler.
        cache.FetchCompleted += (c, r) => done.TrySetResult(r);
        // The assertion requires AsyncFetch to report that the request was started; otherwise the
        // wait below would only time out.
        Assert.True(cache.AsyncFetch(new MediaDetailRequestArgs(mid)));
        return done.Wait();
    }

    [Fact]
    public void AFreshCacheAnswersAndAnExpiredOneIsFetchedAgain()
    {
        var updates = new List<string>();
        TimeSpan fresh = TimeSpan.FromHours(1), expired = TimeSpan.Zero;
        // The first fetch stores c2. The second, with a one-hour expiration, is answered from that
        // entry, so no update is recorded.
        Fetch(fresh, updates, "c2");
        Assert.Equal("c2", Fetch(fresh, updates, "c2").data.mid);
        Assert.Empty(updates);

        // With a zero expiration the stored entry is stale at once. The first v2 fetch has no old
        // entry and records nothing; the second goes to the server and replaces the entry,
        // recording "v2" exactly once.
        Fetch(expired, updates, "v2");
        Assert.Equal("v2", Fetch(expired, updates, "v2").data.mid);
        Assert.Equal(new[] { "v2" }, updates);
    }

    [Fact]
    public void ABadReplyFallsBackToTheStaleCacheOrIsPassedOnWithoutOne()
    {
        var updates = new List<string>();
        // Stores e2 so that the offline fetch below finds a stale entry.
        Fetch(TimeSpan.Zero, updates, "e2");
        Phone.Offline(() =>
        {
            // Offline, the request fails; e2 falls back to its stale entry. e3 was never stored,
            // so the bad result is passed on unchanged.
            Assert.Equal("e2", Fetch(TimeSpan.Zero, updates, "e2").data.mid);
            Assert.True(RequestResult.IsBadRequestResult(Fetch(TimeSpan.Zero, updates, "e3")));
        });
    }
}

[Collection("server")]
public class DownloadRules
{
    public DownloadRules(ServerFixture server) { Phone.Start(); }

    /// <summary>
    /// The download name, the hash and the file path under /download/ are all keyed by the same
    /// hash, which the tests use to look up notes and files.
    /// </summary>
    static NewDownloadArgs Args(string hash)
    {
        return new NewDownloadArgs
        {
            name = hash, hash = hash, mid = "m", mtype = "movie", path = "/download/" + hash,
            url = "http://dispatch.video.example/mp4down?hash=" + hash, mpurl = "http://dispatch.video.example/mp4play?hash=" + hash
        };
    }

    /// <summary>
    /// NewDownload runs on the UI thread. Its result is copied out through the closure because
    /// Phone.Ui returns nothing.
    /// </summary>
    static bool New(NewDownloadArgs args)
    {
        bool accepted = false;
        Phone.Ui(() => accepted = DownloadManager.Instance.NewDownload(args));
        return accepted;
    }

    [Fact]
    public void NoMoreThanMaxDownloads()
    {
        var notes = new Notes();
        // Clearing first stops downloads left by earlier tests from counting toward the limit.
        Phone.Ui(() => DownloadManager.Instance.RemovalAll());
        // Offline, the accepted downloads cannot finish and free a slot before the extra one is
        // tried.
        Phone.Offline(() =>
        {
            for (int i = 0; i < DownloadManager.MaxDownloads; i++)
                Assert.True(New(Args("full" + i)));
            Assert.False(New(Args("one-more")));
        });
        // The refused download gets only a DownloadLimitReached note, never a DownloadCreated one.
        notes.Until("one-more", DownloadNotificationType.DownloadLimitReached);
        Assert.Equal(new[] { DownloadNotificationType.DownloadLimitReached }, notes.Of("one-more"));
        // Every full download fails once it cannot reach the network. Waiting for each failure
        // lets them all settle before the list is cleared.
        for (int i = 0; i < DownloadManager.MaxDownloads; i++)
            notes.Until("full" + i, DownloadNotificationType.DownloadFailed);
        Phone.Ui(() => DownloadManager.Instance.RemovalAll());
        // Once the list is cleared, removed downloads no longer count, so a new one is accepted
        // and then removed.
        Assert.True(New(Args("after")));
        Phone.Ui(() => DownloadManager.Instance.RemoveDownload("after"));
    }

    [Fact]
    public void AFailedDownloadIsToldAfterItsCreationAndARetryCompletesIt()
    {
        var notes = new Notes();
        // The detail of m5 supplies a movie hash that the stub server actually serves.
        string hash = Jobs.Detail("m5").pinfos.Movie.hashid;
        Stubs.Server.MediaUnavailable = true;
        try
        {
            Assert.True(New(Args(hash)));
            notes.Until(hash, DownloadNotificationType.DownloadFailed);
            // The failure note carries the server's status code; MediaUnavailable makes the stub
            // answer 503.
            Assert.Equal(503, notes.Last(hash).StatusCode);
        }
        finally { Stubs.Server.MediaUnavailable = false; }
        // The retry runs after MediaUnavailable is cleared in the finally block, so it can
        // complete.
        Phone.Ui(() => Assert.True(DownloadManager.Instance.RetryDownload(hash)));
        notes.Until(hash, DownloadNotificationType.DownloadCompleted);
        // The order shows that the failure is told only after the creation, and that the retry
        // adds no second DownloadCreated.
        Assert.Equal(new[] { DownloadNotificationType.DownloadCreated, DownloadNotificationType.DownloadFailed, DownloadNotificationType.DownloadCompleted }, notes.Of(hash));
        // A completed download has a local media path, and RemovalAll removes it again.
        Assert.NotNull(AppGlobalData.GetLocalMediaFilePath(hash));
        Phone.Ui(() => DownloadManager.Instance.RemovalAll());
        Assert.Null(AppGlobalData.GetLocalMediaFilePath(hash));
    }

    [Fact]
    public void ARetryOfARunningDownloadRemovesItsTransfer()
    {
        var notes = new Notes();
        string hash = Jobs.Detail("m2").pinfos.Movie.hashid;
        BackgroundTransferRequest running = null;
        // A one-second server delay keeps the transfer running long enough to be found and
        // retried.
        Stubs.Server.Delay = TimeSpan.FromSeconds(1);
        try
        {
            Assert.True(New(Args(hash)));
            // The running transfer is found by its download location, /shared/transfers/ followed
            // by the hash. Until polls every 20 ms until it appears.
            Phone.Until(() => (running = BackgroundTransferService.Requests.FirstOrDefault(r => r.DownloadLocation.OriginalString == "/shared/transfers/" + hash)) != null);
            Phone.Ui(() => Assert.True(DownloadManager.Instance.RetryDownload(hash)));
            // After the retry, the old transfer's id no longer resolves, because the retry removed
            // it.
            Assert.Null(BackgroundTransferService.Find(running.RequestId));
            notes.Until(hash, DownloadNotificationType.DownloadCompleted);
        }
        finally { Stubs.Server.Delay = TimeSpan.Zero; }
        // The finished file ends up at the path given in Args.
        Assert.True(Phone.Exists("/download/" + hash));
        Phone.Ui(() => DownloadManager.Instance.RemoveDownload(hash));
    }

    [Fact]
    public void AMergeAppendsTheSourceToTheDestination()
    {
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        {
            // The destination holds 10 characters and the source 4.
            using (var writer = new StreamWriter(store.OpenFile("merge-to", FileMode.Create))) writer.Write("0123456789");
            using (var writer = new StreamWriter(store.OpenFile("merge-from", FileMode.Create))) writer.Write("abcd");
            // The merge returns 14, that is 10 + 4, and the destination then reads as its own text
            // followed by the source.
            Assert.Equal(14, FileHelper.MergeFile("merge-from", "merge-to"));
            using (var reader = new StreamReader(store.OpenFile("merge-to", FileMode.Open))) Assert.Equal("0123456789abcd", reader.ReadToEnd());
            store.DeleteFile("merge-to");
        }
    }

    [Fact]
    public void AContentRangeIsWrittenAsItIsRead()
    {
        // Parsing and then writing back must give the same text: a range of 0 to 99 out of a total
        // of 1234.
        Assert.Equal("bytes 0-99/1234", HttpContentRangeSpecifier.Parse("bytes 0-99/1234").ToString());
    }

    [Fact]
    public void ARangedRequestLeavesNoRangeOnTheNextRequest()
    {
        string url = "http://media.video.example/file/" + Jobs.Detail("m1").pinfos.Movie.hashid + ".mp4";
        var client = new HttpClient();
        // done is replaced before each request; the handler reads the variable, so it completes
        // whichever source is current.
        TaskCompletionSource<HttpDownloadCompletedResult> done = null;
        client.DownloadCompleted += (c, e) => done.TrySetResult(e.Result);
        long Get(HttpRangeSpecifier range)
        {
            done = new TaskCompletionSource<HttpDownloadCompletedResult>();
            // Download must accept the request; a false return fails here instead of timing out.
            Phone.Ui(() => Assert.True(client.Download(new HttpDownloadRequest(url, range))));
            long length = done.Wait().TransferredLength;
            // The next request is made only after the client reports itself idle again.
            Phone.Until(() => !client.IsBusy);
            return length;
        }
        // The range 0 to 99 is inclusive, so 100 bytes arrive.
        Assert.Equal(100, Get(new HttpRangeSpecifier(0, 99)));
        // A request with no range must return the whole sample file. A range left over from the
        // previous call would give 100 again.
        Assert.Equal(new FileInfo(Path.Combine(Stubs.Server.Folder, "media", "sample.mp4")).Length, Get(null));
    }
}

[Collection("server")]
public class PageRules
{
    public PageRules(ServerFixture server) { Phone.Start(); }

    static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    static void Call(object o, string name, params object[] args)
    {
        // Only non-public instance methods are looked up, so these calls reach the page's private
        // steps.
        o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
    }

    /// <summary>Creates the playback page and loads the episode, as its OnNavigatedTo does for a new page.</summary>
    static PlaybackPage Play(MediaEpisode episode, bool leave = false)
    {
        PlaybackPage page = null;
        Phone.Ui(() =>
        {
            // The page reads a single-episode list starting at index 0, played from the network
            // rather than from a local file.
            PlayPageParameters parameters = AppGlobalData.Instance.PlayPageParameters;
            parameters.EpisodeList = new MediaEpisodeList { fsps = new List<MediaEpisode> { episode } };
            parameters.InitialEpisode = 0;
            parameters.IsLocalMedia = false;
            page = new PlaybackPage();
            // SetPlayParam reads these parameters into the page before LoadVideo is given the
            // page's own _mediaEpisode.
            Call(page, "SetPlayParam");
            Call(page, "LoadVideo", Field(page, "_mediaEpisode"));
            // With leave set, ResetPropertys(false) runs as it would when the user navigates away.
            if (leave)
                Call(page, "ResetPropertys", false);
        });
        return page;
    }

    [Fact]
    public void AFirstChunkTooShortForTheHeaderIsFetchedAgainFromTheStart()
    {
        // FirstRequestSize is static and shared by every source, so it is saved here and restored
        // in finally.
        long size = Mp4MediaStreamSource.FirstRequestSize;
        Mp4MediaStreamSource.FirstRequestSize = 36; // the sample's ftyp box and the next box's size, not its type
        PlaybackPage page = null;
        try
        {
            page = Play(Jobs.Detail("m2").pinfos.Movie);
            Phone.Until(() => ((ReqWebMediaData)Field(page, "_mediaRequest")).HasWrite); // set once the source holds the bytes
            var source = (Mp4MediaStreamSource)Field(page, "_mediaStreamSource");
            // OpenMedia must fetch again from the start to complete the header; a null Error means
            // it was parsed.
            source.OpenMedia();
            Assert.Null(source.Error);
        }
        finally
        {
            Mp4MediaStreamSource.FirstRequestSize = size;
            // page stays null if Play threw, and then there is nothing to reset.
            if (page != null)
                Phone.Ui(() => Call(page, "ResetPropertys", true));
        }
    }

    [Fact]
    public void AFailureArrivingAfterThePlaybackPageWasLeftDoesNotBlockTheUiThread()
    {
        // The episode's hash names a file the server does not have.
        var gone = new MediaEpisode { mid = "m2", medianame = "gone", hashid = "gone", mpurl = "http://dispatch.video.example/mp4play?hash=gone" };
        PlaybackPage page = Play(gone, leave: true);
        try
        {
            // the dispatch answers "no such file" after the page was left; the failure is reported, then handled
            Phone.Until(() => Field(Field(page, "_bufArgus"), "FirstBuffingStatusCode").ToString() == "UnknowMediaError");
            // A no-op posted to the dispatcher can only run if the UI thread is free; it must run
            // within the timeout.
            var free = new TaskCompletionSource<bool>();
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => free.SetResult(true));
            Assert.True(free.Task.Wait(Phone.Timeout), "the UI thread is blocked");
        }
        finally { ((ManualResetEvent)Field(page, "NavToFinishiedEvent")).Set(); }
    }
}

[Collection("server")]
public class LogRules
{
    public LogRules(ServerFixture server) { Phone.Start(); }

    /// <summary>Writes a usage log dated the given number of days ago, named as CreateFileName names them.</summary>
    internal static string Log(int daysAgo, string action)
    {
        string name = null;
        Phone.Ui(() =>
        {
            // The log is dated daysAgo days before today in yyyyMMdd form, with the version and
            // user identifier before the date.
            name = string.Format("ub_winphone_{0}_{1}_{2:yyyyMMdd}_0.log", AppSettings.ApplicationVersion, AppSettings.UserIdentifier, DateTime.Now.Date.AddDays(-daysAgo));
            ServiceLogReport.Savelog(action, "0", "", new Dictionary<string, string> { ["k"] = "v" }, name);
        });
        return name;
    }

    [Fact]
    public void LogsOlderThanSixDaysAreDeletedUnsentAndTodaysIsKept()
    {
        // The logs are dated seven days ago, six days ago and today, on either side of the age
        // limit.
        string week = Log(7, "old"), six = Log(6, "recent"), today = Log(0, "today");
        Phone.Ui(() => new ServiceLogReport(LogType.ub).UploadLog("UBLogs"));
        // The six-day log disappears once it has been sent, so the wait ends after the upload.
        Phone.Until(() => !Phone.Exists("UBLogs/" + six));
        // The week-old log is deleted without being sent, and today's is kept and not sent; only
        // the six-day log appears, zipped, among the server's records.
        Assert.False(Phone.Exists("UBLogs/" + week));
        Assert.True(Phone.Exists("UBLogs/" + today));
        var sent = Stubs.Server.Records.Select(r => r.Values.GetValueOrDefault("file")).ToList();
        Assert.Contains(six + ".zip", sent);
        Assert.DoesNotContain(week + ".zip", sent);
        Assert.DoesNotContain(today + ".zip", sent);
    }
}

/// <summary>The controls' rules that a run can show: each control built from its XAML on the UI thread, given plain input.</summary>
[Collection("server")]
public class ControlRules
{
    public ControlRules(ServerFixture server) { Phone.Start(); }

    [Fact]
    public void TheVolumeSliderTakesATapWithNoOneListening()
    {
        double value = 0;
        Phone.Ui(() =>
        {
            // The slider is built from its XAML, and no handler is attached to it.
            var slider = new Galrinia.Controls.FsSliderV();
            // the track's Tap as the host raises it; the tap is at the top, so the volume is full
            var tap = typeof(System.Windows.UIElement).GetField("Tap", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            ((EventHandler<System.Windows.Input.GestureEventArgs>)tap.GetValue(slider.FindName("LayoutRoot")))(slider, new System.Windows.Input.GestureEventArgs());
            value = slider.PlayValue;
        });
        // The tap is expected to set PlayValue to 1, the full volume.
        Assert.Equal(1, value);
    }

    [Fact]
    public void MassTextBlockKeepsItsBlocksWithoutTextAndTakesAnEmptyBreakerAsNone()
    {
        // on a task, so that a split that never ends fails the test instead of holding it
        var split = Task.Run(() => Phone.Ui(() =>
        {
            // With a block size of 1, "a\nb" splits into two blocks.
            var text = new Galrinia.Controls.MassTextBlock { BlockSize = 1, Text = "a\nb" };
            // Clearing the text and changing the block size must keep the blocks already split.
            text.Text = null;
            text.BlockSize = 2;
            Assert.Equal(new[] { "a", "b" }, text.TextBlocks);
            text.Text = "a\nb";
            // An empty breaker counts as no breaker, so the whole text stays one block.
            text.BlockBreaker = "";
            Assert.Equal(new[] { "a\nb" }, text.TextBlocks);
        }));
        // The task has to finish within the timeout, or the test fails.
        Assert.True(split.Wait(Phone.Timeout), "timed out");
    }

    [Fact]
    public void EpisodePickerLoadsNoNextPageOfAListWithoutEpisodes()
    {
        Phone.Ui(() =>
        {
            // The list has no episodes, and the test passes only if loading the next page throws
            // nothing.
            var picker = new Galrinia.Controls.EpisodePicker { Episodes = new MediaEpisodeList() };
            picker.LoadNextItemsSource();
        });
    }
}
