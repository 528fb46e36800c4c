/*
 * Builds statistics reports as a URL plus a string-to-string parameter set. The abstract base
 * fills four device and app fields from StatData.AppStat, and each subclass adds its own keys and
 * picks a path under the shared server root. The classes only assemble data; nothing in them sends
 * it. Enum arguments are stored as their integer values in decimal text, and the one boolean as
 * "1" or "0". Every value ends up as a string, so most constructors take numbers and times already
 * formatted by the caller.
 */
using System;
using System.Collections.Generic;
using Galrinia.WebInterface;
using Newtonsoft.Json;

namespace Galrinia.Report
{
    /// <summary>
    /// 统计数据抽象类
    /// </summary>
    public abstract class StatReport
    {
        /// <summary>
        /// Root shared by every report: each ReportUrl override appends a relative path to it,
        /// which is why it ends with a slash and the paths have none. It is a public static field
        /// and ReportUrl is computed on each read, so changing it redirects reports built before
        /// the change as well as after.
        /// </summary>
        public static string ServerDomain = "http://stat.mediastats.example/";

        /// <summary>
        /// Runs before every subclass constructor, so the four common keys (dev, mac, ver, nt) are
        /// always present. Their values are read from StatData.AppStat when the report is created,
        /// not when it is read later.
        /// </summary>
        public StatReport()
        {
            Parameters = new Dictionary<string, string>();
            Parameters["dev"] = StatData.AppStat.DeviceName;
            Parameters["mac"] = StatData.AppStat.UserIdentifier;
            Parameters["ver"] = StatData.AppStat.ApplicationVersion;
            Parameters["nt"] = StatData.AppStat.NetworkType;
        }

        /// <summary>
        /// The default URL is the bare server root; every subclass here overrides it as
        /// base.ReportUrl plus an "ecom_mobile/..." path, and a new report type follows the same
        /// pattern.
        /// </summary>
        public virtual string ReportUrl
        {
            get
            {
                return ServerDomain;
            }
        }

        /// <summary>
        /// The setter is private but the dictionary is not read-only, so callers can still add or
        /// change entries. Keys are assigned with the indexer, so writing a key twice keeps the
        /// last value instead of throwing, and a subclass that reuses one of the four common keys
        /// replaces it.
        /// </summary>
        public Dictionary<string, string> Parameters { get; private set; }
    }

    /// <summary>
    /// 启动客户端
    /// </summary>
    public class Bootstrap : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/bootstrap";
            }
        }

        /// <summary>
        /// Each argument is stored unchanged under the key of the same name; nothing is validated,
        /// so a null argument is stored as a null value.
        /// </summary>
        public Bootstrap(string btype, string btime, string ok, string sr, string mem, string tdisk, string fdisk)
        {
            Parameters["btype"] = btype;
            Parameters["btime"] = btime;
            Parameters["ok"] = ok;
            Parameters["sr"] = sr;
            Parameters["mem"] = mem;
            Parameters["tdisk"] = tdisk;
            Parameters["fdisk"] = fdisk;
        }
    }

    /// <summary>
    /// 客户端退出
    /// </summary>
    public class ApplicationExit : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/exit";
            }
        }

        public ApplicationExit(string usetm, string tn)
        {
            Parameters["usetm"] = usetm;
            Parameters["tn"] = tn;
        }
    }

    /// <summary>
    /// 播放失败
    /// </summary>
    public class PlaybackFailure : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/playfailed";
            }
        }

        /// <summary>
        /// The ih value is passed through unchanged under the same key that the timing, stuck,
        /// buffering and download reports also use.
        /// </summary>
        public PlaybackFailure(string ih, string svr, string pos, string err)
        {
            Parameters["ih"] = ih;
            Parameters["svr"] = svr;
            Parameters["pos"] = pos;
            Parameters["err"] = err;
        }
    }

    /// <summary>
    /// 播放过程中所花的时间
    /// </summary>
    public class PlaybackTiming : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/playtm";
            }
        }

        public PlaybackTiming(string ih, string spos, string epos, string vtm, string pn, string tu)
        {
            Parameters["ih"] = ih;
            Parameters["spos"] = spos;
            Parameters["epos"] = epos;
            Parameters["vtm"] = vtm;
            // sid is not a constructor argument and is always sent as an empty string for this
            // report.
            Parameters["sid"] = string.Empty;
            Parameters["pn"] = pn;
            Parameters["tu"] = tu;
        }
    }

    /// <summary>
    /// 播放过程中的卡顿
    /// </summary>
    public class PlaybackStuck : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/stuck";
            }
        }

        public PlaybackStuck(string ih, string svr, string ok, string stkpos, string stktm, string drate)
        {
            Parameters["ih"] = ih;
            Parameters["svr"] = svr;
            Parameters["ok"] = ok;
            Parameters["stkpos"] = stkpos;
            Parameters["stktm"] = stktm;
            Parameters["drate"] = drate;
        }
    }

    /// <summary>
    /// 拖动后的缓冲
    /// </summary>
    public class DragBuffering : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/dbuffer";
            }
        }

        public DragBuffering(string ih, string svr, string ok, string dpos, string spos, string bpos, string btm, string drate)
        {
            Parameters["ih"] = ih;
            Parameters["svr"] = svr;
            Parameters["ok"] = ok;
            Parameters["dpos"] = dpos;
            Parameters["spos"] = spos;
            Parameters["bpos"] = bpos;
            Parameters["btm"] = btm;
            Parameters["drate"] = drate;
        }
    }

    /// <summary>
    /// 首次缓冲
    /// </summary>
    public class FirstBuffering : StatReport
    {
        /// <summary>
        /// Status passed to FirstBuffering; its integer value, not its name, ends up in the ok
        /// parameter.
        /// </summary>
        public enum BufferStatusCode
        {
            Success = 0,

            UnknowMediaError = -2,

            ExitPlayBack = -3,

            DefaultError = -100,
        }

        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/fbuffer";
            }
        }

        /// <summary>
        /// Takes the outcome as a BufferStatusCode instead of the free-text ok used by
        /// PlaybackStuck and DragBuffering, so the sent value comes from the enum's integers.
        /// </summary>
        public FirstBuffering(string ih, string svr, BufferStatusCode code, string bpos, string btm, string drate)
        {
            Parameters["ih"] = ih;
            Parameters["svr"] = svr;
            // Casting to int before ToString gives the numeric text, e.g. ExitPlayBack becomes
            // "-3" and Success becomes "0"; calling ToString on the enum itself would give the
            // member name instead.
            Parameters["ok"] = ((int)code).ToString();
            Parameters["bpos"] = bpos;
            Parameters["btm"] = btm;
            Parameters["drate"] = drate;
        }
    }

    /// <summary>
    /// 程序崩溃报告
    /// </summary>
    public class CrashReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/apperror";
            }
        }

        /// <summary>
        /// 截断超过2000字符的字符串
        /// </summary>
        public CrashReport(Exception e)
        {
            // Only these whitespace characters are trimmed, and only from the ends of the message.
            char[] trims = new char[] { ' ', '\r', '\n', '\t' };
            // The layout is "[message]", then a newline, then the stack trace with every "  at "
            // prefix removed, so frames keep their method names but lose the indent and keyword.
            string log = '[' + e.Message.Trim(trims) + "]\n" + e.StackTrace.Replace("  at ", string.Empty);
            // Only the first 2000 characters are kept: a 2500-character log is cut to 2000, while
            // one of exactly 2000 passes through whole. The cut can fall in the middle of a stack
            // frame.
            if (log.Length > 2000)
            {
                Parameters["crashlog"] = log.Substring(0, 2000);
            }
            else
            {
                Parameters["crashlog"] = log;
            }
        }
    }

    /// <summary>
    /// 点击播放微视
    /// </summary>
    public class PlayMicroVideo : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/evideo";
            }
        }

        public PlayMicroVideo(string mid, string type)
        {
            // This is the only report here that checks its arguments: a null in either one throws
            // before Parameters is touched, and the exception carries no parameter name.
            if (type == null || mid == null)
            {
                throw new ArgumentNullException();
            }

            // Once construction succeeds, both keys are always present; the order of the two
            // assignments does not matter to the dictionary.
            Parameters["type"] = type;

            Parameters["mid"] = mid;
        }
    }

    /// <summary>
    /// 片源下载
    /// </summary>
    public class DownloadReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/download";
            }
        }

        public DownloadReport(string mid, string hashID)
        {
            Parameters["mid"] = mid;

            // The hash argument is stored under the key ih, the same key the playback reports use.
            Parameters["ih"] = hashID;
        }
    }

    /// <summary>
    /// 点播请求始终
    /// </summary>
    public class ResponseMediaDetailReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/jsonferesp";
            }
        }

        public ResponseMediaDetailReport(long responseTime, bool isOk)
        {
            // Response time is written as the plain decimal text of the long, with no unit added
            // here.
            Parameters["rt"] = responseTime.ToString();

            Parameters["ok"] = isOk ? (1).ToString() : (0).ToString();
        }
    }

    /// <summary>
    /// 自动调度客户端请求始终
    /// </summary>
    public class ResponseJobsfeServiceReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/jobsferesp";
            }
        }

        /// <summary>
        /// 响应状态,只区分成功或者失败
        /// </summary>
        public enum ReponseStatus
        {
            /// <summary>
            /// 调用成功，接口返回正确
            /// </summary>
            Success = 1,

            /// <summary>
            /// 接口连接错误
            /// </summary>
            ConnectFail = -1,

            /// <summary>
            /// 返回数据错误
            /// </summary>
            DataError = -2
        }

        /// <summary>
        /// 调度客户端请求类型
        /// </summary>
        public enum RequestType
        {
            /// <summary>
            /// 请求视频播放列表
            /// </summary>
            fsp = 1,

            /// <summary>
            /// 请求地址拨测
            /// </summary>
            purl = 2,

            /// <summary>
            /// 播放过程中的视频切换请求
            /// </summary>
            mpurl = 3,

            /// <summary>
            /// 下载
            /// </summary>
            download = 4,

            /// <summary>
            /// 屏幕播放
            /// </summary>
            ping = 5
        }

        /// <summary>
        /// Both enums are written as numbers: a failed download request gives type "4" and ok "-1",
        /// and success gives ok "1". So ok here does not follow FirstBuffering's 0-for-success
        /// values.
        /// </summary>
        public ResponseJobsfeServiceReport(long responseTime, ReponseStatus statusCode, RequestType requestType)
        {
            Parameters["rt"] = responseTime.ToString();

            Parameters["type"] = ((int)requestType).ToString();

            Parameters["ok"] = ((int)statusCode).ToString();
        }
    }

    /// <summary>
    /// 播放上报
    /// </summary>
    public class VodReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/mediainfo";
            }
        }

        public VodReport(string type, string mid, string flag)
        {
            Parameters["type"] = type;

            Parameters["mid"] = mid;

            Parameters["flag"] = flag;
        }
    }

    /// <summary>
    /// 用户分类列表/收藏夹页面筛选
    /// </summary>
    public class UserFilterReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/ubfilterstr";
            }
        }

        /// <param name="channel">频道字符串，视频列表有，收藏夹无</param>
        /// <param name="condition">筛选条件，init(查看所有)特殊，chasedUpdate(追看更新)特殊，其余排序，排序格式为字段_字段，其中field字段格式如下</param>
        /// <remarks>field字段格式如下:
        /// tag         剧情、
        /// cat         内容类型、
        /// area        地区、
        /// type        类型、
        /// desctag     描述性标签、
        /// year        年份、
        /// order       排序方式、
        /// group       批/首播、
        /// station     电视台、
        /// ismyfav     是否是收藏夹。
        /// </remarks>
        public UserFilterReport(string channel, string condition)
        {
            // Both values are sent as given; the documented condition format is not built or
            // checked here.
            Parameters["channel"] = channel;

            Parameters["condition"] = condition;
        }
    }

    /// <summary>
    /// 收藏夹排序
    /// </summary>
    public class UserListOrderReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/uborderinfo";
            }
        }

        public UserListOrderReport(string order)
        {
            Parameters["order"] = order;
        }
    }

    /// <summary>
    /// 用户搜索，结果上报
    /// </summary>
    public class UserSearchReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/ubsearch";
            }
        }

        public UserSearchReport(string keyword, string page, string result)
        {
            Parameters["keyword"] = keyword;

            Parameters["page"] = page;

            Parameters["result"] = result;
        }
    }

    /// <summary>
    /// （精品推荐页面）用于上报,打开的次数
    /// </summary>
    public class RecommendationBrowsedReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/ubfeaturebrowse";
            }
        }

        public RecommendationBrowsedReport(string spage)
        {
            Parameters["spage"] = spage;
        }
    }

    /// <summary>
    /// （视频详情页面/明细页）播放/下载事件上报
    /// </summary>
    public class MediaCategoryReport : StatReport
    {
        public enum ActionType
        {
            Play = 1,

            Download = 2
        }

        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/ubmediacategory";
            }
        }

        public MediaCategoryReport(string mid, string hid, string channel, string condition, ActionType type, string sid)
        {
            Parameters["mid"] = mid;

            Parameters["hid"] = hid;

            Parameters["channel"] = channel;

            Parameters["condition"] = condition;

            // ActionType is sent as a number, Play as "1" and Download as "2".
            Parameters["type"] = ((int)type).ToString();

            Parameters["sid"] = sid;
        }
    }

    /// <summary>
    /// 模块跳转（屏幕播放、本地播放、收藏夹以及各频道列表）
    /// </summary>
    public class ButtonClickReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/ubhomebtn";
            }
        }

        public ButtonClickReport(string channel)
        {
            Parameters["channel"] = channel;
        }
    }

    /// <summary>
    /// 本地播放
    /// </summary>
    public class LocalPlayReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/ublocalplay";
            }
        }

        public LocalPlayReport(string per, string ok)
        {
            Parameters["per"] = per;

            Parameters["ok"] = ok;
        }
    }

    /// <summary>
    /// (精彩推荐/收藏夹/频道列表)内容点击事件
    /// </summary>
    public class ContentClickReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                return base.ReportUrl + "ecom_mobile/ubmediacontentclick";
            }
        }

        public ContentClickReport(string type, string mid)
        {
            Parameters["type"] = type;

            Parameters["mid"] = mid;
        }
    }
}
