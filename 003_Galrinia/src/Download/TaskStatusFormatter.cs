/*
 * Converts a background transfer TaskStatus into a fixed Chinese text for display through
 * bindings. Accepted, Pending and Waiting share one text, and the two waiting-for-power states
 * share another. Values that aren't a TaskStatus, or statuses not listed, fall through to
 * ToString.
 */
namespace Galrinia.Download
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Galrinia.Utilities;
    using Microsoft.Phone.BackgroundTransfer;
    using Galrinia.Contents;

    public class TaskStatusFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TaskStatus)
            {
                switch ((TaskStatus)value)
                {
                    case TaskStatus.Accepted:
                    case TaskStatus.Pending:
                    case TaskStatus.Waiting:
                        return "等待中";
                    case TaskStatus.Active:
                        return "正在下载";
                    case TaskStatus.Completed:
                        return "下载完成";
                    case TaskStatus.WaitingForExternalPower:
                    case TaskStatus.WaitingForExternalPowerDueToBatterySaverMode:
                        return "此下载需要电源连接";
                    case TaskStatus.WaitingForNonVoiceBlockingNetwork:
                        return "此下载不支持您当前的网络";
                    case TaskStatus.WaitingForWiFi:
                        return "此下载需要WiFi网络";
                    case TaskStatus.Failed:
                        return "下载失败";
                }
            }
            // A null value throws here, since ToString is called on it.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Ignores its input and always returns Waiting, so a two-way binding writes Waiting
            // back.
            return TaskStatus.Waiting;
        }
    }
}
