/*
 * Collects a feedback form and posts it to the feedback service. Submitting first checks the
 * network. It then builds a parameter dictionary from the type boxes, the description, the contact
 * and the app version, and hands it to PostData. The completion handler shows a toast with the
 * outcome and resets the form on success. The contact box shows a grey placeholder that the focus
 * handlers clear and restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Galrinia.WebInterface;
using System.Collections;
using Galrinia.Utilities;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Galrinia.Report;

namespace Galrinia.UI
{
	public partial class FeedbackPage : PhoneApplicationPage
    {
        /// <summary>
        /// Placeholder text for the contact box; the focus handlers and the reset after success
        /// compare against it or restore it.
        /// </summary>
        private static readonly string ContactDefaultValue = "邮箱/QQ/手机";

		public FeedbackPage()
		{
			this.InitializeComponent();
		}

		private void btnSubmit_Click(object sender, EventArgs e)
		{
            if (!StatData.IsNetworkAvailable)
            {
                App.Instance.ToastNotification("没有可用的网络连接, 请检查您的网络设置");
                return;
            }
            // Taking focus off the text boxes fires txtContact_LostFocus, so an empty contact
            // becomes the placeholder before it is validated.
            this.Focus();
			var dict = new Dictionary<string, object>();
			dict.Add("cli", "winphone");

            StringBuilder qType = new StringBuilder();

            // Each checked box adds its digit in a fixed order, so checking the suggestion and
            // other boxes gives "25".
            if (this.cbxQF.IsChecked == true)
			{
                qType.Append("1");
            }
            if (this.cbxSugg.IsChecked == true)
            {
                qType.Append("2");
            }
            if (this.cbxRequire.IsChecked == true)
			{
                qType.Append("3");
            }
            if (this.cbxConsult.IsChecked == true)
            {
                qType.Append("4");
            }
            if (this.cbxOther.IsChecked == true)
            {
                qType.Append("5");
            }

			if (qType.Length > 0)
			{
                dict.Add("type", qType.ToString());
			}
			else
			{
				App.Instance.ToastNotification("请选择反馈类型");
				return;
			}
            // Descriptions that are only whitespace are rejected, but the text is sent untrimmed.
            if (string.IsNullOrEmpty(this.txtQDescription.Text.Trim()))
            {
                App.Instance.ToastNotification("请输入问题描述");
                return;
            }
            dict.Add("askDescription", this.txtQDescription.Text);
            // A contact is kept when its trimmed text looks like an email address or is eight or
            // more digits. Anything else, including the placeholder, is replaced by a fixed
            // fallback address.
            if (Regex.IsMatch(this.txtContact.Text.Trim(), @"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$") || Regex.IsMatch(this.txtContact.Text.Trim(), @"^\d{8,}$"))
            {
                dict.Add("contact-value", this.txtContact.Text);
            }
            else
            {
                dict.Add("contact-value", "winphone@mail.example");
            }
            dict.Add("ver", AppSettings.ApplicationVersion);

            PostData(dict, "反馈已提交，感谢您的支持！");   
		}

        /// <summary>
        /// The reply counts as success if its body contains "ok". A network error shows no message.
        /// The handler runs on the UI thread.
        /// </summary>
        private void PostData(IDictionary<string, object> parameters, string message)
        {
            string url = "http://feedback.example/api/zeus_feedback";
            HttpPostHelper post = new HttpPostHelper();
            post.DownloadStringCompleted += new HttpPostHelper.DownloadStringCompletedHandler(
            (object sender, Galrinia.Utilities.DownloadStringCompletedEventArgs e) =>
            {
                if (e.Error == null)
                {
                    if (e.Result.Contains("ok"))
                    {
                        App.Instance.ToastNotification(message);

                        // On success the description, the type selections and the contact
                        // placeholder are all reset.
                        this.txtQDescription.Text = string.Empty;
                        foreach (RadioButton rdo in this.QTypePanel.Children)
                        {
                            rdo.IsChecked = false;
                        }
                        this.txtContact.Text = ContactDefaultValue;
                        this.txtContact.Foreground = new SolidColorBrush(Colors.Gray);
                    }
                    else
                    {
                        App.Instance.ToastNotification("反馈提交失败，请检查网络连接！");
                    }
                }
            });
            post.PostData(url, parameters); 
        }

        private void txtContact_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the placeholder is cleared; text the user typed stays.
            if (this.txtContact.Text == ContactDefaultValue)
            {
                this.txtContact.Text = string.Empty;
                this.txtContact.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void txtContact_LostFocus(object sender, RoutedEventArgs e)
        {
            // Input that is only whitespace counts as empty and restores the grey placeholder.
            if (this.txtContact.Text.Trim() == string.Empty)
            {
                this.txtContact.Text = ContactDefaultValue;
                this.txtContact.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }
	}
}
