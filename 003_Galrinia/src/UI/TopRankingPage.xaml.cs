/*
 * Code-behind for the ranking page of one channel. On arrival it prepares the model for the
 * channel stored in AppGlobalData and loads the pivot tab in view. Each tab's data is fetched on
 * demand, when that tab is shown and is not yet loaded, and the reply is written into that tab's
 * detail data. Tapping an item opens MediaDetailPage for its media id.
 */
namespace Galrinia.UI
{
  using System;
  using System.IO.IsolatedStorage;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Navigation;
  using Microsoft.Phone.Controls;
  using Microsoft.Phone.Shell;
  using Galrinia.WebInterface;
  using Galrinia.Utilities;

  public partial class TopRankingPage : PhoneApplicationPage, IForegroundPage
  {
    public TopRankingPage()
    {
      InitializeComponent();
    }

    public static Uri Uri
    {
      get
      {
        return new Uri("/UI/TopRankingPage.xaml", UriKind.Relative);
      }
    }

    /// <summary>
    /// 使用数据
    /// </summary>
    public TopRankingPageData PageData
    {
      get
      {
        // Shared with RankListPage, which sets Channel before navigating here.
        return AppGlobalData.Instance.TopRankingPageData;
      }
    }

    private TopRankingModel _model;
    public TopRankingModel Model
    {
      get
      {
        if (_model == null)
        {
          _model = new TopRankingModel();
        }
        return _model;
      }
    }

    private void OnRankTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      UpdateData();
    }

    /// <summary>
    /// 前向界面
    /// </summary>
    public bool IsForegroundPage
    {
      get;
      set;
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      // Marked as foreground while the page is shown; OnNavigatedFrom clears the flag.
      IsForegroundPage = true;

      Model.Update(PageData.Channel);

      UpdateData();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
      IsForegroundPage = false;

      base.OnNavigatedFrom(e);
    }

    private void UpdateData()
    {
      // Guards against a pivot index beyond the ranks the model holds.
      if (Pivot.SelectedIndex >= Model.Ranks.Count)
        return;
      TopRankingModel.TopRankingDetailData detailData = Model.Ranks[Pivot.SelectedIndex];

      // A tab that is already loaded is not fetched again, so switching back to it costs no
      // request.
      if (detailData != null && !detailData.Loaded)
      {
        RankType rankType = detailData.RankType;
        switch (rankType)
        {
          case RankType.DailyRank:
            Galrinia.Report.StatData.AppStat.ReportButtonClick(21);
            break;
          case RankType.WeeklyRank:
            Galrinia.Report.StatData.AppStat.ReportButtonClick(22);
            break;
          default:
            Galrinia.Report.StatData.AppStat.ReportButtonClick(23);
            break;
        }

        string channel = PageData.Channel;
        GalriniaClient client = new GalriniaClient();
        MediaRankingRequestArgs args = new MediaRankingRequestArgs(channel, rankType);

        // The handler captures rankType and detailData, so a reply lands in the tab that asked for
        // it even if the selection has moved on. A bad result is handed to UIHelper with this page
        // and leaves the tab unchanged.
        client.RankingListFetchCompleted += (c, r) =>
        {
          if (RequestResult.IsBadRequestResult(r))
          {
            UIHelper.HandleFetchFailure(c, r, this);
            return;
          }

          detailData.Update(rankType, r);
        };

        client.FetchMediaRankingList(args);
      }


    }

    private void OnTopRankingItemTap(object sender, System.Windows.Input.GestureEventArgs e)
    {
      TopRankingModel.TopRankingDetailData.ItemData data = (TopRankingModel.TopRankingDetailData.ItemData)((FrameworkElement)sender).DataContext;

      MediaDetailPage.Navigate(this, data.Data.mediaid);
    }

    private void OnTopRankingItemPressed(object sender, ManipulationStartedEventArgs e)
    {
      UIHelper.ElementPressedEffect(sender, e);
    }

    private void OnTopRankingItemReleased(object sender, ManipulationCompletedEventArgs e)
    {
      UIHelper.ElementReleasedEffect(sender, e);
    }
  }
}
