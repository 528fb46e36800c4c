/*
 * Checks for a newer app build and acts on the server's reply. Tapping the update button gathers a
 * device identifier and the OS version, starts an asynchronous check on a new GalriniaClient, and
 * hands the reply to OnCheckForUpdateCompleted. That static handler either says the app is
 * current, offers an update or requires one. Any update opens the store detail page through
 * GoToMKT, using the address from the reply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Galrinia.WebInterface;
using Galrinia.Utilities;
using Microsoft.Phone.Tasks;
using static Galrinia.Report.StatData;

namespace Galrinia.UI
{
	public partial class AboutPage : PhoneApplicationPage
	{

        /// <summary>
        /// Bound text that joins a fixed label with the version from AppSettings; it is rebuilt on
        /// every read, so it follows the current setting.
        /// </summary>
        public string AppVersionText
        {
            get
            {
                return "WinPhone版V" + AppSettings.ApplicationVersion;
            }
        }

		public AboutPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// A null reply, or one not newer than the running version, ends here. The "already
		/// current" notice appears only while the frame is showing AboutPage, so a check that
		/// finishes while another page is up stays silent.
		/// </summary>
		public static void OnCheckForUpdateCompleted(GalriniaClient client, AppUpdateInformation update)
		{
            if (update == null || !update.NewerThanVersion(AppSettings.ApplicationVersion))
			{
                if (Application.Current.RootVisual is PhoneApplicationFrame) {
                    var current = (Application.Current.RootVisual as PhoneApplicationFrame).Content;
                    if (current is AboutPage)
                    {
                        MessageBox.Show("已经是最新版本", "风行 - 提示", MessageBoxButton.OK);
                    }
                }
                return;
			}

            // The update address is also the store content identifier that GoToMKT receives.
            string appId = update.UpdateAddress.ToString();

			switch (update.UpdateType)
			{
				case UpdateType.None:
                    if (Application.Current.RootVisual is PhoneApplicationFrame) {
                        var current = (Application.Current.RootVisual as PhoneApplicationFrame).Content;
                        if (current is AboutPage)
                        {
                            MessageBox.Show("已经是最新版本", "风行 - 提示", MessageBoxButton.OK);
                        }
                    }
					break;
				case UpdateType.Prompt:
					var option = MessageBox.Show("检测到可用更新, 建议您请点击确定进行更新", "更新提示", MessageBoxButton.OKCancel);
                    if (option == MessageBoxResult.OK)
					{
                        GoToMKT(appId);
					}

					break;
				// The forced case shows a dialog with only an OK button and then opens the store
				// page.
				case UpdateType.Force:
					MessageBoxResult result = MessageBox.Show("检测到重要更新, 您必须更新才可以继续使用", "更新提示", MessageBoxButton.OK);
					if (result != MessageBoxResult.OK)
					{
						App.ExceptionExit();
					}
                    GoToMKT(appId); 
					break;
			}
		}

        private static void GoToMKT(string appId)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
            marketplaceDetailTask.ContentIdentifier = appId;
            marketplaceDetailTask.Show();
        }

		private void OnButtonUpdateClicked(object sender, RoutedEventArgs e)
		{
            object idValue = null;
            string devId = null;
            try
            {
                // The raw id bytes are joined as decimal numbers with no separator, so bytes {1,
                // 23, 4} give "1234". When the property is absent, or reading it throws, the id
                // stored in AppSettings is used instead.
                if (Microsoft.Phone.Info.DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out idValue))
                {
                    byte[] id = new byte[20];
                    id = (byte[])idValue;
                    for (int i = 0; i < id.Length; i++)
                    {
                        devId = devId + String.Format("{0}", id[i]);
                    }
                }
                else
                {
                    devId = AppSettings.DeviceUniqueId; 
                }
            }
            catch
            {
                devId = AppSettings.DeviceUniqueId; 
            }
            string version = AppStat.ApplicationVersion;
            string osVersion = Environment.OSVersion.Version.ToString();
			// The third request argument is passed as an empty string.
			AppUpdateRequestArgs arg = new AppUpdateRequestArgs(devId, osVersion, "");

			GalriniaClient client = new GalriniaClient();
			client.CheckForUpdateCompleted += new AsyncIoCompletedHandler<AppUpdateInformation>(OnCheckForUpdateCompleted);
			client.CheckForUpdate(arg);
		}
	}
}
