/*
 * Shows the download task list and reacts to taps and context-menu commands on its items. The
 * constructor binds TaskList to TaskListViewer. Once the viewer loads, the control registers
 * itself and that viewer as an observer with the current DownloadManager. It registers again
 * whenever that singleton is replaced. A tap picks its action from the task's status: retry, play
 * a finished file, or warn about the network. Playback needs Initialize to have supplied the host
 * page, because it navigates through that page's NavigationService after filling the shared
 * play-page parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Threading;
using System.ComponentModel;
using System.Windows.Resources;
using System.Windows.Navigation;
using System.Collections.ObjectModel;
using Galrinia.Download;
using Galrinia.Utilities;
using System.Windows.Threading;
using Galrinia.WebInterface;

namespace Galrinia.Download
{
    public partial class DownloadManagementControl : UserControl, INotifyPropertyChanged, IDownloadObserver
    {
        public PhoneApplicationPage ParentPage { get; set; }
        public bool IsContextMenuOpened { get; set; }
        /// <summary>
        /// The viewer is bound to the instance created in the constructor only once, so assigning a
        /// new collection through this setter leaves the viewer showing the old one.
        /// </summary>
        public ObservableCollection<ObservableTaskProperties> TaskList { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        public DownloadManagementControl()
        {
            TaskList = new ObservableCollection<ObservableTaskProperties>();
            this.InitializeComponent();
            TaskListViewer.ItemsSource = TaskList;
        }

        /// <summary>
        /// Must be called before a completed download is tapped; while ParentPage is null,
        /// PlayDownloadedVideo returns without navigating.
        /// </summary>
        public void Initialize(PhoneApplicationPage parent)
        {
            ParentPage = parent;
        }

        private void OnTaskListViewerLoaded(object sender, RoutedEventArgs e)
        {
            //第一次下载中的显示不出来，故原以为多线程启动可解决问题
            Thread init = new Thread(() =>
            {
                //init thread;
                DownloadManager.Instance.RegisterObserver(this, TaskListViewer);
                // Removing the handler before adding it keeps a single subscription even when
                // Loaded fires more than once, as it can when the control re-enters the visual
                // tree.
                DownloadManager.InstanceChanged -= OnDownloadManagerInstanceChanged;
                DownloadManager.InstanceChanged += OnDownloadManagerInstanceChanged;
            });
            // The thread is started and never joined, so registration can finish after this
            // handler has returned.
            init.Start();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raised when DownloadManager replaces its singleton; registering again with the new
        /// Instance keeps task updates reaching this control and its viewer.
        /// </summary>
        private void OnDownloadManagerInstanceChanged()
        {
            DownloadManager.Instance.RegisterObserver(this, TaskListViewer);
        }

        #region Events Handler
        private void OnDownloadTaskTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ObservableTaskProperties download = (sender as FrameworkElement).DataContext as ObservableTaskProperties;

            // Statuses not listed below fall to the default branch and do nothing.
            switch (download.Status)
            {
                case TaskStatus.Completed:
                    // A completed file smaller than one megabyte is treated as a broken download.
                    // For example, a 300 KB result asks the user whether to retry instead of
                    // playing. OK retries by HashId, and Cancel leaves the task as it is.
                    if (download.Progress.Total < SizeFormatter.MB)
                    {
                        MessageBoxResult result = MessageBox.Show("文件下载错误。\r请验证当前网络后重新下载。\r是否重新下载？", "星映", MessageBoxButton.OKCancel);
                        if (result == MessageBoxResult.OK)
                        {
                            DownloadManager.Instance.RetryDownload(download.HashId);
                        }
                    }
                    else
                    {
                        PlayDownloadedVideo(download);
                    }
                    break;
                // Failed tasks are retried at once, without a prompt.
                case TaskStatus.Failed:
                    DownloadManager.Instance.RetryDownload(download.HashId);
                    break;
                case TaskStatus.Accepted:
                case TaskStatus.Pending:
                case TaskStatus.Waiting:
                case TaskStatus.WaitingForExternalPower:
                case TaskStatus.WaitingForExternalPowerDueToBatterySaverMode:
                case TaskStatus.WaitingForNonVoiceBlockingNetwork:
                case TaskStatus.WaitingForWiFi:
                // Every queued, waiting or running state shares this branch. It only tells the
                // user when no network is available and leaves the task itself untouched.
                case TaskStatus.Active:
                    //network not good indication;
                    if (!Report.StatData.IsNetworkAvailable)
                        MessageBox.Show("没有可用的网络连接, 请检查您的网络设置", "星映 - 提示", MessageBoxButton.OK);
                    break;
                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Builds a one-item episode list that points at the downloaded file and stores it in the
        /// app-wide AppGlobalData.Instance.PlayPageParameters, overwriting what an earlier
        /// navigation left there, before moving to the playback page.
        /// </summary>
        private void PlayDownloadedVideo(ObservableTaskProperties download)
        {
            if (ParentPage == null) return;

            PlayPageParameters playPageParameters = AppGlobalData.Instance.PlayPageParameters;
            MediaEpisode mediaEpisode = new MediaEpisode();
            mediaEpisode.hashid = download.HashId.Copy();
            mediaEpisode.mid = download.MediaId.Copy();
            mediaEpisode.purl = download.FilePath.Copy();
            mediaEpisode.medianame = download.Name.Copy();
            mediaEpisode.taskname = download.Name.Copy();
            mediaEpisode.mpurl = download.MplayUrl;
            MediaEpisodeList episodeList = new MediaEpisodeList();
            episodeList.fsps = new System.Collections.Generic.List<MediaEpisode>();
            episodeList.fsps.Add(mediaEpisode);
            //media parameters;
            playPageParameters.EpisodeList = episodeList;
            // Converts the task's episode number to an index by subtracting one, so episode 3
            // gives 2.
            playPageParameters.InitialEpisode = download.CurrentEpisode - 1;
            // Only the exact, case-sensitive string "variety" selects a step of -1; every other
            // media type steps by 1.
            if (download.MType == "variety")
                playPageParameters.Step = -1;
            else
                playPageParameters.Step = 1;
            // Resetting the locale list and setting the local flag keeps values from an earlier
            // online playback out of the shared parameters.
            playPageParameters.LocaleList = null;
            playPageParameters.IsLocalMedia = true;

            ParentPage.NavigationService.Navigate(new Uri("/UI/PlaybackPage.xaml", UriKind.Relative));
        }

        private void OnElementPressed(object sender, ManipulationStartedEventArgs e)
        {
            UIHelper.ElementPressedEffect(sender, e);
        }

        private void OnElementReleased(object sender, ManipulationCompletedEventArgs e)
        {
            UIHelper.ElementReleasedEffect(sender, e);
        }

        private void OnMenuDeleteClicked(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                // The delete menu item carries the task's identifier in its Tag, which is passed
                // as a string to RemoveDownload.
                DownloadManager.Instance.RemoveDownload(frameworkElement.Tag.ToString());
            }
        }

        private void OnMenuClearClicked( object sender, RoutedEventArgs e )
        {
            // Clearing removes every task, so it is confirmed first, and only OK goes ahead.
            MessageBoxResult result = MessageBox.Show("您确定需要删除所有的下载任务吗?", "星映 - 提示", MessageBoxButton.OKCancel );
            if (result == MessageBoxResult.OK)
            {
                DownloadManager.Instance.RemovalAll();
            }
        }
        /// <summary>
        /// IsContextMenuOpened is only set in these two handlers, so it shows whether an item's
        /// context menu is currently on screen.
        /// </summary>
        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            IsContextMenuOpened = true;
        }

        private void OnContextMenuClosed(object sender, RoutedEventArgs e)
        {
            IsContextMenuOpened = false;
        }
        #endregion
    }
}
