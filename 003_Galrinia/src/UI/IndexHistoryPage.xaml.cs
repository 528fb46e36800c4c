/*
 * Shows the filter history of the current channel and reruns a chosen record. History, Channel and
 * PageTitle all read from AppGlobalData.Instance, so the page keeps no state of its own. Tapping a
 * record fills AppGlobalData.Instance.ChannelIndexParameters and navigates to
 * ChannelIndexResultPage. The context menu removes one record or clears them all.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Galrinia.Utilities;
using System.Windows.Input;
using Galrinia.Report;
using Galrinia.WebInterface;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Galrinia.UI
{
    public partial class IndexHistoryPage : PhoneApplicationPage
    {
        public static Uri Uri
        {
            // Each call builds a new relative Uri, for use with NavigationService.Navigate.
            get { return new Uri("/UI/IndexHistoryPage.xaml", UriKind.Relative); }
        }

        public IndexHistoryData History
        {
            get
            {
                return AppGlobalData.Instance.IndexHistoryData;
            }
        }

        public string Channel
        {
            get
            {
                return AppGlobalData.Instance.ChannelPageParameters.Channel;
            }
        }

        public string PageTitle
        {
            get
            {
                // The title is the channel's display name from ChannelNameConverter with a fixed
                // suffix appended.
                return ChannelNameConverter.Convert(Channel) + "筛选历史";
            }
        }

        public IndexHistoryPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The emptiness check runs only when the page is navigated to, so clearing the records
            // from the menu while the page is shown leaves it open.
            if (History.Records.Count == 0)
            {
                //没有筛选记录时退返回上一页
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
                return;
            }
        }

        private void OnListItemPressed(object sender, ManipulationStartedEventArgs e)
        {
            Grid grid = sender as Grid;
            // The pressed and released handlers swap the grid's background between two brushes
            // taken from the page's resources.
            grid.Background = Resources["ListItemPressedBackground"] as SolidColorBrush;
        }

        private void OnListItemReleased(object sender, ManipulationCompletedEventArgs e)
        {
            Grid grid = sender as Grid;
            grid.Background = Resources["ListItemNormalBackground"] as SolidColorBrush;
        }


		private void OnIndexHistoryRecordTap(object sender, System.Windows.Input.GestureEventArgs e)
		{
            if (!StatData.IsNetworkAvailable)
            {
                MessageBox.Show("没有可用的网络连接, 请检查您的网络设置", "视界 - 提示", MessageBoxButton.OK);
                return;
            }

			// The record comes from the tapped grid's DataContext, not from the event arguments.
			IndexHistoryData.IndexRecord record = (sender as Grid).DataContext as IndexHistoryData.IndexRecord;
			ChannelIndexParameters parameters = AppGlobalData.Instance.ChannelIndexParameters;
			parameters.IndexArgs = record.Args.Clone() as MediaListRequestArgs;
            // All of the shared parameters are set before Navigate is called, so they already hold
            // this record's values when navigation starts.
            parameters.IndexConfirmed = true;
            parameters.TagDirectories = null;
            parameters.IndexDescription = string.Copy(record.Description);
			NavigationService.Navigate(ChannelIndexResultPage.Uri);
		}

        private void OnMenuDeleteClicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            IndexHistoryData.IndexRecord record = menuItem.Tag as IndexHistoryData.IndexRecord;
            History.Pop(record);
        }

        private void OnMenuClearClicked(object sender, RoutedEventArgs e)
        {
            History.Records.Clear();
        }
    }
}
