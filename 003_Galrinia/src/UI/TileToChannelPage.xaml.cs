/*
 * Redirects based on the query string it is opened with. A channel key stores that channel in the
 * shared channel parameters and opens ChannelPage, a ranking key opens RankListPage, and anything
 * else opens MainPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Galrinia.Utilities;

namespace Galrinia.UI
{
	public partial class TileToChannelPage : PhoneApplicationPage
	{
        public bool IsForegroundPage { get; set; }

		public TileToChannelPage()
		{
			this.InitializeComponent();
		}

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			if (this.NavigationContext.QueryString.ContainsKey("channel"))
			{
				AppGlobalData.Instance.ChannelPageParameters.Channel = this.NavigationContext.QueryString["channel"].ToString();
                // The query string is cleared and the latest back-stack entry is removed before
                // redirecting; the main-page branch keeps both.
                this.NavigationContext.QueryString.Clear();
                this.NavigationService.RemoveBackEntry();
				NavigationService.Navigate(ChannelPage.Uri);
			}
			else if (this.NavigationContext.QueryString.ContainsKey("ranking"))
			{
                this.NavigationContext.QueryString.Clear();
                this.NavigationService.RemoveBackEntry();
                NavigationService.Navigate(RankListPage.Uri);
			}
			else
			{
				NavigationService.Navigate(MainPage.Uri);
			}
			base.OnNavigatedTo(e);
		}
	}
}
