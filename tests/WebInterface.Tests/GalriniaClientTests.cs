/*
 * Tests call GalriniaClient as the app does: a Fetch* call starts a request and returns whether it
 * started, the parsed result arrives through the matching completion event, and each test awaits
 * that event through a TaskCompletionSource bounded by 20 s. Fetch subscribes, starts and awaits;
 * Get adds that the client recorded no Error and the result is not a bad one. The server
 * collection gives every test the ServerFixture, which routes requests through a local server, so
 * the expected ids, counts and texts are that server's canned replies. One test changes the
 * server's Delay and puts it back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galrinia.WebInterface;
using Xunit;

/// <summary>Each job of 002 as the app calls it: a Fetch*, the typed completion event, the parsed result.</summary>
[Collection("server")]
public class GalriniaClientTests
{
    /// <summary>
    /// Bounds every wait, so an event that never fires fails the test instead of hanging it.
    /// </summary>
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Taking the fixture makes xUnit set up the server and proxy before the first test; the body
    /// needs nothing from it.
    /// </summary>
    public GalriniaClientTests(ServerFixture server) { }

    /// <summary>
    /// The handler is subscribed before the fetch starts, so a quick completion cannot be missed;
    /// RunContinuationsAsynchronously keeps the awaiting code from running inside the client's
    /// event handler, and TrySetResult ignores any later raise.
    /// </summary>
    static async Task<(GalriniaClient client, T result)> Fetch<T>(
        Action<GalriniaClient, AsyncIoCompletedHandler<T>> subscribe, Func<GalriniaClient, bool> fetch)
    {
        var client = new GalriniaClient();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        subscribe(client, (c, r) => done.TrySetResult(r));
        // A false return means nothing was started, so the test fails here instead of waiting out
        // the timeout.
        Assert.True(fetch(client));
        return (client, await done.Task.WaitAsync(Timeout));
    }

    /// <summary>
    /// T is limited to RequestResult so the result can be given to IsBadRequestResult.
    /// </summary>
    static async Task<T> Get<T>(Action<GalriniaClient, AsyncIoCompletedHandler<T>> subscribe, Func<GalriniaClient, bool> fetch)
        where T : RequestResult
    {
        var (client, result) = await Fetch(subscribe, fetch);
        Assert.Null(client.Error);
        Assert.False(RequestResult.IsBadRequestResult(result));
        return result;
    }

    /// <summary>
    /// Fetches detail for "m1", checks that it is a movie and returns its episode, which carries
    /// the hashid and the addresses the dispatch tests resolve.
    /// </summary>
    static async Task<MediaEpisode> Movie()
    {
        var detail = await Get<MediaDetailRequestResult>((c, h) => c.MediaDetailFetchCompleted += h, c => c.FetchMediaDetail(new MediaDetailRequestArgs("m1")));
        Assert.True(detail.data.IsMovie);
        return detail.data.pinfos.Movie;
    }

    /// <summary>
    /// The file address every dispatch and the redirect are expected to end at, built from the
    /// episode's hashid.
    /// </summary>
    static string FileUrl(MediaEpisode e) { return "http://media.video.example/file/" + e.hashid + ".mp4"; }

    [Fact]
    public async Task FocusImagesAndRecommendedList()
    {
        var focus = await Get<MediaFocusImageRequestResult>((c, h) => c.FocusImagesFetchCompleted += h, c => c.FetchFocusImages(new MediaFocusImageRequestArgs()));
        Assert.Equal(new[] { "m2", "t1", "v1" }, focus.data.Select(f => f.mid));
        Assert.EndsWith("/focus/m2.png", focus.data[0].image);

        var choice = await Get<MediaChoiceListRequestResult>((c, h) => c.RecommendedListFetchCompleted += h, c => c.FetchRecommendedList(new MediaChoiceListRequestArgs()));
        Assert.Equal(6, choice.data.Count);
        Assert.Equal("电影", choice.data[0].type_title);
        Assert.Equal("m3", choice.data[0].media_list[0].mid);
    }

    [Fact]
    public async Task ChannelAndMicroVideoListsFromRequestFactory()
    {
        // The Movie channel gives channel list arguments; with 5 items and 2 per page there are 3
        // pages, and page 2 holds the third and fourth items.
        var args = RequestFactory.CreateMeidaListRequest(RequestFactory.ChannelType.Movie);
        Assert.IsType<ChannelVideoListRequestArgs>(args);
        args.PageSize = 2;
        args.Page = 2;
        var page = await Get<MediaListRequestResult>((c, h) => c.MediaListFetchCompleted += h, c => c.FetchMediaList(args));
        Assert.Equal("5", page.data.num);
        Assert.Equal("3", page.data.pagenum);
        Assert.Equal(new[] { "m2", "m5" }, page.data.lists.Select(i => i.mid));

        // The same argument object is reused with page 1 and a region and order filter.
        args.Page = 1;
        args.Region = "us";
        args.OrderBy = "ka";
        var filtered = await Get<MediaListRequestResult>((c, h) => c.MediaListFetchCompleted += h, c => c.FetchMediaList(args));
        Assert.Equal(new[] { "m3", "m5" }, filtered.data.lists.Select(i => i.mid));

        // The micro video overload gives a different argument type, which the same FetchMediaList
        // call takes.
        var micro = RequestFactory.CreateMeidaListRequest(RequestFactory.MicroVideoType.Sport);
        Assert.IsType<MicroVideoListRequestArgs>(micro);
        var videos = await Get<MediaListRequestResult>((c, h) => c.MediaListFetchCompleted += h, c => c.FetchMediaList(micro));
        Assert.Equal(new[] { "s2", "s1" }, videos.data.lists.Select(i => i.mid));
        Assert.All(videos.data.lists, v => Assert.StartsWith("http://dispatch.video.example/mp4play?hash=", v.mpurl));
    }

    [Fact]
    public async Task TagsParsedThroughNewtonsoft()
    {
        var tv = await Get<MediaTagRequestResult>((c, h) => c.MediaTagFetchCompleted += h, c => c.FetchMediaTag(RequestFactory.CreateMediaTagRequest("tv")));
        Assert.Equal(new[] { "region", "cate", "rdate" }, tv.data.sort);
        Assert.Equal("类型", tv.data.Content["cate"].type_title);
        Assert.Equal(new[] { "", "drama", "costume" }, tv.data.Content["cate"].TagMaps["cn"].Select(t => t.key));

        var sport = RequestFactory.CreateMediaTagRequest("sport");
        Assert.IsType<MicroVideoTagRequestArgs>(sport);
        var tags = await Get<MediaTagRequestResult>((c, h) => c.MediaTagFetchCompleted += h, c => c.FetchMediaTag(sport));
        Assert.Equal("football", tags.data.Content["cate"].list[1].key);

        // The entertainment tag result reads the same reply with its dictionaries.
        using var http = new System.Net.Http.HttpClient();
        // Sent with a plain HttpClient, which goes through the fixture's proxy because the fixture
        // set HttpClient.DefaultProxy.
        var reply = await http.GetStreamAsync(RequestFactory.CreateMediaTagRequest("entertainments").RequestUrl);
        Assert.Equal("gossip", Json.Deserialize<EntertainmentTagRequestResult>(reply).data.Content["cate"].list[1].key);
    }

    [Fact]
    public async Task DetailWithLanguageLists()
    {
        var detail = await Get<MediaDetailRequestResult>((c, h) => c.MediaDetailFetchCompleted += h, c => c.FetchMediaDetail(new MediaDetailRequestArgs("t1")));
        var pinfos = detail.data.pinfos;
        Assert.True(detail.data.IsTV);
        Assert.Equal(2, pinfos.content.Languages);
        Assert.Equal(3, pinfos.TV.DefaultLocale.fsps.Count);
        int index;
        // FindEpisode returns the language list holding the hashid and sets index to its place
        // there, here 1.
        Assert.Same(pinfos.content.yylang, pinfos.content.FindEpisode(pinfos.content.yylang.fsps[1].hashid, out index));
        Assert.Equal(1, index);
    }

    [Fact]
    public async Task SearchAndSuggestions()
    {
        var found = await Get<MediaSearchResult>((c, h) => c.SearchCompleted += h, c => c.FetchMediaSearchResult(new MediaSearchArgs("雨夜")));
        // Records is unsigned, hence 1u.
        Assert.Equal(1u, found.data.Records);
        Assert.Equal("m5", found.data.lists[0].mid);

        var tips = await Get<MediaSearchSuggestion>((c, h) => c.SuggestionCompleted += h, c => c.FetchSearchSuggestion(new MediaSearchSuggestionArgs("Tom")));
        Assert.True(tips.data.Single().IsStaffType);
        Assert.Equal("Tom Hale", tips.data[0].key);
    }

    [Fact]
    public async Task RankingOfAChannelForAPeriod()
    {
        var rank = await Get<MediaRankingRequestResult>((c, h) => c.RankingListFetchCompleted += h,
                                                        c => c.FetchMediaRankingList(new MediaRankingRequestArgs("movie", RankType.DailyRank)));
        Assert.Equal(new[] { "m3", "m2", "m5", "m1", "m4" }, rank.data.Select(r => r.mediaid));
        Assert.Equal(new[] { RankingTrend.Steady, RankingTrend.Steady, RankingTrend.Ascend, RankingTrend.Descend, RankingTrend.Steady },
                     rank.data.Select(r => r.RankingTrend));
    }

    [Fact]
    public async Task PicturesPaged()
    {
        // The reply gives 3 pictures in total and 2 pages.
        var args = new MediaPictureRequestArgs("m3", 1, 2) { Pictype = PicType.still };
        var pictures = await Get<MediaPictureRequestResult>((c, h) => c.MediaPictureFetchCompleted += h, c => c.FetchMediaPicture(args));
        Assert.Equal("3", pictures.data.num);
        Assert.Equal("2", pictures.data.pagenum);
        Assert.Equal("http://img.video.example/pic/m3/s1_large.png", pictures.data.content[0].large_pic);
    }

    [Fact]
    public async Task CommentsPaged()
    {
        var comments = await Get<MediaCommentsRequestResult>((c, h) => c.MediaCommentsFetchCompleted += h,
                                                              c => c.FetchMediaComments(new MediaCommentsRequestArgs("m3", 2, 2)));
        // num is the total number of comments, 3, while this reply holds only one of them.
        Assert.Equal("3", comments.data.num);
        Assert.Equal("老周", comments.data.content.Single().uname);
    }

    [Theory]
    [InlineData("2.1.0.0", UpdateType.None)]
    [InlineData("1.6.0.0", UpdateType.Prompt)]
    [InlineData("1.0.0.0", UpdateType.Force)]
    public async Task UpdateCheck(string version, UpdateType expected)
    {
        var args = new AppUpdateRequestArgs("uid", "7.10.8858") { MyVersion = version };
        // Fetch is used instead of Get, so neither Error nor a bad result is checked here.
        var (_, info) = await Fetch<AppUpdateInformation>((c, h) => c.CheckForUpdateCompleted += h, c => c.CheckForUpdate(args));
        Assert.Equal(expected, info.UpdateType);
        Assert.Equal("2.1.0.0", info.LatestVersion);
        // The download address is checked only when an update is offered.
        if (expected != UpdateType.None)
            Assert.Equal("http://update.video.example/download/Galrinia_2.1.0.0.xap", info.UpdateAddress);
    }

    [Fact]
    public void UpdateVersionsCompareByNumber()
    {
        // Versions compare part by part as numbers: 10 beats 9, where a plain string comparison
        // would put "2.10" before "2.9".
        Assert.True(new AppUpdateInformation { version = "2.10.0.0" }.NewerThanVersion("2.9.0.0"));
    }

    [Fact]
    public async Task DispatchesGiveTheFile()
    {
        var movie = await Movie();
        // The fsp, mpurl and durl addresses go through three different dispatches, and each must
        // resolve to the same file.
        var fsp = await Get<FspDispatchResult>((c, h) => c.FspDispatchCompleted += h, c => c.FspDispatch(new FspDispatchRequestArgs(movie.fsp)));
        Assert.Equal(FileUrl(movie), fsp.data[0].url);

        var play = await Get<FspMp4PlayingDispatchResult>((c, h) => c.FspMp4PlayingDispatchCompleted += h,
                                                          c => c.FspMp4PlayingDispatch(new FspDispatchRequestArgs(movie.mpurl)));
        Assert.Equal(FileUrl(movie), play.playlist[0].urls[0]);

        var down = await Get<FspMp4DownloadDispatchResult>((c, h) => c.FspMp4DownloadDispatchCompleted += h,
                                                           c => c.FspMp4DownloadDispatch(new FspDispatchRequestArgs(movie.durl)));
        Assert.Equal(FileUrl(movie), down.urls[0]);
        // The size reported for download is the length of the file the server actually serves.
        Assert.Equal(new FileInfo(Path.Combine(Stubs.Server.Folder, "media", "sample.mp4")).Length.ToString(), down.attr.size);
    }

    [Fact]
    public async Task RedirectTracerFollowsTheRedirectToTheFile()
    {
        var movie = await Movie();
        var tracer = new HttpRedirectTracer();
        var done = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TraceCompleted can be raised at each step; the wait ends only on an error or once
        // RedirectFinish is set.
        tracer.TraceCompleted += (s, e) => { if (e != null || s.RedirectFinish) done.TrySetResult(e); };
        Assert.True(tracer.Begin(movie.purl));
        Assert.Null(await done.Task.WaitAsync(Timeout));
        // Exactly one redirect, straight to the file.
        Assert.Equal(new[] { FileUrl(movie) }, tracer.Redirects);
        Assert.Equal(FileUrl(movie), tracer.FinalRequest);

        // A relative Location can't be requested as it stands: the trace ends with an error rather than never.
        done = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The lambda captured the local done, so it completes the new source; the tracer itself is
        // reused.
        Assert.True(tracer.Begin(movie.purl + "?relative"));
        Assert.NotNull(await done.Task.WaitAsync(Timeout));
    }

    [Fact]
    public async Task ErrinfoReplyIsABadResult()
    {
        // An errinfo reply is not a transport error: Error stays null, yet the result counts as
        // bad.
        var (client, result) = await Fetch<MediaDetailRequestResult>((c, h) => c.MediaDetailFetchCompleted += h,
                                                                     c => c.FetchMediaDetail(new MediaDetailRequestArgs("nope")));
        Assert.Null(client.Error);
        Assert.Equal("no media nope", result.errinfo);
        Assert.True(RequestResult.IsBadRequestResult(result));
    }

    [Fact]
    public async Task CancelledFetchReportsIoCancelledAndNoResult()
    {
        // The 3 s server delay keeps the request in flight while it is cancelled.
        Stubs.Server.Delay = TimeSpan.FromSeconds(3);
        try
        {
            var client = new GalriniaClient();
            var done = new TaskCompletionSource<MediaDetailRequestResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.MediaDetailFetchCompleted += (c, r) => done.TrySetResult(r);
            Assert.True(client.FetchMediaDetail(new MediaDetailRequestArgs("m1")));
            client.CancelLastAsyncOperation();
            // A cancelled fetch still raises its event, with null, and sets IoCancelled.
            Assert.Null(await done.Task.WaitAsync(Timeout));
            Assert.True(client.IoCancelled);

            // A read cancelled by the next fetch completes into its own event. On the UI thread, as the pages fetch:
            // the cancelled read's completion is queued behind the second fetch.
            var busy = new GalriniaClient();
            var detail = new TaskCompletionSource<MediaDetailRequestResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            busy.MediaDetailFetchCompleted += (c, r) => detail.TrySetResult(r);
            // Both fetches are queued in one dispatcher call, so the second starts before the
            // first read completes and cancels it; the detail event then receives null.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                busy.FetchMediaDetail(new MediaDetailRequestArgs("m1"));
                busy.FetchFocusImages(new MediaFocusImageRequestArgs());
            });
            Assert.Null(await detail.Task.WaitAsync(Timeout));
        }
        finally
        {
            // Put back in finally so later tests in the collection run without the delay.
            Stubs.Server.Delay = TimeSpan.Zero;
        }
    }

    [Fact]
    public void MalformedAddressIsRefusedWithError()
    {
        var client = new GalriniaClient();
        // An address that cannot be parsed is refused at once: the call returns false and Error
        // holds the UriFormatException, with no event to wait for.
        Assert.False(client.FspDispatch(new FspDispatchRequestArgs("no address")));
        Assert.IsType<UriFormatException>(client.Error);
    }

    [Fact]
    public async Task FetchFromACompletionHandlerIsRefused()
    {
        bool? again = null;
        // The handler tries a second fetch from inside the completion and then passes the result
        // on, so the outer wait still ends.
        await Fetch<MediaFocusImageRequestResult>(
            (c, h) => c.FocusImagesFetchCompleted += (cl, r) => { again = cl.FetchFocusImages(new MediaFocusImageRequestArgs()); h(cl, r); },
            c => c.FetchFocusImages(new MediaFocusImageRequestArgs()));
        // again is null if the handler never ran, and Assert.False fails on null, so this also
        // shows the handler ran.
        Assert.False(again);
    }
}
