/*
 * Collects usage and playback statistics and records them. Each Report method builds a StatReport
 * subclass from its arguments and writes its parameters to the local ub log through SaveReportLog.
 * The boot, exit, playback, ad-video, download and server-response reports also go to Submit,
 * which encodes the parameters into a query string and sends a GET on a worker thread, ignoring
 * any result or error. Device properties such as screen size, memory and network type feed those
 * reports. The shared instance is reached through AppStat; its constructor stamps the boot time
 * that ApplicationUpTime and BootTime measure from, and listens for address changes to refresh the
 * cached network type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using System.Net;
using System.IO.IsolatedStorage;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using System.Threading;
using System.Windows.Threading;
using Galrinia.Report;
using System.Diagnostics;
using System.IO;
using Microsoft.Phone;
using System.Windows;

namespace Galrinia.Report
{
    /// <summary>
    /// Event payload for NetworkTypeDetermined. OldType is null if detection runs before
    /// NetworkType is first read, and empty while the first lazy detection is still pending.
    /// </summary>
    public class NetworkTypeDeterminedArgs
    {
        public string OldType { get; set; }
        public string NewType { get; set; }
    }

    /// <summary>
    /// Button ids for ReportButtonClick; the pages pass 12, 13, 16 and 17 to 23 as plain numbers.
    /// </summary>
    public enum UserBehaviorButton
    {
        RecommendPage = 1, Tag2 = 2, Tag3 = 3, Tag4 = 4, Tag5 = 5, Tag6 = 6, Tag7 = 7,
        SearchPage = 8, DownloadPage = 9, PlayHistory = 10, ClearPlayHistory = 11, Tag14 = 14, SettingsPage = 15
    }

    public class StatData
    {
        /// <summary>
        /// The boot time stamped here is the zero point for both ApplicationUpTime and BootTime.
        /// Every later network address change re-runs DetectNetworkType, which updates NetworkType
        /// and raises NetworkTypeDetermined.
        /// </summary>
        public StatData()
        {
            _bootTime = DateTime.Now;
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += (sender, e) =>
            {
                DetectNetworkType();
            };
        }

        DateTime _bootTime;
        /// <summary>
        /// Set only by ReportBootSucess; until then it holds default(DateTime), so BootTime has no
        /// meaning before that call.
        /// </summary>
        DateTime _frameLoadedTime;
        /// <summary>
        /// Stamped by GotoPlayPage.
        /// </summary>
        DateTime _inPlaypage;

        public event NetworkTypeDetermined NetworkTypeDetermined;

        /// <summary>
        /// Returns the instance held by the running App; throws NullReferenceException if
        /// Application.Current is not an App.
        /// </summary>
        public static StatData AppStat
        {
            get
            {
                return (Application.Current as App).Stat;
            }
        }

        public static bool IsNetworkAvailable
        {
            get
            {
                return DeviceNetworkInformation.IsNetworkAvailable;
            }
        }

        // Post the stat report, do nothing but connecting to the server now
        public void Submit(StatReport stat)
        {
            StringBuilder report = new StringBuilder();
            report.Append(stat.ReportUrl);
            report.Append("?");
            foreach (KeyValuePair<string, string> pair in stat.Parameters)
            {
                report.Append(pair.Key);
                report.Append("=");
                if (pair.Value != null)
                {
                    report.Append(Uri.EscapeDataString(pair.Value));
                }
                report.Append("&");
            }
            // Drops the final character: the trailing & from the loop, or the ? itself when
            // Parameters is empty, so an empty report becomes the bare ReportUrl.
            report.Remove(report.Length - 1, 1);
            // We don't do anything if we can't get the response from the server.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The request is created and started off the calling thread. Any failure here
                    // or in SubmitCallback is swallowed, so a report that cannot be sent is lost
                    // without notice.
                    WebRequest request = WebRequest.Create(report.ToString());
                    request.BeginGetResponse(this.SubmitCallback, request);
                }
                catch (Exception)
                {
                }
            });
            thread.Start();
            
        }

        /// <summary>
        /// Conditional removes every call to this method from non-DEBUG builds; it also returns at
        /// once when no debugger is attached.
        /// </summary>
        [Conditional("DEBUG")]
        void DebugStatReport(StatReport stat)
        {
            if (!Debugger.IsAttached)
                return;

            foreach(KeyValuePair<string, string> pair in stat.Parameters)
            {
                
            }
        }

        /// <summary>
        /// Completes the GET started by Submit; the response content is not read.
        /// </summary>
        private void SubmitCallback(IAsyncResult result)
        {
            try
            {
                WebRequest request = (WebRequest)result.AsyncState;
                request.EndGetResponse(result);
            }
            catch (Exception)
            {
            }
        }

        public void ReportBootSucess(bool success = true)
        {
            // Stamped before the Bootstrap is built so that BootTime measures up to this call.
            _frameLoadedTime = DateTime.Now;
            // Success is encoded as "1" and failure as "-1". The disk-space fields are always -1
            // because both properties return it.
            Bootstrap bootstrapReport = new Bootstrap(BootType.ToString(), BootTime.TotalMilliseconds.ToString(),
                success ? "1" : "-1", ScreenResolution, TotalMemory.ToString(), TotalDiskSpace.ToString(), FreeDiskSpace.ToString());
            SaveReportLog("bootstrap", "", bootstrapReport);
            Submit(bootstrapReport);
        }

        public void ReportAppExit()
        {
            TimeSpan upTime = ApplicationUpTime;
            // Uptime is measured from the constructor; the second argument is fixed at "-1".
            ApplicationExit exitReport = new ApplicationExit(ApplicationUpTime.TotalMilliseconds.ToString(),
                /*isPlaying*/ "-1");
            SaveReportLog("exit", "", exitReport);
            Submit(exitReport);
        }

        public void GotoPlayPage()
        {
            _inPlaypage = DateTime.Now;
        }

        // Report video's timing.
        public void ReportPlayTiming(string hashID, int viewTime,
            int endPosition, int startPosition = 0, int stuckCount = 0, int stuckTiming = 0)
        {
            // Positions and timings are sent as decimal strings; startPosition, stuckCount and
            // stuckTiming default to 0.
            PlaybackTiming timingReport = new PlaybackTiming(hashID, startPosition.ToString(), endPosition.ToString(),
                viewTime.ToString(), stuckCount.ToString(), stuckTiming.ToString());
            SaveReportLog("playtm", "", timingReport);
            Submit(timingReport);
        }

        // Report when the first buffering finished.
        public void ReportFirstBuffering(string hashID, string svr, FirstBuffering.BufferStatusCode code,
            int bufferedPosition, int bufferingTiming, int downloadRate = -1)
        {
            // downloadRate defaults to -1 when the caller passes no rate.
            FirstBuffering bufferingReport = new FirstBuffering(hashID, svr, code, bufferedPosition.ToString(),
                bufferingTiming.ToString(), downloadRate.ToString());
            SaveReportLog("fbuffer", "", bufferingReport);
            Submit(bufferingReport);
        }

        public void ReportStuck(string hashID, string svr, bool ok,
            int stuckPosition, int stuckTiming, int downloadRate = -1)
        {
            // Here ok maps to "0" and failure to "-1", unlike the "1"/"-1" pair in
            // ReportBootSucess.
            PlaybackStuck stuckReport = new PlaybackStuck(hashID, svr, ok ? "0" : "-1",
                stuckPosition.ToString(), stuckTiming.ToString(), downloadRate.ToString());
            SaveReportLog("stuck", "", stuckReport);
            Submit(stuckReport);
        }

        public void ReportDragBuffering(string hashID, string svr, bool ok, int downloadedPosition,
            int dragPosition, int bufferingPosition, int bufferingTiming, int downloadRate = -1)
        {
            DragBuffering dragReport = new DragBuffering(hashID, svr, ok ? "0" : "-1",
                downloadedPosition.ToString(), dragPosition.ToString(),
                bufferingPosition.ToString(), bufferingTiming.ToString(), downloadRate.ToString());
            SaveReportLog("dbuffer", "", dragReport);
            Submit(dragReport);
        }

        // Report playback exception
        public void ReportPlaybackFailure(string hashID, string svr, int failPosition, string errorInfo = "")
        {
            PlaybackFailure failureReport = new PlaybackFailure(hashID, svr, failPosition.ToString(), errorInfo);
            SaveReportLog("playfailed", "", failureReport);
            Submit(failureReport);
        }

        // Report play ad video.
        public void ReportPlayMicroVideo(string mediaID, string type)
        {
            PlayMicroVideo playMicroVideoReport = new PlayMicroVideo(mediaID, type);
            SaveReportLog("evideo", "", playMicroVideoReport);
            Submit(playMicroVideoReport);
        }

        // 下载上报
        public void ReportDownload(string mediaID, string hashID)
        {
            DownloadReport downloadReport = new DownloadReport(mediaID, hashID);
            SaveReportLog("download", "", downloadReport);
            Submit(downloadReport);
        }

        // Report the response time of the described Json request
        public void ReportResponseMediaDetail(GalriniaClient client)
        {
            // Returns without reporting when there is no client or its request was cancelled.
            // Otherwise success means client.Error is null.
            if (client == null || client.IoCancelled)
                return;

            ResponseMediaDetailReport reportBody =
                new ResponseMediaDetailReport((long)client.GetResponseTime().TotalMilliseconds, client.Error == null);
            SaveReportLog("jsonferesp", "", reportBody);

            Submit(reportBody);
        }

        // Report the response time of the Jobsfe request
        public void ReportResponseJobsfeService(GalriniaClient client,
            RequestResult result, ResponseJobsfeServiceReport.RequestType requestType)
        {
            if (client == null || client.IoCancelled)
                return;

            Galrinia.Report.ResponseJobsfeServiceReport.ReponseStatus status;
            // Status is chosen in order: a transport error wins over a bad result, so a failed
            // connection is reported as ConnectFail even if result is also bad.
            if (client.Error != null)
            {
                status = Galrinia.Report.ResponseJobsfeServiceReport.ReponseStatus.ConnectFail;
            }
            else if(Galrinia.WebInterface.RequestResult.IsBadRequestResult(result))
            {
                status = Galrinia.Report.ResponseJobsfeServiceReport.ReponseStatus.DataError;
            }
            else
            {
                status = Galrinia.Report.ResponseJobsfeServiceReport.ReponseStatus.Success;
            }

            ResponseJobsfeServiceReport reportBody =
                new ResponseJobsfeServiceReport((long)client.GetResponseTime().TotalMilliseconds,
                    status, requestType);
            SaveReportLog("jobsferesp", "", reportBody);
            Submit(reportBody);
        }
        
        // 请求播放地址上报
        public void ReportVod(string channel, string mid, int flag = 1)
        {
            // From here down, reports are written only to the local log and are not passed to
            // Submit.
            VodReport vodReport = new VodReport(channel, mid, flag.ToString());
            SaveReportLog("mediainfo", "", vodReport);
        }

        /// <summary>
        /// 过滤条件上报
        /// </summary>
        public void ReportUserFilter(string channel, string url)
        {
            string condition = MediaFilterHelper.GetFilterCondition(url);
            // Nothing is logged when the URL yields no filter condition.
            if (!string.IsNullOrEmpty(condition))
            {
                UserFilterReport filterReport = new UserFilterReport(channel, condition);
                SaveReportLog("ubfilterstr", "", filterReport);
            }
        }

        /// <summary>
        /// 排序条件上报
        /// </summary>
        public void ReportSortOrder(string order)
        {
            UserListOrderReport orderReport = new UserListOrderReport(order);
            SaveReportLog("uborderinfo", "", orderReport);
        }

        /// <summary>
        /// 搜索上报
        /// </summary>
        public void ReportSearch(string keywords, int page = 1, int hasResult = 1)
        {
            // page and hasResult default to 1 and are sent as decimal strings.
            UserSearchReport searchReport = new UserSearchReport(keywords, page.ToString(), hasResult.ToString());
            SaveReportLog("ubsearch", "", searchReport);
        }

        /// <summary>
        /// 首页浏览次数上报
        /// </summary>
        public void ReportRecommendationBrowsed(int pages)
        {
            RecommendationBrowsedReport browsedReport = new RecommendationBrowsedReport(pages.ToString());
            SaveReportLog("ubfeaturebrowse", "", browsedReport);
        }

        /// <summary>
        /// 导航按钮点击上报
        /// </summary>
        public void ReportButtonClick(int channel)
        {
            ButtonClickReport buttonReport = new ButtonClickReport(channel.ToString());
            SaveReportLog("ubhomebtn", "", buttonReport);
        }

        /// <summary>
        /// 影视内容索引性能上报
        /// </summary>
        public void ReportMediaCategory(string mid, string hid, MediaCategoryReport.ActionType type, string sid = "")
        {
            // Channel and condition come from the global MediaCategoryTrace, so they reflect the
            // trace's state at the moment of the call, not arguments of this method.
            string channel = AppGlobalData.Instance.MediaCategoryTrace.Channel;
            string condition = AppGlobalData.Instance.MediaCategoryTrace.GetCondition();
            MediaCategoryReport categoryReport = new MediaCategoryReport(mid, hid, channel, condition, type, sid);
            SaveReportLog("ubmediacategory", "", categoryReport);
        }

        /// <summary>
        /// 离线播放情况统计
        /// </summary>
        public void ReportLocalPlay(int perInt = -1, int okInt = -1)
        {
            LocalPlayReport localPlayReport = new LocalPlayReport(perInt.ToString(), okInt.ToString());
            SaveReportLog("ublocalplay", "", localPlayReport);
        }

        /// <summary>
        /// 内容点击情况统计
        /// </summary>
        public void ReportContentClick(string type, string mid)
        {
            ContentClickReport contentClickReport = new ContentClickReport(type, mid);
            SaveReportLog("ubmediacontentclick", "", contentClickReport);
        }

        /// <summary>
        /// 推荐页面访问数统计
        /// </summary>
        public void ReportFeaturePages(string pages)
        {
            FeaturePagesReport pagesReport = new FeaturePagesReport("1");
            SaveReportLog("ubfeaturepages", "", pagesReport);
        }

        /// <summary>
        /// 推荐内容点击统计
        /// </summary>
        public void ReportFeatureClick(string mid)
        {
            FeatureClickReport featureClickReport = new FeatureClickReport(mid);
            SaveReportLog("ubfeatureclick", "", featureClickReport);
        }

        public string DeviceName
        {
            get
            {
                // Manufacturer and device name are joined with no separator: OS version
                // 8.0.10211.0, manufacturer "Maker" and device name "Model1" give
                // "winphone_8.0.10211.0_MakerModel1".
                return "winphone_" + OSVersion + "_"
                    + DeviceStatus.DeviceManufacturer + DeviceStatus.DeviceName;
            }
        }

        public string PhysicalAddress
        {
            get
            {
                // Returns the same AppSettings.UserIdentifier as the UserIdentifier property.
                return AppSettings.UserIdentifier;

            }
        }

        public int ScreenWidth
        {
            get
            {
                // Uses the host content's actual size, truncated to int.
                return (int)App.Current.Host.Content.ActualWidth;
            }
        }
        public int ScreenHeight
        {
            get
            {
                return (int)App.Current.Host.Content.ActualHeight;
            }
        }

        public string ScreenResolution
        {
            get
            {
                // For example a width of 480 and a height of 800 give "480x800".
                return ScreenWidth + "x" + ScreenHeight;
            }
        }
        /// <summary>
        /// null means detection has never been started; an empty string means it has started but no
        /// result has arrived yet.
        /// </summary>
        string _networkType = null;
        public string NetworkType
        {
            get
            {
                // On first read, marks detection as started and returns "" at once. The real value
                // arrives later on the UI thread through DetectNetworkType, and later reads return
                // the cached value.
                if (_networkType == null)
                {
                    _networkType = string.Empty;
                    DetectNetworkType();
                }

                return _networkType;
            }
        }

        public void DetectNetworkType()
        {
            // The interface type is queried on a worker thread so the caller does not wait for it.
            Thread networkChecker = new Thread(() =>
            {
                string localType;
                switch (NetworkInterface.NetworkInterfaceType)
                {
                    //We mainly care about wifi, mobile and older model
                    case NetworkInterfaceType.Wireless80211:
                        // WiFi
                        localType = "1";
                        break;
                    case NetworkInterfaceType.MobileBroadbandCdma:
                    case NetworkInterfaceType.MobileBroadbandGsm:
                        // mobile
                        localType = "2";
                        break;
                    default:
                        // Any other interface type, including none, is reported as "3".
                        localType = "3";
                        break;
                }

                // Results are applied through the UI dispatcher, so _networkType is written and
                // NetworkTypeDetermined raised on the UI thread. OldType is read before the field
                // is overwritten.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    var eventArg = new NetworkTypeDeterminedArgs();
                    eventArg.OldType = _networkType;
                    eventArg.NewType = string.Copy(localType);
                    _networkType = localType;

                    if (NetworkTypeDetermined != null)
                        NetworkTypeDetermined(this, eventArg);
                });
            });
            networkChecker.Start();
        }

        public int TotalDiskSpace
        {
            get
            {
                // Always -1; ReportBootSucess sends this value as it is.
                return -1;
            }
        }
        public int FreeDiskSpace
        {
            get
            {
                return -1;
            }
        }

        public int TotalMemory
        {
            get
            {
                // Divides the byte count by SizeFormatter.KB twice, with integer truncation at
                // each step.
                return (int)(DeviceStatus.DeviceTotalMemory / SizeFormatter.KB / SizeFormatter.KB);
            }
        }

        public int FreeMemory
        {
            get
            {
                // Headroom left to this app rather than the device: its memory limit minus its
                // current usage, in the same units as TotalMemory.
                return (int)((DeviceStatus.ApplicationMemoryUsageLimit - DeviceStatus.ApplicationCurrentMemoryUsage) / SizeFormatter.KB / SizeFormatter.KB);
            }
        }

        public TimeSpan ApplicationUpTime
        {
            get
            {
                return DateTime.Now - _bootTime;
            }
        }

        public string ApplicationVersion
        {
            get
            {
                return AppSettings.ApplicationVersion;
            }
        }

        public string OSVersion
        {
            get
            {
                return Environment.OSVersion.Version.ToString();
            }
        }

        public string UserIdentifier
        {
            get
            {
                return AppSettings.UserIdentifier;
            }
        }

        public int BootType
        {
            get
            {
                // Fixed at 1 for every boot.
                return 1;
            }
        }

        // Time for loading boot page
        public TimeSpan BootTime
        {
            get
            {
                return _frameLoadedTime - _bootTime;
            }
        }

        // Save the report log into local files
        private static void SaveReportLog(string actionid, string ip, StatReport statReport)
        {
            // The log time is the current Unix time. The ip argument is passed through, and every
            // caller in this class passes an empty string.
            string logTime = DateHelper.DateTimeToUnixTime(DateTime.Now).ToString();
            // Every action id goes to a file named by CreateFileName(LogType.ub). Only the
            // parameter dictionary is logged, not the report URL.
            ServiceLogReport.Savelog(actionid, logTime, ip, statReport.Parameters, ServiceLogReport.CreateFileName(LogType.ub));
        }
    }
}
