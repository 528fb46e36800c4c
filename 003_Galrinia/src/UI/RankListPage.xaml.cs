/*
 * Code-behind for a page of ranking categories. Tapping an entry records a click statistic for its
 * channel, stores the channel in the shared TopRankingPageData and navigates to TopRankingPage,
 * which reads the channel back from there.
 */
namespace Galrinia.UI
{
  using System;
  using Galrinia.Utilities;
  using Microsoft.Phone.Controls;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Animation;
  using System.Windows.Navigation;

  public partial class RankListPage : PhoneApplicationPage
  {
    public RankListPage()
    {
      InitializeComponent();
    }

    private RankListModel _rankListModel;
    public RankListModel RankListModel
    {
      // Created on first read and kept for the life of the page.
      get
      {
        if (_rankListModel == null)
          _rankListModel = new RankListModel();
        return _rankListModel;
      }
    }

    public static Uri Uri
    {
      get
      {
        return new Uri("/UI/RankListPage.xaml", UriKind.Relative);
      }
    }

    // When page is navigated to, update the global data
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      // Marks the current category trace as the rank channel before the base handling runs.
      AppGlobalData.Instance.MediaCategoryTrace.Channel = "rank";
      base.OnNavigatedTo(e);
    }

    private void OnRankTap(object sender, System.Windows.Input.GestureEventArgs e)
    {
      RankListModel.RankListItemModel itemModel = (RankListModel.RankListItemModel)((Grid)sender).DataContext;
      // Only movie, tv, cartoon and variety report a click; any other channel still navigates.
      string channel = string.Copy(itemModel.Channel);
      switch (channel)
      {
        case "movie":
          Galrinia.Report.StatData.AppStat.ReportButtonClick(17);
          break;
        case "tv":
          Galrinia.Report.StatData.AppStat.ReportButtonClick(18);
          break;
        case "cartoon":
          Galrinia.Report.StatData.AppStat.ReportButtonClick(19);
          break;
        case "variety":
          Galrinia.Report.StatData.AppStat.ReportButtonClick(20);
          break;
        default:
          break;
      }
      // The channel travels through AppGlobalData rather than the navigation URI, so it must be
      // set before Navigate.
      AppGlobalData.Instance.TopRankingPageData.Channel = channel;
      NavigationService.Navigate(TopRankingPage.Uri);
    }

    /// <summary>
    /// 榜单按下效果
    /// </summary>
    private void OnListItemPressed(object sender, ManipulationStartedEventArgs e)
    {
      Grid grid = sender as Grid;
      // The background brushes come from the page's resources, and pressing and releasing swap
      // between them.
      grid.Background = Resources["ListItemPressedBackground"] as SolidColorBrush;
    }

    /// <summary>
    /// 榜单释放效果
    /// </summary>
    private void OnListItemReleased(object sender, ManipulationCompletedEventArgs e)
    {
      Grid grid = sender as Grid;
      grid.Background = Resources["ListItemNormalBackground"] as SolidColorBrush;
    }
  }
}
