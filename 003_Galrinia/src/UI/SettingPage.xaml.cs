/*
 * Settings page whose button starts an asynchronous clear of the local cache through CacheManager.
 * While the clear runs, the button is disabled and a progress indicator is shown. The completion
 * and cancel events both restore the page. The page subscribes to these events only while it is
 * shown. Leaving the page unsubscribes, cancels any clear still running and resets the controls.
 */
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Controls;
using Galrinia.Caches;
using Galrinia.Utilities;

namespace Galrinia.UI
{
    public partial class SettingPage : PhoneApplicationPage
    {
        public SettingPage()
        {
            InitializeComponent();
        }

        private void OnClearCacheButtonClick(object sender, RoutedEventArgs e)
        {
            UIHelper.SetProgressIndicator(this, "正在清空缓存");
            (sender as Button).IsEnabled = false;
            CacheManager.Instance.AsyncClearCache();
        }

        private void OnClearCompleted()
        {
            ResetState();
            MessageBox.Show("本地缓存已经清空", "影音播放器", MessageBoxButton.OK);
        }

        private void ResetState()
        {
            clearCacheButton.IsEnabled = true;
            UIHelper.SetProgressIndicator(this, null);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            CacheManager.Instance.ClearCompleted += OnClearCompleted;
            CacheManager.Instance.ClearCanceled += OnClearCanceled;

            base.OnNavigatedTo(e);
        }

        private void OnClearCanceled()
        {
            ResetState();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            CacheManager.Instance.ClearCompleted -= OnClearCompleted;
            CacheManager.Instance.ClearCanceled -= OnClearCanceled;
            // Cancelling after unsubscribing means this page gets no cancel callback, so
            // ResetState is called directly.
            CacheManager.Instance.AsyncCancelClearCache();
            ResetState();

            base.OnNavigatedFrom(e);
        }

        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {

        }
    }
}
