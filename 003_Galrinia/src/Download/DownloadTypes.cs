/*
 * Declares the callback signatures, task status values and notification kinds for the download
 * code, plus an observer contract that exposes an observable collection of task properties.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Galrinia.UI;

namespace Galrinia.Download
{
    public delegate void HttpDownloadCompletedHandler(HttpClient client, HttpDownloadCompletedEventArgs e);

    /// <summary>
    /// Covers acceptance, the waiting states for power, battery saver, network or Wi-Fi, then
    /// Active, and the two end states Completed and Failed.
    /// </summary>
    public enum TaskStatus
    {
        Accepted,
        Pending,
        Waiting,
        WaitingForExternalPower,
        WaitingForExternalPowerDueToBatterySaverMode,
        WaitingForNonVoiceBlockingNetwork,
        WaitingForWiFi,
        Active,
        Completed,
        Failed
    }

    public delegate void DownloadManagerInstanceChangedHandler();

    public delegate void DownloadNotificationHandler(DownloadManager sender, DownloadNotificationArgs e);

    public enum DownloadNotificationType { DownloadCreated, DownloadLimitReached, DownloadCompleted, DownloadRemoved, DownloadFailed }

    public interface IDownloadObserver
    {
        ObservableCollection<ObservableTaskProperties> TaskList { get; set; }
    }
}
