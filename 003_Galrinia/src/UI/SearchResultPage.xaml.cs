/*
 * Hosts the search control and tracks whether the page is in the foreground. Search results are
 * cleared only when navigating to the main page, so moving to any other page keeps them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Galrinia.Utilities;
using Galrinia.WebInterface;

namespace Galrinia.UI
{
	public partial class SearchResultPage : PhoneApplicationPage, IForegroundPage
	{
        public bool IsForegroundPage { get; set; }

		public SearchResultPage()
		{
			this.InitializeComponent();
		}

        public static Uri Uri { get { return new Uri("/UI/SearchResultPage.xaml", UriKind.Relative); } }

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
            IsForegroundPage = true;
			base.OnNavigatedTo(e);
		}

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
            if (e.Uri == MainPage.Uri)
            {
                this.SearchControl.ClearSearchResult();
            }
            IsForegroundPage = false;
			base.OnNavigatedFrom(e);
		}
	}
}
