/*
 * Tests each app job against the Stubs.Server routes, through the same client, source and manager
 * calls a page makes, and check both what comes back and what the server recorded. Every
 * asynchronous call follows one pattern: subscribe first, start the call inside Phone.Ui, then
 * block on a TaskCompletionSource or poll with Phone.Until, so a completion cannot be missed. The
 * tests share process-wide state: AppGlobalData.Instance, DownloadManager.Instance, the server's
 * Records queue and isolated storage. So a test sets the channel or flags it depends on before it
 * uses them, and picks out its own records by host, path or a count taken first. Notes collects
 * download notifications for the Download test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using Galrinia;
using Galrinia.Caches;
using Galrinia.Contents;
using Galrinia.Controls;
using Galrinia.Download;
using Galrinia.Report;
using Galrinia.UI;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using MediaUtilities.Mp4Utilities.Mp4Process;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Xunit;

/// <summary>One test per job, each through the classes its page calls, the way the page calls them.</summary>
[Collection("server")]
public class Jobs
{
    /// <summary>
    /// The App from Phone.Start. PlayOnline and PlayHistory pass its PlayBackList field by ref, so
    /// the record writer can replace the list the app itself holds.
    /// </summary>
    readonly App _app;

    /// <summary>
    /// xUnit builds a new Jobs for each test, so Phone.Start runs before every test. The fixture
    /// comes from the "server" collection.
    /// </summary>
    public Jobs(ServerFixture server) { _app = Phone.Start(); }

    /// <summary>
    /// Checks success first, so a failed fetch fails on its ErrorLevel rather than on a cast. The
    /// ids keep the order of the result, and the callers compare whole sequences, so order matters.
    /// </summary>
    static List<string> Ids(ContentRequestCompletedArgs e, Func<object, string> id)
    {
        Assert.Equal(ErrorLevel.Succeeded, e.ErrorLevel);
        return e.Result.Cast<object>().Select(id).ToList();
    }

    /// <summary>
    /// For list sources whose result items are MediaItem.
    /// </summary>
    static List<string> Mids(ContentRequestCompletedArgs e) { return Ids(e, i => ((MediaItem)i).mid); }

    /// <summary>
    /// Each call gets a fresh GalriniaClient, so handlers from earlier fetches never fire here. The
    /// handler is attached before fetch runs, fetch must return true (the request was started), and
    /// the caller blocks until the completion hands over its result; TrySetResult ignores any
    /// second completion.
    /// </summary>
    internal static T Fetch<T>(Action<GalriniaClient, AsyncIoCompletedHandler<T>> subscribe, Func<GalriniaClient, bool> fetch)
    {
        var client = new GalriniaClient();
        var done = new TaskCompletionSource<T>();
        subscribe(client, (c, r) => done.TrySetResult(r));
        Phone.Ui(() => Assert.True(fetch(client)));
        return done.Wait();
    }

    internal static MediaDetailData Detail(string mid)
    {
        // Gives the detail data whose pinfos.Movie episode supplies the hashid and mpurl for
        // PlayOnline and Download.
        return Fetch<MediaDetailRequestResult>((c, h) => c.MediaDetailFetchCompleted += h, c => c.FetchMediaDetail(new MediaDetailRequestArgs(mid))).data;
    }

    /// <summary>Today's usage log, read on the UI thread, where the app appends to it.</summary>
    internal static string UsageLog()
    {
        // The value is read after Phone.Ui returns, so that call must have run the action by then.
        string log = null;
        Phone.Ui(() =>
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Today's file is the one whose name holds _yyyyMMdd_ for the current date. Single
                // throws when there is none or more than one, so the test fails there instead of
                // reading the wrong day.
                string today = store.GetFileNames("UBLogs/*").Single(f => f.Contains(DateTime.Now.ToString("_yyyyMMdd_")));
                // FileShare.ReadWrite allows the read while the app may still hold the file open
                // for appending.
                using (var reader = new StreamReader(store.OpenFile("UBLogs/" + today, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    log = reader.ReadToEnd();
            }
        });
        return log;
    }

    [Fact]
    public void BrowseChannel()
    {
        // The channel is global state; the source is built after it is set.
        AppGlobalData.Instance.ChannelPageParameters.Channel = "movie";
        var source = new ChannelContentSourceWithCache(new ChannelVideoListRequestArgs(10, 1) { OrderBy = "ka" }, true);
        // With five movies in pages of two, page 1 gives m3,m1, page 2 m2,m5 and page 3 only m4,
        // which carries the end-of-list message. That is the same order as the ranking in
        // Rankings.
        var first = Phone.Page(source, 1, 2);
        Assert.Equal(new[] { "m3", "m1" }, Mids(first));
        // The total of 5 is already known after the first page.
        Assert.Equal(5, source.Length);
        Assert.Equal(new[] { "m2", "m5" }, Mids(Phone.Page(source, 2, 2)));
        var last = Phone.Page(source, 3, 2);
        Assert.Equal(new[] { "m4" }, Mids(last));
        Assert.Equal("已经到最后一条记录了", last.Message);

        // Back two pages and on again: the page after is fetched ahead once more, so it shows without network.
        var paged = new ChannelContentSourceWithCache(new ChannelVideoListRequestArgs(1, 1) { OrderBy = "ka" }, false);
        // The walk ends on page 2, so the page fetched ahead is 3, which is then read offline.
        foreach (int page in new[] { 1, 2, 3, 2, 1, 2 })
            Phone.Page(paged, page, 1);
        Phone.Ui(() => { }); // the completion has asked for the page after
        // Offline, page 3 can only come from what was fetched ahead.
        Phone.Offline(() => Assert.Equal(new[] { "m2" }, Mids(Phone.Page(paged, 3, 1))));

        AppGlobalData.Instance.ChannelPageParameters.Channel = "sport";
        // Page size 20 holds both sport items in one page.
        var micro = new ChannelContentSourceWithCache(new MicroVideoListRequestArgs(20, 1) { MediaType = "sport" }, true);
        Assert.Equal(new[] { "s2", "s1" }, Mids(Phone.Page(micro, 1, 20)));

        // The same page again, now without network: the cache answers.
        Phone.Offline(() =>
        {
            // A new source with the same arguments, so the answer comes from the shared cache and
            // not from state of the first source.
            var again = new ChannelContentSourceWithCache(new MicroVideoListRequestArgs(20, 1) { MediaType = "sport" }, true);
            Assert.Equal(new[] { "s2", "s1" }, Mids(Phone.Page(again, 1, 20)));
        });
    }

    [Fact]
    public void FilterChannel()
    {
        AppGlobalData.Instance.ChannelPageParameters.Channel = "movie";
        // Tag directories and their order come from tags.data.sort for the movie channel.
        var tags = Fetch<MediaTagRequestResult>((c, h) => c.MediaTagFetchCompleted += h, c => c.FetchMediaTag(RequestFactory.CreateMediaTagRequest("movie")));
        MediaListRequestArgs initial = RequestFactory.CreateMeidaListRequest("movie");
        // Keyed like the tag sections and seeded from the default list request. The test later
        // reads the chosen values back from here, so the directories are expected to write their
        // selection into this dictionary.
        var bindings = new Dictionary<string, string>
        {
            ["cate"] = initial.Category, ["region"] = initial.Region, ["rdate"] = initial.RDate, ["karma"] = initial.Karma
        };
        var directories = tags.data.sort.Select(key => new TagDirectory(key, tags.data.Content[key], bindings, tags)).ToList();
        Assert.Equal(new[] { "类型", "地区", "年代", "评分" }, directories.Select(d => d.Title));
        TagDirectory region = directories[1], cate = directories[0];
        // Region is chosen by its displayed title, while cate is chosen below by its value.
        region.Selected = region.Tags.Single(t => t.title == "美国");
        cate.Select("drama");

        // A clone, so the default request stays unchanged.
        var args = (MediaListRequestArgs)initial.Clone();
        args.Region = bindings["region"];
        args.Category = bindings["cate"];
        IndexHistoryData history = AppGlobalData.Instance.IndexHistoryData;
        // The description joins the two chosen titles, category first, and the pushed record is
        // expected at index 0.
        history.Push(new IndexHistoryData.IndexRecord(args, cate.SelectedTitle + " " + region.SelectedTitle));
        Assert.Equal("剧情 美国", history.Records[0].Description);

        // The list request is rebuilt from the history record, as reopening a saved filter would
        // do; drama in the United States matches only m5.
        var source = new ChannelContentSourceWithCache(history.Records[0].Args, false);
        Assert.Equal(new[] { "m5" }, Mids(Phone.Page(source, 1, 10)));
    }

    [Fact]
    public void MediaDetail()
    {
        var model = new MediaDetailPageModel();
        var client = new MediaDetailCacheClient();
        var done = new TaskCompletionSource<bool>();
        // The model is updated before the completion is signalled, so the asserts after Wait see
        // the updated model.
        client.MediaDetailFetchCompleted += (c, r) => { model.Update(r); done.TrySetResult(true); };
        Phone.Ui(() => Assert.True(client.FetchMediaDetail(new MediaDetailRequestArgs("t1"))));
        done.Wait();

        Assert.Equal("长安街的日子", model.TextTitle);
        // t1 has three Mandarin and two Cantonese episodes, so both language panels show and the
        // neutral and variety panels do not.
        Assert.Equal(new[] { "第1集", "第2集", "第3集" }, model.TV.ZhCN.fsps.Select(e => e.taskname));
        Assert.Equal(new[] { "第1集(粤语)", "第2集(粤语)" }, model.TV.ZhHK.fsps.Select(e => e.taskname));
        Assert.Equal("国语剧集更新至共3集", model.TV.UpdateInfoZhCN);
        Assert.True(model.IsZhCNTVPanelVisible && model.IsZhHKTVPanelVisible);
        Assert.False(model.IsNeutralTVPanelVisible || model.IsVarietyPanelVisible);
    }

    [Fact]
    public void PlayOnline()
    {
        MediaEpisode movie = Detail("m2").pinfos.Movie;
        // The same address Stubs.Server's Dispatch builds from the hash.
        string file = "http://media.video.example/file/" + movie.hashid + ".mp4";

        // PlaybackPage.GetPurl's mpurl dispatch gives the address (its purl redirect is tested in WebInterface.Tests).
        var dispatch = Fetch<FspMp4PlayingDispatchResult>((c, h) => c.FspMp4PlayingDispatchCompleted += h, c => c.FspMp4PlayingDispatch(new FspDispatchRequestArgs(movie.mpurl)));
        Assert.Equal(file, dispatch.playlist[0].urls[0]);

        // As PlaybackPage.OnMediaRequestComplete: the header first, then the ranges the stream source asks for.
        Mp4MediaStreamSource.FirstRequestSize = 4096;
        var request = new ReqWebMediaData();
        request.PopTimeOutWindow += seconds => { };
        Mp4MediaStreamSource source = null;
        var ready = new TaskCompletionSource<bool>();
        int chunks = 0;
        // Handles each completed range. The first one builds the stream source from the header;
        // each later one is appended only if its length equals the range the source asked for, and
        // otherwise HasWrite is cleared and the chunk is dropped.
        void Chunk(Stream chunk)
        {
            chunks++;
            if (source != null && source.GetNextRequestRangeSize() != chunk.Length)
            {
                request.HasWrite = false;
                return;
            }
            if (source != null)
            {
                source.ApendStream(chunk);
                return;
            }
            var head = new MemoryStream();
            chunk.CopyTo(head);
            // The 4096-byte first request must cover the whole movie header, or the source could
            // not be built from it.
            Assert.True(Mp4MediaStreamSource.GetMovieHeadInfoNeedLength(chunk, out long headerLength) && head.Length > headerLength);
            request.CheckedTimeOut = true;
            // FileLength is the full length the server reported. Every hash serves the one sample
            // file.
            source = new Mp4MediaStreamSource(request.FileLength);
            // Records that the first range already delivered head.Length bytes.
            source.PlayRangeList.NextRequestRange.VitualSize = head.Length;
            source.RequestMoreData += request.OnRequestMoreData;
            source.ApendStream(head);
            request.HasWrite = true;
            ready.TrySetResult(true);
        }
        // An exception in the handler reaches ready, so ready.Wait throws instead of hanging.
        // After ready is set, TrySetException has no effect.
        request.MediaRequestComplete += (s, e) =>
        {
            try { Chunk(e.Result); }
            catch (Exception x) { ready.TrySetException(x); }
        };
        try
        {
            // Runs on the UI thread, as the page starts it.
            Phone.Ui(() => request.mediaStreamRequest(0, Mp4MediaStreamSource.FirstRequestSize, file));
            ready.Wait();
            source.OpenMedia();
            Assert.Null(source.Error);
            Assert.Equal(0, source.Seek(0));
            // Run off the test thread with a timeout, so a sample that never arrives fails the
            // test instead of blocking it.
            var sample = Task.Run(() => source.RequestSample(System.Windows.Media.MediaStreamType.Video));
            Assert.True(sample.Wait(Phone.Timeout) && sample.Result.Count > 0);
            Phone.Until(() => request.DownloadComplete);
            // The whole file was downloaded by the time DownloadComplete is set.
            Assert.Equal(request.FileLength, request.TotalDownloadSize);
            // At least one range after the header went through the RequestMoreData path.
            Assert.True(chunks >= 2);
        }
        finally
        {
            // Runs even on failure, so no request or source keeps fetching into later tests.
            request.ResetPropertys();
            if (source != null) { source.MediaStoped = true; source.Dispose(); }
        }

        // A request made before any address is known has nothing to retry: it returns at once.
        var early = new ReqWebMediaData();
        early.PopTimeOutWindow += seconds => { };
        // The timeout turns a hang into a failure, and the finally unhooks the timeout callback
        // that the request subscribed.
        try { Assert.True(Task.Run(() => early.mediaStreamRequest(0, Mp4MediaStreamSource.FirstRequestSize)).Wait(Phone.Timeout)); }
        finally { early.ResetPropertys(); WebTimeOut.TimeOutCall -= early.TimeoutChecK; }

        // The play record, as PlaybackPage.WriteToIsolatedStorage keeps it for the history list.
        var record = new RecordElement { mid = movie.mid, hashid = movie.hashid, medianame = movie.medianame, purl = file, mpurl = movie.mpurl, Position = "00:00:01", mediaType = RecordFileType.NET };
        // Written through the app's own list, so the same instance must then be the last entry the
        // app hands out.
        WRPlayRecord.WriteRecordFile(ref _app.PlayBackList, record);
        Assert.Same(record, AppGlobalData.GetPlayBackList().RecordList.Last());
    }

    [Fact]
    public void Download()
    {
        // Created before the download starts, so the DownloadCreated notification is caught.
        var notes = new Notes();
        MediaEpisode movie = Detail("m4").pinfos.Movie;
        NewDownloadArgs args = UIHelper.PrepareDownload(movie);
        args.mtype = "movie";
        bool created = false;
        Phone.Ui(() => created = DownloadManager.Instance.NewDownload(args));
        Assert.True(created);
        notes.Until(movie.hashid, DownloadNotificationType.DownloadCompleted);
        // Only these two types, in this order, may be reported for the hash.
        Assert.Equal(new[] { DownloadNotificationType.DownloadCreated, DownloadNotificationType.DownloadCompleted }, notes.Of(movie.hashid));
        Assert.Equal("/download/" + movie.hashid, AppGlobalData.GetLocalMediaFilePath(movie.hashid));
        // The stored file must be exactly as long as sample.mp4, which the server sends for every
        // hash.
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        using (var stream = store.OpenFile("/download/" + movie.hashid, FileMode.Open))
            Assert.Equal(new FileInfo(Path.Combine(Stubs.Server.Folder, "media", "sample.mp4")).Length, stream.Length);

        // Removing deletes the local file, so the path lookup then gives null.
        Phone.Ui(() => Assert.True(DownloadManager.Instance.RemoveDownload(movie.hashid)));
        notes.Until(movie.hashid, DownloadNotificationType.DownloadRemoved);
        Assert.Null(AppGlobalData.GetLocalMediaFilePath(movie.hashid));
    }

    [Fact]
    public void Search()
    {
        var data = new SearchPageData();
        // An empty query loads the top keywords.
        Phone.Ui(() => data.UpdateSuggestion(string.Empty));
        // the lists are filled on the UI thread, so they are read there
        List<string> Keys(IEnumerable<SearchTipData> tips) { List<string> keys = null; Phone.Ui(() => keys = tips.Select(t => t.key).ToList()); return keys; }
        // The lists fill asynchronously, so the test polls before comparing.
        Phone.Until(() => Keys(data.TopKeywords).Count > 0);
        Assert.Equal(new[] { "长安街的日子", "春天的约定", "星海漂流", "风之旅人", "远山的回声", "夜话", "最后一班地铁", "小熊的森林" }, Keys(data.TopKeywords));
        Phone.Ui(() => data.UpdateSuggestion("Tom"));
        Phone.Until(() => Keys(data.Suggestions).Count > 0);
        Assert.Equal("Tom Hale", Keys(data.Suggestions).Single());

        data.ContentSource = new SearchContentSource(new MediaSearchArgs("最后一班", 12, 1, "all"));
        Assert.Equal(new[] { "m2", "e1" }, Ids(Phone.Page(data.ContentSource, 1, 12), i => ((MediaSearchResultItem)i).mid));
        Phone.Until(() => UsageLog().Contains("ubsearch,"));
        // The usage log line holds the keyword URI-escaped, followed by ",1,1,".
        Assert.Contains("," + Uri.EscapeDataString("最后一班") + ",1,1,", UsageLog().Split('\n').Single(l => l.StartsWith("ubsearch,")));
        Phone.Ui(() => data.UpdateSuggestion("长安"));
        Phone.Until(() => Keys(data.Suggestions).Contains("长安街的日子"));
        // The suggestion's own type is passed to the search, so that search returns only t1.
        SearchTipData tip = data.Suggestions.First(t => t.key == "长安街的日子");
        data.ContentSource = new SearchContentSource(new MediaSearchArgs(tip.key, 12, 1, tip.type));
        Assert.Equal(new[] { "t1" }, Ids(Phone.Page(data.ContentSource, 1, 12), i => ((MediaSearchResultItem)i).mid));

        // A page's answer still names that page once the next one is asked for.
        var paged = new SearchContentSource(new MediaSearchArgs("最后一班", 1));
        var first = Phone.Page(paged, 1, 1);
        Phone.Page(paged, 2, 1);
        Assert.Equal(1, ((MediaSearchArgs)first.Request).Page);
    }

    [Fact]
    public void Rankings()
    {
        var model = new TopRankingModel();
        // Builds the ranking list for the movie channel. Each rank is then fetched by its RankType
        // and fed back as the rank page does it.
        model.Update("movie");
        foreach (var rank in model.Ranks)
        {
            var result = Fetch<MediaRankingRequestResult>((c, h) => c.RankingListFetchCompleted += h, c => c.FetchMediaRankingList(new MediaRankingRequestArgs("movie", rank.RankType)));
            rank.Update(rank.RankType, result);
        }
        Assert.Equal(StringTable.AppRankCaptionMovie, model.PageTitle);
        Assert.All(model.Ranks, r => Assert.True(r.Loaded));
        var daily = model.Ranks[0].TopRankingItems;
        Assert.Equal(new[] { "星海漂流", "最后一班地铁", "雨夜侦探", "远山的回声", "开心一家人" }, daily.Select(i => i.Name));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, daily.Select(i => i.Rank));
        // The third entry rose and the fourth fell.
        Assert.Equal("../Images/trend.ascend.png", daily[2].TrendIcon);
        Assert.Equal("../Images/trend.descend.png", daily[3].TrendIcon);
        // The third ranking gives the same order as the "ka" channel order in BrowseChannel.
        Assert.Equal(new[] { "m3", "m1", "m2", "m5", "m4" }, model.Ranks[2].TopRankingItems.Select(i => i.Data.mediaid));
    }

    [Fact]
    public void PicturesAndComments()
    {
        var pictures = new PictureContentSource(new MediaPictureRequestArgs("m3", 1, 10));
        var pages = Enumerable.Range(1, 3).Select(p => Phone.Page(pictures, p, 2)).ToList();
        // Five pictures in pages of two gives 2, 2 and 1.
        Assert.Equal(new[] { 2, 2, 1 }, pages.Select(p => p.Result.Count));
        // Convert maps the raw item to the view model the page binds.
        Assert.EndsWith("/pic/m3/s3_large.png", ((MediaPictureViewModel)pictures.Convert(pages[2].Result.Cast<object>().Single())).LargePic);
        Assert.Equal("已经到最后一条记录了", pages[2].Message);

        var comments = new CommentContentSource(new MediaCommentsRequestArgs("m3", 1, 10));
        var firstComments = Phone.Page(comments, 1, 2);
        Assert.Equal(new[] { "moonlight", "星河" }, Ids(firstComments, c => ((MediaCommentsResultItem)c).uname));
        Assert.Equal(new[] { "老周" }, Ids(Phone.Page(comments, 2, 2), c => ((MediaCommentsResultItem)c).uname));
        // The first answer still names page 1 after page 2 was asked for.
        Assert.Equal(1, ((MediaCommentsRequestArgs)firstComments.Request).Page);
    }

    [Fact]
    public void ClearCache()
    {
        var cached = new MediaDetailCacheClient();
        var done = new TaskCompletionSource<bool>();
        // Subscribed before the fetch starts, so the completion cannot be missed.
        cached.MediaDetailFetchCompleted += (c, r) => done.TrySetResult(true);
        Phone.Ui(() => cached.FetchMediaDetail(new MediaDetailRequestArgs("c1")));
        done.Wait();
        var opened = new TaskCompletionSource<bool>();
        // Opening an image adds an image table row, so both stores have something to clear.
        Phone.Ui(() => ImagesManager.Instance.GetImage("http://img.video.example/picture/c1.png").ImageOpened += (s, e) => opened.TrySetResult(true));
        opened.Wait();
        string key = new MediaDetailRequestArgs("c1").RequestUrl;
        // The cache row for a request is found by its request URL.
        string file = CacheDataBase.Instance.ThreadSafeFind(key).FilePath;
        // The files to delete come from both the detail cache and the image cache, gathered before
        // clearing; afterwards none of them may remain.
        var files = CacheItem.GetNeedDeleteFiles().Concat(ImageTable.GetNeedDeleteFiles()).ToList();
        Assert.Contains(file, files);

        var cleared = new TaskCompletionSource<bool>();
        // Subscribed before AsyncClearCache starts.
        CacheManager.Instance.ClearCompleted += () => cleared.TrySetResult(true);
        CacheManager.Instance.AsyncClearCache();
        cleared.Wait();
        Assert.Null(CacheDataBase.Instance.ThreadSafeFind(key));
        Assert.DoesNotContain(files, Phone.Exists);
    }

    [Fact]
    public void PlayHistory()
    {
        var record = new RecordElement { mid = "t2", hashid = "h-t2", medianame = "春天的约定", Position = "00:12:00", EpsIndex = 1, mediaType = RecordFileType.NET };
        WRPlayRecord.WriteRecordFile(ref _app.PlayBackList, record);
        // Ends the run.
        PhoneApplicationService.Current.Close();

        // The next run reads the list back at launch.
        _app.PlayBackList = null;
        // With the in-memory list gone, the record can only come back from storage at launch.
        Phone.Ui(() => PhoneApplicationService.Current.Launch());
        RecordElement read = AppGlobalData.GetPlayBackList().RecordList.Single(r => r.mid == "t2");
        Assert.Equal(new object[] { "h-t2", "春天的约定", "00:12:00", 1 }, new object[] { read.hashid, read.medianame, read.Position, read.EpsIndex });

        // The local history matches by hashid even once the net history has been opened: two downloaded episodes stay two.
        var local = new WRPlayRecord();
        // The local and the network history lists are set up one after the other, as when both
        // history pages have been opened.
        local.Initial(AppSettings.PlaybackLocalFile, RecordFileType.LOCAL);
        new WRPlayRecord().Initial(AppSettings.PlaybackHistoryFile, RecordFileType.NET);
        local.WriteRecordFile(new RecordElement { mid = "t1", hashid = "h-t1-1", mediaType = RecordFileType.LOCAL });
        local.WriteRecordFile(new RecordElement { mid = "t1", hashid = "h-t1-2", EpsIndex = 1, mediaType = RecordFileType.LOCAL });
        // The two records share a mid but differ in hashid, so both stay.
        Assert.Equal(new[] { "h-t1-1", "h-t1-2" }, local.Records.RecordList.Select(r => r.hashid));
    }

    [Fact]
    public void Feedback()
    {
        // Stubs.Server's Feedback answers "ok" only when these five fields are all present and
        // non-empty. askDescription holds a space, an ampersand and Chinese text, which must
        // arrive unchanged.
        var form = new Dictionary<string, object>
        {
            ["cli"] = "winphone", ["type"] = "25", ["askDescription"] = "播放 & 暂停", ["contact-value"] = "winphone@mail.example", ["ver"] = AppSettings.ApplicationVersion
        };
        string Post(IDictionary<string, object> fields)
        {
            var answer = new TaskCompletionSource<string>();
            Phone.Ui(() =>
            {
                var post = new HttpPostHelper();
                // CheckAccess is appended to the answer, so "okTrue" means the reply was "ok" and
                // came on the UI thread. On an error its message takes the place of the reply, so
                // a failed assert shows it.
                post.DownloadStringCompleted += (s, e) => answer.TrySetResult((e.Error == null ? e.Result : e.Error.Message) + System.Windows.Deployment.Current.Dispatcher.CheckAccess());
                post.PostData("http://feedback.example/api/zeus_feedback", fields);
            });
            return answer.Wait();
        }
        // the reply comes back on the UI thread, where the page resets its form
        Assert.Equal("okTrue", Post(form));
        // The server kept the form as it parsed it, so these values show the encoding survived.
        var sent = Stubs.Server.Records.Last(r => r.Host == "feedback.example").Values;
        Assert.Equal(new[] { "播放 & 暂停", AppSettings.ApplicationVersion }, new[] { sent["askDescription"], sent["ver"] });

        // A file part ends with its line break too, so the field after it arrives.
        var attached = new Dictionary<string, object> { ["log.zip"] = new byte[] { 80, 75 } };
        // The file part is added first and the text fields after it, and the reply is "ok" only if
        // all five still arrive.
        foreach (var field in form) attached.Add(field.Key, field.Value);
        Assert.Equal("okTrue", Post(attached));
    }

    [Fact]
    public void StartTiles()
    {
        // Only the movie and ranking tiles are pinned, so every other flag must stay false.
        ShellTile.Create(new Uri("/UI/TileToChannelPage.xaml?channel=movie", UriKind.Relative), new StandardTileData());
        ShellTile.Create(new Uri("/UI/TileToChannelPage.xaml?ranking=ranking", UriKind.Relative), new StandardTileData());
        TileMsg tiles = _app.OpenTileMsg();
        Assert.True(tiles.MovieTile && tiles.RankingTile);
        Assert.False(tiles.TVTile || tiles.CartoonTile || tiles.VarietyTile || tiles.EntertainmentTile || tiles.SportTile);
        // Reading the tiles leaves tile.json behind.
        Assert.True(Phone.Exists("tile.json"));
    }

    [Fact]
    public void StatisticsAndLogs()
    {
        // The main page may have reported a boot already: this one is the record that follows.
        int boots = Stubs.Server.Records.Count(r => r.Path == "/ecom_mobile/bootstrap");
        Phone.Ui(() => _app.ReportBoot());
        Phone.Until(() => Stubs.Server.Records.Count(r => r.Path == "/ecom_mobile/bootstrap") > boots);
        // Stubs.Server's Stat keeps the query string, so these values are the parameters of the
        // boot report.
        var boot = Stubs.Server.Records.Last(r => r.Path == "/ecom_mobile/bootstrap").Values;
        // mac carries the user identifier, and nt and ok are both "1".
        Assert.Equal(new[] { AppSettings.UserIdentifier, AppSettings.ApplicationVersion, "1", "1" }, new[] { boot["mac"], boot["ver"], boot["nt"], boot["ok"] });
        Assert.StartsWith("winphone_", boot["dev"]);
        Assert.Contains("bootstrap,", UsageLog());

        // Yesterday's usage log goes up once the switch says so, and is deleted on the server's "1".
        string old = LogRules.Log(1, "ubhomebtn");
        // The upload flag is asked from update.example, which answers "1" only when client, ver
        // and mac are all non-empty.
        Phone.Ui(() => new ServiceLogReport(LogType.ub).GetUploadFlag());
        Phone.Until(() => !Phone.Exists("UBLogs/" + old));
        // The switch request must have sent client=winphone.
        Assert.Contains(Stubs.Server.Records, r => r.Host == "update.example" && r.Values["client"] == "winphone");
        // LogUpload keeps the multipart file name under "file" and each zip entry under its full
        // name. The upload is therefore the zip of the old log, with an entry of the same name
        // holding the logged button.
        Assert.Contains(Stubs.Server.Records, r => r.Values.GetValueOrDefault("file") == old + ".zip" && r.Values[old].Contains("ubhomebtn"));

        // A crash on the UI thread: App goes back to the main page, and that navigation saves and uploads the report.
        System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => throw new InvalidOperationException("崩溃"));
        // Polls until a crash upload reaches the server.
        Phone.Until(() => Stubs.Server.Records.Any(r => r.Values.GetValueOrDefault("type") == "crash"));
        var crash = Stubs.Server.Records.First(r => r.Values.GetValueOrDefault("type") == "crash");
        // The zip entry is named after the file without ".zip".
        string name = crash.Values["file"].Replace(".zip", "");
        Assert.Contains("[崩溃]", crash.Values[name]);
        // The local crash report is deleted after the upload.
        Phone.Until(() => !Phone.Exists("CrashLogs/" + name));
    }

    [Fact]
    public void Images()
    {
        string url = "http://img.video.example/poster/c2.png";
        var opened = new TaskCompletionSource<bool>();
        Phone.Ui(() => ImagesManager.Instance.GetImage(url).ImageOpened += (s, e) => opened.TrySetResult(true));
        opened.Wait();
        // The downloaded image is looked up in the database by its URL.
        ImageTable row = ImageDataBase.ThreadSafeGetImageTableFromDataBase(url);
        var png = new MemoryStream();
        row.GetImageStream().CopyTo(png);
        // Stubs.Server's Png writes these four bytes first, so the stored stream is the PNG the
        // server sent.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.ToArray().Take(4));

        // A batch naming one url twice keeps one row for it.
        string twice = "http://img.video.example/poster/twice.png";
        // Both tables have the same URL; one row must still be found.
        ImageDataBase.AddAllItemsToDataBase(new[] { ImageTable.CreateImageTable(twice, png), ImageTable.CreateImageTable(twice, png) });
        Assert.NotNull(ImageDataBase.ThreadSafeGetImageTableFromDataBase(twice));

        // Without network the poster comes from the cache at once: each call gets a new image with its picture set
        // (an image still downloading would be handed out again).
        Phone.Offline(() => Phone.Ui(() => Assert.NotSame(ImagesManager.Instance.GetImage(url), ImagesManager.Instance.GetImage(url))));
        // The offline calls must not have replaced the row's image file.
        Assert.Equal(row.ImagePath, ImageDataBase.ThreadSafeGetImageTableFromDataBase(url).ImagePath);
    }

    [Fact]
    public void AppStateAnd3GPrompt()
    {
        AppGlobalData.Instance.ChannelPageParameters.Channel = "variety";
        // Saved state that must come back: page 3 of the sport micro-video list.
        AppGlobalData.Instance.ChannelIndexParameters.IndexArgs = new MicroVideoListRequestArgs(20, 3) { MediaType = "sport" };
        // Deactivation saves the state; the values are then overwritten, so only a restore can
        // bring them back.
        PhoneApplicationService.Current.Deactivate();
        AppGlobalData.Instance.ChannelPageParameters.Channel = "tv";
        AppGlobalData.Instance.ChannelIndexParameters.IndexArgs = null;
        // false makes this a resume in which the saved state is read back.
        Phone.Ui(() => PhoneApplicationService.Current.Activate(false));
        Assert.Equal("variety", AppGlobalData.Instance.ChannelPageParameters.Channel);
        // The restored args must have their original type, not just their values.
        var args = Assert.IsType<MicroVideoListRequestArgs>(AppGlobalData.Instance.ChannelIndexParameters.IndexArgs);
        Assert.Equal(new object[] { "sport", 3 }, new object[] { args.MediaType, args.Page });

        // Asked on mobile broadband, which clears the flag; on WiFi nothing is asked.
        Assert.True(FileHelper.Get3GPromptFlag());
        // The finally puts the network type back to WiFi even if the wait fails, so later tests do
        // not run on mobile broadband.
        try
        {
            // A mobile broadband network is what triggers the prompt.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.MobileBroadbandGsm;
            App.Show3GPromptIfNeeded();
            Phone.Until(() => !FileHelper.Get3GPromptFlag());
        }
        finally { NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211; }
        // The flag is set again so the WiFi call can be seen to leave it alone.
        FileHelper.Set3gPromptFlag(true);
        App.Show3GPromptIfNeeded();
        // Waits until the app sees WiFi before checking that the flag is still set.
        Phone.Until(NetworkUtility.CheckCurrentNetworkTypeIsWIFI);
        Assert.True(FileHelper.Get3GPromptFlag());
    }
}

/// <summary>Keeps the download notifications, in the order the UI thread gets them.</summary>
class Notes
{
    /// <summary>
    /// Filled on the UI thread and read by the test thread, so every access is taken under its
    /// lock.
    /// </summary>
    readonly List<DownloadNotificationArgs> _all = new List<DownloadNotificationArgs>();

    public Notes()
    {
        // Subscribed on the UI thread, where the notifications are raised.
        Phone.Ui(() => DownloadManager.Instance.DownloadNotification += (s, e) => { lock (_all) _all.Add(e); });
    }

    /// <summary>
    /// Enumerable.Last throws when the hash has no notification.
    /// </summary>
    public DownloadNotificationArgs Last(string hash)
    {
        lock (_all) return _all.Last(n => n.TaskHash == hash);
    }

    /// <summary>
    /// Returns a copy taken under the lock, so the caller can use it while more notifications
    /// arrive.
    /// </summary>
    public List<DownloadNotificationType> Of(string hash)
    {
        lock (_all) return _all.Where(n => n.TaskHash == hash).Select(n => n.NotificationType).ToList();
    }

    /// <summary>
    /// Polls until a notification of that type has been seen for the hash.
    /// </summary>
    public void Until(string hash, DownloadNotificationType type)
    {
        Phone.Until(() => Of(hash).Contains(type));
    }
}
