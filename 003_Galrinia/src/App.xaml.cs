using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls;
using Galrinia.Report;
using Galrinia.Utilities;
using Galrinia.WebInterface;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Galrinia.Download;
using System.Xml.Serialization;

namespace Galrinia
{
    public partial class App : Application
    { 
        /// <summary>
        /// 播放记录
        /// </summary>
        public Galrinia.Utilities.PlayRecord PlayBackList;

        /// <summary>
        /// 应用程序实例
        /// </summary>
        public static App Instance { get { return Application.Current as App; } }

        public bool FirstStartApp { get; set; }
        /// <summary>
        /// 应用程序根目录 Frame
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        private static string _exitExceptionMessage = "Exit"; 
        /// <summary>
        /// 统计信息
        /// </summary>
        private StatData _stat;
        public StatData Stat
        {
            get { return _stat ?? (_stat = new StatData()); }
        }

        private Exception _appCrashSource;        

        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // 全局用户异常处理委托
            UnhandledException += OnAppUnhandledException;
            Stat.NetworkTypeDetermined+=OnNetworkTypeDetermined;

            DownloadManager.InstanceChanged+=OnDownloadManagerInstanceChanged;
            GalriniaClient.FetchBegined+=OnFetchBegined;
            // 初始化 Silverlight 应用程序组件
            InitializeComponent();

            // 初始化 Windows Phone 应用程序相关逻辑
            InitializePhoneApplication();

#if DEBUG
            if (Debugger.IsAttached)
            {
                // 禁用 Silverlight 应用程序的应用程序帧速率显示。
                Current.Host.Settings.EnableFrameRateCounter = false;

                // 调试时禁用用户空闲检测
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
#endif

            FirstStartApp = true;
        }

        private void InitializeDownloadManager()
        {
            var dummy = DownloadManager.Instance;
        }

        private void OnDownloadManagerInstanceChanged()
        {
            DownloadManager.Instance.DownloadNotification += OnDownloadNotification;
        }

        private void OnFetchBegined()
        {
            App.Show3GPromptIfNeeded();
        }

        private void OnDownloadNotification(DownloadManager sender, DownloadNotificationArgs e)
        {
            switch (e.NotificationType)
            {
                case DownloadNotificationType.DownloadCreated:
                    ToastNotification(string.Format("\"{0}\"已添加至下载列表", e.TaskName), "/Images/prompt.download.png");
                    break;

                case DownloadNotificationType.DownloadCompleted:
                    ToastNotification(string.Format("\"{0}\"已下载完成 :)", e.TaskName), "/Images/prompt.download.png");
                    break;

                case DownloadNotificationType.DownloadFailed:
                    ToastNotification(string.Format("\"{0}\"下载失败, 您可以稍后重试 :(", e.TaskName), "/Images/prompt.download.png");
                    break;
                 
                case DownloadNotificationType.DownloadLimitReached:       
                    MessageBox.Show("下载数量已达到上限, 请清理一部分下载后重试", "下载提示", MessageBoxButton.OK);
                    break;
                case DownloadNotificationType.DownloadRemoved:
                    break;
            }
        }

        public void ToastNotification(string text, string icon)
        {
            try
            {
                if (RootVisual != null)
                {
                    new ToastPrompt
                    {
                        Style = Resources["ToastPromptStyle"] as Style,
                        Message = text,
                        ImageSource = new BitmapImage(new Uri(icon, UriKind.Relative))

                    }.Show();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void ToastNotification(string text)
        {
            try
            {
                if (RootVisual != null)
                {
                    new ToastPrompt
                    {
                        Style = Resources["ToastPromptStyle"] as Style,
                        Message = text
                    }.Show();
                }
            }
            catch (System.Exception)
            { }
        } 

        private bool _reportBoot = true;
        public void ReportBoot()
        {
            _reportBoot = true;
            this.Stat.DetectNetworkType();
        }
        
        private  void OnNetworkTypeDetermined(Object sender, NetworkTypeDeterminedArgs args)
        {
            if (_reportBoot && StatData.IsNetworkAvailable)
            {
                this.Stat.ReportBootSucess(true);
                _reportBoot = false;
            }
        }

        public static void ExceptionExit()
        {
            throw new Exception(_exitExceptionMessage);
        }

        // 应用程序启动(例如，从“开始”菜单启动)时执行的代码
        // 此代码在重新激活应用程序时不执行
        private void OnAppLaunching(object sender, LaunchingEventArgs e)
        {
            AppGlobalData.Load(true);

            InitializeDownloadManager();
            BeforeOpenTileMsg();
            ReadPlayHistoryList();
            ReadIsolatedStorageSettings();
        }
        /* 修改统计更新量，判断是否触发最热只能搜索等一次性功能*/
        void ReadIsolatedStorageSettings()
        {          
            if (IsolatedStorageSettings.ApplicationSettings.Contains("FirstStartApp"))
            {
                FirstStartApp = (bool)IsolatedStorageSettings.ApplicationSettings["FirstStartApp"];

                if (IsolatedStorageSettings.ApplicationSettings["ApplicationVersion"].ToString() != AppSettings.ApplicationVersion)
                {
                    FirstStartApp = true;
                    IsolatedStorageSettings.ApplicationSettings["ApplicationVersion"] = AppSettings.ApplicationVersion;
                }
            }
            else
            {
                FirstStartApp = true;
                IsolatedStorageSettings.ApplicationSettings["ApplicationVersion"] = AppSettings.ApplicationVersion;
            }
            
        }

        private static void CheckNetwork()
        {
            ThreadPool.QueueUserWorkItem(s=>
            {
                NetworkUtility.CheckCurrentNetworkType();
                NetworkUtility.CheckCurrentNetworkTypeIsMobileBroadbandAndNotifyMessage();
            });
        }

        static object _sync=new object();
        public static void Show3GPromptIfNeeded()
        {
            lock (_sync)
            {
                if (FileHelper.Get3GPromptFlag())
                {
                    CheckNetwork();
                }
            }
        }

        // 应用程序激活(而非首次启动)时执行的代码
        private void OnAppActivated(object sender, ActivatedEventArgs e)
        {
            //从挂起状态进入活动状态时执行的文件
            AppGlobalData.Load(false);

            InitializeDownloadManager();

            BeforeOpenTileMsg();
            ReadPlayHistoryList();
        }

        void BeforeOpenTileMsg()
        {
            List<ShellTile> tiles =ShellTile.ActiveTiles.ToList();
            TileMsg tileMsg = new TileMsg();
            if (tiles != null && tiles.Count>0)
            {
                for (int i = 0; i < tiles.Count; i++)
                {
                    string url = tiles[i].NavigationUri.ToString();
                    if (url.Contains("movie"))
                    {
                        tileMsg.MovieTile = true;
                    }
                    if (url.Contains("tv"))
                    {
                        tileMsg.TVTile = true;
                    }
                    if (url.Contains("cartoon"))
                    {
                        tileMsg.CartoonTile = true;
                    }
                    if (url.Contains("variety"))
                    {
                        tileMsg.VarietyTile = true;
                    }
                    if (url.Contains("entertainments"))
                    {
                        tileMsg.EntertainmentTile = true;
                    }
                    if (url.Contains("sport"))
                    {
                        tileMsg.SportTile = true;
                    }
                    if(url.Contains("ranking"))
                    {
                        tileMsg.RankingTile = true;
                    }
                    
                }
                CreateTileMsg(tileMsg);
            }
            
        }

        //创建贴子信息文件
        void CreateTileMsg(TileMsg tileMsg)
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();

            if (storage.FileExists("tile.json"))
            {
                storage.DeleteFile("tile.json");
            }
            using (var stream = storage.CreateFile("tile.json"))
            {
                DataContractJsonSerializer serializer = 
                    new DataContractJsonSerializer(typeof(TileMsg));
           
                serializer.WriteObject(stream,tileMsg);
            }
             
        }
       
        //读取动态贴子信息
        public Utilities.TileMsg OpenTileMsg()
        {
            BeforeOpenTileMsg();
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            using (var stream = storage.OpenFile("tile.json", System.IO.FileMode.Open))
            {
                DataContractJsonSerializer serializer =
                    new DataContractJsonSerializer(typeof(TileMsg));
                return (Utilities.TileMsg)serializer.ReadObject(stream);
            }
        }

        // 应用程序停用(转入后台)时执行的代码
        // 此代码在应用程序关闭时不执行
        // 保存到原来的状态的参数是
        // 停用事件的事件数据。
        private void OnAppDeactivated(object sender, DeactivatedEventArgs e)
        {
            AppGlobalData.Save();
            WritePlayHistoryList();
        }

        // 应用程序关闭(例如，用户点击“后退”)时执行的代码
        // 在停用应用程序时不执行此代码
        private void OnAppClosing(object sender, ClosingEventArgs e)
        {
            WritePlayHistoryList();
        }

        /// <summary>
        /// RootFrame 导航失败
        /// </summary>
        private void OnRootFrameNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
#if DEBUG
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
#endif
        }

        /// <summary>
        /// 应用程序捕获的全局异常处理
        /// </summary>
        private void OnAppUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
          
            // 抛出退出异常, 捕获并跳过, 让应用进程自动结束
            if (e.ExceptionObject.Message == _exitExceptionMessage)
            {
                return;
            }


#if DEBUG
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
#endif
            _appCrashSource = e.ExceptionObject;
            try
            {
                var unhandled = true;
                // 当前页面是用户页面且实现了异常处理接口
                if (this.RootFrame.Content is IExceptionHandlePage)
                {
                    var xHandler = this.RootFrame.Content as IExceptionHandlePage;
                    unhandled = !xHandler.HandleException(e.ExceptionObject);
                }

                // 错误未被用户成功处理, 尝试从根节点启动应用程序并保持原有状态
                if (unhandled)
                {
                    if (this.RootFrame.CanGoBack) // 如果有至少一个页面, 返回上一个页面
                    {
                        this.RootFrame.GoBack();
                        e.Handled = true;
                    }
                    else // 否则退回到程序根节点开启 (第一个页面启动错误时会出现)
                    {
                        while (this.RootFrame.BackStack.GetEnumerator().MoveNext())
                        {
                            this.RootFrame.RemoveBackEntry();
                        }
                        this.RootFrame.Navigate(new Uri("/UI/MainPage.xaml", UriKind.Relative));
                        e.Handled = true;
                    }
                }
            }
            catch (Exception xEx)
            {
                // 处理异常时发生"未处理的异常"
            }
        }

        #region 阻止下部代码的自动生成

        // 请勿编辑下列代码！
        private bool phoneApplicationInitialized = false;

        // 请勿添加任何附加代码到该 InitializePhoneApplication()
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // 创建框架但先不将它设置为 RootVisual; 这允许初始
            // 屏幕保持活动状态，直到已准备好呈现应用程序。
            this.RootFrame = new GalriniaPhoneApplicationFrame();
            this.RootFrame.UriMapper = new GalriniaUriMapper();
            this.RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航故障
            this.RootFrame.NavigationFailed += OnRootFrameNavigationFailed;

            // 崩溃后的导航生成崩溃报告
            this.RootFrame.Navigated += OnRootFrameNavigated;

            // 确保我们还没有被再次初始化
            phoneApplicationInitialized = true;
        }

        // 请勿添加任何附加代码到该 CompleteInitializePhoneApplication()
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置根视觉效果以允许应用程序呈现
            if (RootVisual != RootFrame)
            {
                RootVisual = RootFrame;
            }

            // 删除此处理程序, 因为不再需要它
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        private void OnRootFrameNavigated(object sender, NavigationEventArgs args)
        {
            // 程序崩溃后导航成功, 生成崩溃报告
            if (_appCrashSource != null && args.NavigationMode == NavigationMode.New)
            {
                // 生成崩溃报告并保存
                var report = new CrashReport(_appCrashSource);
                ServiceLogReport.Savelog(report.Parameters, ServiceLogReport.CreateFileName(LogType.crash)); 
                // 上传崩溃报告
                var uploader = new ServiceLogReport(LogType.crash);
                uploader.UploadLog("CrashLogs");

                // 标记崩溃信息已经被处理, 防止在其他页面再次发送
                _appCrashSource = null;
            }
        }

        private void ReadPlayHistoryList()
        {
            WRPlayRecord netWRPR = new WRPlayRecord();
            netWRPR.Initial(Galrinia.Utilities.AppSettings.PlaybackHistoryFile, RecordFileType.NET);

            PlayBackList = netWRPR.ReadRecordFile();
        }
        private void WritePlayHistoryList()
        {
           WRPlayRecord netWRPR = new WRPlayRecord();
           netWRPR.Initial(Galrinia.Utilities.AppSettings.PlaybackHistoryFile, RecordFileType.NET);

          netWRPR.WriteRecordFile(PlayBackList);
        }

    }
}
