/*
 * Collects helpers shared by the phone pages. They find elements in the visual tree and move to
 * the playback page with parameters passed through global data. They add a pressed look by nudging
 * margins and show message boxes for failed or empty content requests. They build download
 * arguments from an episode, go back safely, drive the system tray progress indicator and parse
 * hex colour strings. ImplementNotifyPropertyChanged is the base for the bindable classes
 * elsewhere in the program. Its SetValue raises PropertyChanged only when a property's value
 * really changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Galrinia.Controls;
using static Galrinia.Report.StatData;
using Galrinia.WebInterface;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Galrinia.Download;
using Galrinia.Report;
using System.ComponentModel;

namespace Galrinia.Utilities
{
    public static class UIHelper
    {
        /// <summary>
        /// 在 page 及其子元素树中查找指定类型的元素。当 n = 0 时，将返回第一个找到的元素。
        /// </summary>
        public static T FindChildOfType<T>(DependencyObject root, int n = 0) where T : class
        {
            // Breadth-first search starting below root, so root itself is never tested. Each
            // parent's children are visited from last to first, and n counts matches in that
            // order. For example, n = 1 returns the second match. The result is null when there
            // are fewer than n + 1 matches, and a negative n acts like 0.
            Queue<DependencyObject> visuals = new Queue<DependencyObject>();
            visuals.Enqueue(root);

            while (visuals.Count > 0)
            {
                DependencyObject parent = visuals.Dequeue();
                for (int i = VisualTreeHelper.GetChildrenCount(parent) - 1; 0 <= i; i--)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    var el = child as T;
                    if (el != null)
                    {
                        // return the nth child item.
                        if (n <= 0)
                        {
                            return el;
                        }

                        n--;
                    }

                    // Matching children are still queued, so the search also reaches their
                    // descendants.
                    visuals.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed from builds
        /// without the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void PrintVisualTree(DependencyObject parant, int n = 0)
        {
            if (parant == null)
            {
                return;
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parant);

            for (int i = 0; i < childrenCount; i++)
            {
                var item = VisualTreeHelper.GetChild(parant, i);
            }
        }

        /// <summary>
        /// Turns a single media item into a one-episode list and reports the play statistics before
        /// navigating. InitialEpisode 0 is the index of that only episode, and no history record is
        /// kept.
        /// </summary>
        public static void PlayMicroVideo(this Page currentPage, MediaItem mediaItem)
        {
            MediaEpisode eps = new MediaEpisode();
            eps.medianame = mediaItem.name;
            eps.picurl = mediaItem.pic;
            eps.mid = mediaItem.mid;
            eps.purl = mediaItem.purl;
            eps.mpurl = mediaItem.mpurl;
            AppStat.ReportPlayMicroVideo(eps.mid, AppGlobalData.Instance.ChannelPageParameters.Channel);
            AppStat.ReportMediaCategory(eps.mid, eps.hashid, MediaCategoryReport.ActionType.Play, "");

            // go to the video play page
            PlayPageParameters playParameter = new PlayPageParameters();
            playParameter.EpisodeList = new MediaEpisodeList();
            playParameter.EpisodeList.fsps = new List<MediaEpisode>();
            playParameter.EpisodeList.fsps.Add(eps);
            playParameter.EpisodeList.uinfo = eps.medianame;
            playParameter.IsLocalMedia = false;
            playParameter.InitialEpisode = 0;
            playParameter.KeepHistoryRecord = false;
            GotoPlayPage(currentPage, playParameter);
        }

        public static void GotoPlayPage(Page paraentPage, PlayPageParameters playPageParameters)
        {
            // The parameters travel through the shared AppGlobalData instance, not the URI, so
            // they must be copied in before Navigate.
            AppGlobalData.Instance.PlayPageParameters.Copy(playPageParameters);
            paraentPage.NavigationService.Navigate(new Uri("/UI/PlaybackPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Moves each margin side by 3. ElementReleasedEffect undoes the exact same amounts, so
        /// press and release calls must pair up, or the margin drifts by 3 per unpaired call.
        /// </summary>
        public static void ElementPressedEffect(object sender, ManipulationStartedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                Thickness thick = element.Margin;
                thick.Left += 3;
                thick.Right -= 3;
                thick.Top += 3;
                thick.Bottom -= 3;
                element.Margin = thick;
            }
        }

        public static void ElementReleasedEffect(object sender, ManipulationCompletedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                Thickness thick = element.Margin;
                thick.Left -= 3;
                thick.Right += 3;
                thick.Top -= 3;
                thick.Bottom += 3;
                element.Margin = thick;
            }
        }

        /// <summary>
        /// Throws if sender is not a MediaListView. Message boxes appear only for a foreground
        /// page: one shows e.Message for a network failure, and another reports no results after a
        /// success with Length 0. A Canceled request shows nothing.
        /// </summary>
        public static void HandleContentRequestComplete(this IForegroundPage page, object sender, ContentRequestCompletedArgs e)
        {
            // 提示错误信息
            MediaListView listView = sender as MediaListView;
            if (listView == null)
            {
                throw new AppDiagnostic.Exception("Invalid argument. sender object is not MediaListView");
            }

            if (page != null && page.IsForegroundPage)
            {
                if (e.ErrorLevel == ErrorLevel.Failed && e.ErrorCategory == ErrorCategory.Network)
                {
                    MessageBox.Show(e.Message, "Contoso - 提示", MessageBoxButton.OK);
                }
                else if (ErrorLevel.Succeeded == e.ErrorLevel && listView.ContentSource.Length == 0)
                {
                    MessageBox.Show("没有找到相关结果!", "Contoso - 提示", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Shows nothing unless the client recorded an Error. If a page is given and is not in the
        /// foreground, it also returns silently, while a null page still gets the message box. A
        /// SerializationException maps to the server-busy message, and any other error maps to the
        /// network message.
        /// </summary>
        public static void HandleFetchFailure(GalriniaClient client, RequestResult result, IForegroundPage page)
        {
            if (client.Error != null)
            {
                if (page != null && !page.IsForegroundPage)
                {
                    return;
                }
                if (client.Error is SerializationException)
                {
                    MessageBox.Show("很抱歉, 服务器正忙, 请稍候再试", "Contoso - 提示", MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show("网络连接错误! 请检查您的网络设置.", "Contoso - 提示", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Same error-to-message mapping as the overload above, but without the foreground check.
        /// </summary>
        public static void HandleFetchFailure(this GalriniaClient client, RequestResult result)
        {
            if (client.Error != null)
            {
                if (client.Error is SerializationException)
                {
                    MessageBox.Show("很抱歉, 服务器正忙, 请稍候再试", "Contoso - 提示", MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show("网络连接错误! 请检查您的网络设置.", "Contoso - 提示", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Builds the task name as medianame + " - " + taskname when taskname is set; for example,
        /// "A" and "Ep 2" give "A - Ep 2". Otherwise it uses medianame, and falls back to "unnamed
        /// video". The download path is "/download/" followed by the hash id.
        /// </summary>
        public static NewDownloadArgs PrepareDownload(MediaEpisode episode)
        {
            // prepare download parameter from the episode information
            NewDownloadArgs args = new NewDownloadArgs();
            args.url = episode.durl;
            args.mpurl = episode.mpurl;
            if (!string.IsNullOrEmpty(episode.taskname))
            {
                args.name = episode.medianame + " - " + episode.taskname;
            }
            else
            {
                if (!string.IsNullOrEmpty(episode.medianame))
                {
                    args.name = episode.medianame;
                }
                else
                {
                    args.name = "unnamed video";
                }
            }
            args.hash = episode.hashid;
            args.mid = episode.mid;
            args.path = "/download/" + episode.hashid;
            return args;
        }


        /// <summary>
        /// Navigate BACK to the previous page if there is sufficient entries in the back stack.
        /// </summary>
        /// <param name="page">The page calls the method</param>
        public static void SafeGoBack(this PhoneApplicationPage page)
        {
            // Throws if the page does not implement IForegroundPage. Otherwise it goes back only
            // when the page is in the foreground and the back stack has an entry, and does nothing
            // in any other case.
            IForegroundPage fpage = page as IForegroundPage;
            if (fpage == null)
            {
                throw new AppDiagnostic.Exception("IForegroundPage is not implemented by " + page.ToString());
            }

            if (fpage.IsForegroundPage && page.NavigationService.CanGoBack)
            {
                page.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// A null or empty message hides an existing indicator without creating one. A non-empty
        /// message creates an indeterminate indicator on first use, then shows the text.
        /// </summary>
        public static void SetProgressIndicator(this PhoneApplicationPage page, string message = null)
        {
            ProgressIndicator indicator = SystemTray.GetProgressIndicator(page);
            if (string.IsNullOrEmpty(message))
            {
                if (indicator != null)
                {
                    indicator.IsVisible = false;
                }
            }
            else
            {
                if (indicator == null)
                {
                    indicator = new ProgressIndicator();
                    indicator.IsIndeterminate = true;
                    SystemTray.SetProgressIndicator(page, indicator);
                }
                indicator.IsVisible = true;
                indicator.Text = message;
            }
        }

        /// <summary>
        /// 用16进制的颜色值字符串转换成颜色.
        /// </summary>
        /// <param name="argb">16进制的颜色值</param>
        /// <returns>颜色值 when argb is valid string, else #00000000</returns>
        public static Color ColorFromString(string argb)
        {
            byte alpha = 0, red = 0, green = 0, blue = 0;
            if (!string.IsNullOrEmpty(argb))
            {
                if (argb.StartsWith("#"))
                {
                    argb = argb.Remove(0, 1); // remove the first '#'.
                }

                if (argb.Length == 6)
                {
                    alpha = 255;
                    red = byte.Parse(argb.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = byte.Parse(argb.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = byte.Parse(argb.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                }

                if (argb.Length == 8)
                {
                    alpha = byte.Parse(argb.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    red = byte.Parse(argb.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    green = byte.Parse(argb.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = byte.Parse(argb.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
                }
            }

            return Color.FromArgb(alpha, red, green, blue);
        }

        public static bool IsCollectionNullOrEmpty(ICollection collection)
        {
            // A null collection counts as empty.
            return null == collection || 0 == collection.Count;
        }

        /// <summary>
        /// Marked as a data contract so that derived bindable classes can be serialized.
        /// </summary>
        [DataContractAttribute]
        public class ImplementNotifyPropertyChanged : INotifyPropertyChanged
        {
            #region Implementation of INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;
            public void NotifyPropertyChanged(String propertyName)
            {
                // The delegate is copied into a local first, so a handler removed between the null
                // check and the call cannot cause a null call.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (null != handler)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            protected void SetValue<T>(string propertyName, ref T backingField, T value)
            {
                // Compares by value: an int or a string set to what it already holds does not
                // notify.
                if (!object.Equals(backingField, value))
                {
                    backingField = value;
                    // Raised only after the field is assigned, so handlers read the new value.
                    NotifyPropertyChanged(propertyName);
                }
            }

            #endregion
        }
    }
}
