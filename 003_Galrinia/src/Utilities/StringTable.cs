/*
 * Collects the app's user-facing Chinese text as compile-time constants, grouped into regions for
 * channels and filter pages, the ranking page, download states, prompts, and format patterns. Each
 * channel tag sits beside its display caption, and the tags are the values code switches on;
 * TopRankingModel.PageTitle, for instance, maps a tag to its ranking caption. Strings in the
 * format region either carry composite-format placeholders or are labels to which a value is
 * appended.
 */
using Galrinia.UI;
using System;

namespace Galrinia.Utilities
{
    /// <summary>
    /// Holds only constants, which are read through the type name.
    /// </summary>
    public class StringTable
    {
        /*       The string table for a movie / video browser
         *  ------------------------------------------------
         *  
         *  include...
         *  
         *  1). Channels
         *  2). Search Assist
         *  3). Search Bar
         *  4). Media promotions
         *  5). Download
         *  6). Error message
         *  7). Tip and UI components
         *  
         *  ------------------------------------------------
         */

        #region  Application string ids.

        /// <summary>
        /// Publisher name
        /// </summary>
        public const string AppPublisher = "悦看";

        /// <summary>
        /// Movie type tags
        /// </summary>
        public const string AppChannelTagMovie = "movie";
        /// <summary>
        /// Each channel pairs a lowercase tag, which code compares channel strings against, with
        /// the caption shown to the user. The tag text must match the channel values used
        /// elsewhere.
        /// </summary>
        public const string AppChannelCaptionMovie = "电影";

        /// <summary>
        /// TeleVision tv serial tags
        /// </summary>
        public const string AppChannelTagTV = "tv";
        public const string AppChannelCaptionTV = "电视剧";

        /// <summary>
        /// Cartoon tags
        /// </summary>
        public const string AppChannelTagCartoon = "cartoon";
        public const string AppChannelCaptionCartoon = "动漫";

        /// <summary>
        /// Variety Tags
        /// </summary>
        public const string AppChannelTagVariety = "variety";
        public const string AppChannelCaptionVariety = "综艺";

        /// <summary>
        /// 精选
        /// </summary>
        public const string AppChannelTagRecommended = "recommended";
        public const string AppChannelCaptionRecommended = "精选";

        /// <summary>
        /// 娱乐
        /// </summary>
        public const string AppChannelTagEntertainments = "entertainments";
        public const string AppChannelCaptionEntertainment = "娱乐";

        /// <summary>
        /// 排行榜
        /// </summary>
        public const string AppChannelTagRanking = "ranking";
        public const string AppChannelCaptionRanking = "悦看榜";

        /// <summary>
        /// 五星体育
        /// </summary>
        public const string AppChannelTagSport = "sport";
        public const string AppChannelCaptionSport = "五星体育";

        /// <summary>
        /// Movie filter order bys
        /// </summary>
        public const string AppIndexMoviePage = "电影筛选";
        /// <summary>
        /// Filter page titles exist for movie, TV, cartoon, variety, entertainment and sport, but
        /// not for the recommended or ranking channels.
        /// </summary>
        public const string AppIndexTVPage = "电视剧筛选";
        public const string AppIndexCartoonPage = "动漫筛选";
        public const string AppIndexVarietyPage = "综艺筛选";
        public const string AppIndexEntertainmentPage = "娱乐筛选";
        /// <summary>
        /// 体育筛选
        /// </summary>
        public const string AppIndexSportPage = "体育筛选";


        /// <summary>
        /// 搜索提示
        /// </summary>
        public const string AppSearchBoxHint = "输入片名、主演或导演";

        /// <summary>
        /// 剧集页面的Title
        /// </summary>
        public const string AppEpisodePageTitle = "剧集";

        /// <summary>
        /// Index Filter History
        /// </summary>
        public const string AppIndexHistory = "筛选历史";
        /// <summary>
        /// Label for the all choice.
        /// </summary>
        public const string AppAll = "全部";

        /// <summary>
        /// Index Orderbys
        /// </summary>
        public const string AppChannelOrderPl = "最热";
        /// <summary>
        /// Four sort-order captions.
        /// </summary>
        public const string AppChannelOrderMo = "更新";
        public const string AppChannelOrderKa = "评分";
        public const string AppChannelOrderRe = "上映";

        #endregion
        #region Ranking page.

        /// <summary>
        /// Tag
        /// </summary>
        public const string AppRankCaptionMovie = "电影指数榜";
        /// <summary>
        /// TopRankingModel.PageTitle maps the movie, TV, cartoon and variety tags to these
        /// captions. The three rank-type strings are the daily, weekly and total titles chosen by
        /// TopRankingDetailData.Title.
        /// </summary>
        public const string AppRankCaptionTV = "电视剧指数榜";
        public const string AppRankCaptionCartoon = "动漫指数榜";
        public const string AppRankCaptionVariety = "综艺指数榜";
        public const string AppRankTypeDaily = "每日";
        public const string AppRankTypeWeekly = "每周";
        public const string AppRankTypeTotal = "全榜";

        #endregion
        #region Download.

        /// <summary>
        /// Labels for download states, from waiting through downloading, suspended, complete and
        /// failed.
        /// </summary>
        public const string AppDownload = "下载";

        public const string AppAlreadyDownloaded = "已下载";

        public const string AppDownloading = "正在下载";

        public const string AppDownloadSuspended = "已暂停";

        public const string AppDownloadComplete = "下载完成";

        public const string AppDownloadWaiting = "等待中";

        /// <summary>
        /// The waiting variants name the condition a download is held for: external power, a
        /// suitable network, or WiFi.
        /// </summary>
        public const string AppDownloadWaitingForExternalPower = "此下载需要电源连接";

        public const string AppDownloadWaitingForNonVoiceBlockingNetwork = "此下载不支持您当前的网络";

        public const string AppDownloadWaitingForWiFi = "此下载需要WiFi网络";

        public const string AppDownloadPending = "任务被挂起";

        public const string AppDownloadFailed = "下载失败";

        #endregion
        #region Application prompts.

        public const string PromptTitle = "悦看 - 提示";
        public const string PromptUpdateTitle = "更新提示";
        public const string PromptAlreadyUpToDate = "已经是最新版本";

        /// <summary>
        /// Concatenating two literals, one of them verbatim, still yields a single compile-time
        /// constant, so the value can stay const.
        /// </summary>
        public const string PromptOptionalUpdate = "检测到可用更新, 建议您请点击"
            + @"确定进行更新";

        public const string PromptForceUpdate = "检测到重要更新, 您必须更新才"
            + @"可以继续使用";
		
		public const string PromptNotFound = "没有找到相关结果!";
		
		public const string PromptNoMoreData = "已经到最后一条记录了";

		/// <summary>
		/// Two near-identical waiting prompts; they are separate constants and can be changed
		/// independently.
		/// </summary>
		public const string PromptNetworkWait = "数据读取中, 请稍等...";
        public const string PromptLoading = "数据加载中, 请稍等...";

        public const string PromptDataError = "数据连接似乎出现问题了!";
        public const string PromptNetworkError = "网络连接错误! 请检查您的网络设置.";
        public const string PromptServerError = "很抱歉, 服务器正忙, 请稍候再试";
        public const string PromptNoConnection = "没有可用的网络连接, 请检查您的网络设置";
        public const string PromptHistoryEmpty = "还没有任何历史记录!";

        public const string PromptDownload = "下载提示";
        public const string PromptDownloadLimit = "下载数量已达到上限, 请清理一部分下载后重试";

        public const string PromptAppExit = "确定退出悦看电影吗?";

        public const string PromptAppCrash = "很抱歉, 悦看遇到了严重问题, 发送错误报告请点击确定";

        public const string PromptVideoNotSupported = "设备暂时不能播放该视频, 您可以试试其他视频内容!";

        public const string PromptBuffering = "正在缓冲...";

        public const string PromptTimeOut = "加载超时,是否继续？";

        public const string PromptConfirmClearDownload = "您确定需要删除所有的下载任务吗?";

        public const string PromptNotAvailableConnect = "网络断开，是否进入下载管理观看本地视频？";

        public const string PromptUseMobileBroadband = "正在使用3G网络，产生的流量费用请咨询网络提供商，悦看不收取任何费用";
        #endregion
        #region Format and snippets.

        /// <summary>
        /// {0} is the composite-format slot for the result count.
        /// </summary>
        public const string FormatSearchResult = "共搜索到{0}条相关记录";

        /// <summary>
        /// The three TV update formats differ only in the audio track named before {0}.
        /// </summary>
        public const string FormatTVNeutralUpdate = "原声剧集更新至{0}";
        public const string FormatTVZhCNUpdate = "国语剧集更新至{0}";
        public const string FormatTVZhHKUpdate = "粤语剧集更新至{0}";

        public const string FormatVarietyUpdate = "节目更新至{0}";

        /// <summary>
        /// These labels end in a colon and spaces and hold no placeholder, so the value is appended
        /// after them.
        /// </summary>
        public const string FormatDirector = "导演 :   ";
        public const string FormatActor = "主演 :   ";
        public const string FormatCategory = "题材 :   ";
        public const string FormatRelease = "首映 :   ";

        public const string FormatRates = "{0}次评价";

        public const string FormatPlotsWait = "正在努力加载数据...";

        /// <summary>
        /// 程序版本展示文本
        /// </summary>
        public const string FormatAppVersionText = "WinPhone版V";

        /// <summary>
        /// Escaped quotes wrap the title placed in {0}.
        /// </summary>
        public const string FormatDownloadAdded = "\"{0}\"已添加至下载列表";

        public const string FormatDownloadComplete = "\"{0}\"已下载完成 :)";

        public const string FormatDownloadFailed = "\"{0}\"下载失败, 您可以稍后重试 :(";

        /// <summary>
        /// {0} takes the download count and {1} the size, which is followed directly by a literal
        /// B.
        /// </summary>
        public const string FormatTotalDownloadSize = "共{0}个下载, 总计占用存储空间{1}B";

        public const string FormatNoDownload = "下载任务列表为空";

        #endregion

        public const string CrashLogDir = "CrashLogs";

        public const string UBLogDir = "UBLogs";
    }
}
