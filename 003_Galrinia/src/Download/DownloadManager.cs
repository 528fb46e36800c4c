/*
 * Runs video downloads in two stages: a pooled GalriniaClient sends a task's DispatchUrl to get
 * the file size and candidate URLs, then a phone background transfer fetches the file into
 * /shared/transfers and merges it into the task's FilePath. A task goes from Accepted (waiting for
 * dispatch) to Pending (has a URL, waiting for a transfer slot), then to Waiting/Active and the
 * other waiting states, and ends Completed or Failed. Each change is written back through
 * _taskPool.Update. Transfer events are matched to tasks by TransferRequestId. A failed transfer
 * moves on to the next candidate URL before the task is declared failed. Notifications are posted
 * to the UI dispatcher.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Phone.Controls;
using Microsoft.Phone.BackgroundTransfer;
using Galrinia.WebInterface;
using Galrinia.WebInterface.Interfaces;
using Galrinia.Utilities;
using static Galrinia.Report.StatData;
using Galrinia.Report;

namespace Galrinia.Download
{
    /// <summary>
    /// Background transfer policy
    /// 1. 只允许最多用5个BT的队列
    /// 
    /// Foreground download management policy
    /// 1. 只允许最多32个下载任务, 超出时给错误提示
    /// </summary>
    public class DownloadManager
    {
        /// <summary>Maximum allowed number of queued background transfer requests</summary>
        public const Int32 MaxQueuedBackgroundTransfer = 5;
        /// <summary>Maximum allowed number of downloads</summary>
        public const Int32 MaxDownloads = 32;
        /// <summary>Events invoked after the instance is fully initialized</summary>
        public static event DownloadManagerInstanceChangedHandler InstanceChanged;
        /// <summary>
        /// Raised only through FireDownloadNotification, so handlers run on the UI dispatcher.
        /// </summary>
        public event DownloadNotificationHandler DownloadNotification;
        
        #region Singleton Access
        private static DownloadManager _instance;
        /// <summary>Get the singleton instance of the DownloadManager</summary>
        public static DownloadManager Instance
        {
            // There is no lock, so first access should come from one thread; folders are created
            // before construction, and InstanceChanged fires only after _instance is assigned.
            get
            {                
                if (_instance == null)
                {
                    PreInstanceInitialize();
                    _instance = new DownloadManager();
                    PostInstanceInitialize();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// The persisted list of tasks; CollectionChanged from it keeps _information current on add
        /// and remove.
        /// </summary>
        private ObservableTaskPool _taskPool;
        /// <summary>
        /// Grows on demand and never shrinks; a client is free when it is not busy and its State is
        /// null.
        /// </summary>
        private List<GalriniaClient> _clientPool;
        private DownloadInformation _information;
        /// <summary>All information exposed to outer world</summary>
        public DownloadInformation Information { get { return _information; } }

        #region Speak with world

        private static void PreInstanceInitialize()
        {
            FileHelper.CreateDirectory("/download");
            FileHelper.CreateDirectory("/shared");
            FileHelper.CreateDirectory("/shared/transfers");
        }

        /// <summary>
        /// Sync runs first so tasks whose transfer has vanished are back to Pending before the
        /// totals, the dispatch of one Accepted task and the scheduling sweep run.
        /// </summary>
        private DownloadManager()
        {
            _information = new DownloadInformation();
            _clientPool = new List<GalriniaClient>();
            _taskPool = new ObservableTaskPool("/download");
            _taskPool.CollectionChanged += OnTaskPoolCollectionChanged;
            SynchronizeTransferProgress();
            UpdateDownloadInformation();
            DispatchDownloadUsingPool();
            SchedulePendingTask();
        }

        private void OnTaskPoolCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateDownloadInformation();
        }

        private static void PostInstanceInitialize()
        {
            if (InstanceChanged != null)
            {
                InstanceChanged();
            }
        }

        /// <summary>
        /// Recomputes totals from scratch. For example, a task with total 1000 and 400 received
        /// adds 400 used and 1000 required, and a task with an unknown total (0) and 500 received
        /// adds 500 to both.
        /// </summary>
        private void UpdateDownloadInformation()
        {
            _information.Reset();
            foreach (TaskObject task in _taskPool)
            {
                _information.NumberOfDownloads += 1;
                if (task.BytesTransferred > 0)
                {
                    _information.UsedDiskSpace += task.BytesTransferred;
                }
                if (task.TotalBytesToTransfer > 0)
                {
                    _information.RequiredDiskSpace += task.TotalBytesToTransfer;
                }
                else if (task.BytesTransferred > 0)
                {
                    _information.RequiredDiskSpace += task.BytesTransferred;
                }
            }
        }

        #endregion

        #region Transfer Synchronization

        /// <summary>
        /// Matches stored tasks to the transfers that are still live, after a restart for example.
        /// </summary>
        private void SynchronizeTransferProgress()
        {
            foreach (TaskObject task in _taskPool)
            {
                if (!String.IsNullOrEmpty(task.TransferRequestId))
                {
                    BackgroundTransferRequest transfer = BackgroundTransferService.Find(task.TransferRequestId);
                    if (transfer != null)
                    {
                        // Handlers are attached to the request object returned here, then its
                        // current progress and status are applied, which can complete or fail the
                        // task at once.
                        transfer.TransferProgressChanged += OnTransferProgressChanged;
                        transfer.TransferStatusChanged += OnTransferStatusChanged;
                        HandleTransferProgressChanged(transfer, task);
                        HandleTransferStatusChanged(transfer, task);
                    }
                    else
                    {
                        // The request no longer exists, so its id is dropped.
                        task.TransferRequestId = null;
                        // A finished or failed task keeps its status; any other goes back to
                        // Pending, from the start, so SchedulePendingTask queues it again.
                        if (task.Status != TaskStatus.Completed && task.Status != TaskStatus.Failed)
                        {
                            task.Status = TaskStatus.Pending;
                            task.BytesTransferred = 0;
                        }
                        _taskPool.Update(task);
                    }
                }
                else if (task.Status == TaskStatus.Completed && task.BytesTransferred != task.TotalBytesToTransfer)
                {
                    // A completed task with no request shows full progress.
                    task.BytesTransferred = task.TotalBytesToTransfer;
                }
            }
        }

        #endregion

        #region Dispatch Download

        /// <summary>
        /// Claims the client by setting State before returning, so a nested lookup can't hand out
        /// the same client twice.
        /// </summary>
        private GalriniaClient GetGalriniaClientFromPool(TaskObject task)
        {
            foreach (GalriniaClient client in _clientPool)
            {
                if (!client.IsBusy && client.State == null)
                {
                    client.State = task;
                    return client;
                }
            }
            GalriniaClient createdClient = new GalriniaClient();
            createdClient.State = task;
            createdClient.FspMp4DownloadDispatchCompleted += OnFspMp4DownloadDispatchCompleted;
            _clientPool.Add(createdClient);
            return createdClient;
        }

        /// <summary>
        /// 从下载任务池中DISPATCH一次下载。
        /// </summary>
        /// <param name="task">Schedule download with the given download task, call with null as parameter to 
        /// search for next schedule candidate task.</param>
        private void DispatchDownloadUsingPool(TaskObject task = null)
        {
            // With no argument, the first Accepted task in the pool is the candidate.
            if (task == null)
            {
                //searching for new candidate
                task = _taskPool.First(TaskStatus.Accepted);
            }
            if (task == null)
            {
                return;
            }
            // Stops a second dispatch of the same task; the flag is cleared in the completion
            // handler or by DeclareTaskFailed.
            if (task.IsDispatchInProgress)
            {
                return;
            }
            GalriniaClient client = GetGalriniaClientFromPool(task);

            task.IsDispatchInProgress = true;
            Boolean invoked = client.FspMp4DownloadDispatch(new FspDispatchRequestArgs(task.DispatchUrl));
            // The request never started, so the client is released at once and the task fails
            // instead of waiting for a completion that won't come.
            if (!invoked)
            {
                client.State = null;
                DeclareTaskFailed(task);
                _taskPool.Update(task);
            }
        }

        /// <summary>
        /// With null every client's request is cancelled; otherwise only the first client whose
        /// State is the task.
        /// </summary>
        private void CancelDispatchRequest(TaskObject task = null)
        {
            if (task == null)
            {
                foreach (GalriniaClient client in _clientPool)
                {
                    GalriniaClient.SafeIoCancel(client);
                }
                return;
            }
            foreach (GalriniaClient client in _clientPool)
            {
                if (client.State == task)
                {
                    GalriniaClient.SafeIoCancel(client);
                    break;
                }
            }
        }

        private void OnFspMp4DownloadDispatchCompleted(GalriniaClient client, FspMp4DownloadDispatchResult result)
        {
            AppStat.ReportResponseJobsfeService(client, result, ResponseJobsfeServiceReport.RequestType.download);
            TaskObject task = client.State as TaskObject;
            // A task that is no longer Accepted, such as one already failed, is ignored; the
            // client keeps its State in that case.
            if (task == null || task.Status != TaskStatus.Accepted)
            {
                return;
            }

            HandleFspMp4DownloadDispatchComplete(client, result);

            task.IsDispatchInProgress = false;
            _taskPool.Update(task);
            // State is cleared only after this call, so the next dispatch cannot reuse this client
            // and either takes another free one or creates one.
            DispatchDownloadUsingPool(null); //next dispatch
            client.State = null; //mark as free
        }

        private void HandleFspMp4DownloadDispatchComplete
            (GalriniaClient client, FspMp4DownloadDispatchResult result)
        {
            TaskObject task = (TaskObject)client.State;
            // A cancelled request is not reported as a failure, and the task keeps its status.
            if (RequestResult.IsBadRequestResult(result))
            {
                if (!client.IoCancelled)
                {
                    DeclareTaskFailed(task, client.Error);
                }
                return;
            }
            // A missing or unparsable size becomes 0, which DetermineTransferPreference maps to
            // None.
            long fileSize = StringHelper.LongParse(result.attr.size, 0L);
            // 94371840 equals 90 * 1024 * 1024, the AllowBattery limit in
            // DetermineTransferPreference; the warning shows at most once, because the first-start
            // flag is cleared and stored in application settings.
            if (fileSize > 94371840 && (Application.Current as App).FirstStartApp)
            {
                (Application.Current as App).FirstStartApp = false;
                IsolatedStorageSettings.ApplicationSettings["FirstStartApp"] = false;
                MessageBox.Show("由于系统限制，下载超过100M的文件时，必须在WiFi环境下，并且要外接电源。\r\rWiFi下载较慢时，建议连接PC软件Zune，使用电脑同步网络下载。", "视频播放器", MessageBoxButton.OK);

                var ntf = new DownloadNotificationArgs()
                {
                    TaskHash = task.HashId,
                    TaskName = task.Name
                };
                ntf.NotificationType = DownloadNotificationType.DownloadCreated;
                FireDownloadNotification(ntf);
            }
            // The first URL is used now and the whole list is kept so SelectNextRequestUrl can
            // fall back along it.
            task.Status = TaskStatus.Pending;
            task.StatusBeforeFailed = TaskStatus.Pending;
            task.TotalBytesToTransfer = fileSize;
            task.BytesTransferred = 0;
            task.RequestUrl = result.urls[0];
            task.RequestUrlCandidates = result.urls;
            // Queues only this task, and only if a slot is free; otherwise it stays Pending for a
            // later sweep.
            SchedulePendingTask(task);
        }
        #endregion

        #region BackgroundTransferRequest Scheduling and Management

        /// <summary>
        /// Counts the requests already queued and fills the free slots. For example, with 3 queued
        /// and 4 Pending tasks, the first two Pending tasks in pool order are tried, and only
        /// successful adds use a slot.
        /// </summary>
        private void SchedulePendingTask(TaskObject priorTask = null)
        {
            Int32 numberOfTransferRequests = 0;
            foreach (BackgroundTransferRequest transfer in BackgroundTransferService.Requests)
            {
                ++numberOfTransferRequests;
                transfer.Dispose();
            }
            if (priorTask == null)
            {
                foreach (TaskObject task in _taskPool)
                {
                    if (numberOfTransferRequests >= MaxQueuedBackgroundTransfer)
                    {
                        break;
                    }
                    if (task.Status == TaskStatus.Pending)
                    {
                        if (CreateBackgroundTransferRequest(task))
                        {
                            ++numberOfTransferRequests;
                        }
                    }
                }
            }
            else
            {
                if (numberOfTransferRequests < MaxQueuedBackgroundTransfer)
                {
                    if (CreateBackgroundTransferRequest(priorTask))
                    {
                        ++numberOfTransferRequests;
                    }
                }
            }
        }

        /// <summary>
        /// Picks by remaining bytes: 10 MB gives AllowCellularAndBattery, 50 MB gives AllowBattery,
        /// and more than 90 MB, or 0 when the size is unknown, gives None (Wi-Fi and external power
        /// only).
        /// </summary>
        private TransferPreferences DetermineTransferPreference(long fileSize)
        {
            if (fileSize > 0)
            {
                if (fileSize <= 18 * 1024 * 1024)
                {
                    return TransferPreferences.AllowCellularAndBattery;
                }
                if (fileSize <= 90 * 1024 * 1024)
                {
                    return TransferPreferences.AllowBattery;
                }
            }
            return TransferPreferences.None;
        }

        private bool CreateBackgroundTransferRequest(TaskObject task)
        {
            #region Do nothing on ineligible task
            if (task.Status != TaskStatus.Pending)
            {
                return false;
            }
            #endregion

            #region Create new backgroundtransfer request and add it to the background transfer service
            // One temporary file per task, named by HashId, which is merged into FilePath on
            // completion.
            task.TemporaryPath = "/shared/transfers/" + task.HashId;
            Uri localUri = new Uri(task.TemporaryPath, UriKind.Relative);
            Uri cdnUri = new Uri(task.RequestUrl, UriKind.Absolute);
            BackgroundTransferRequest transfer = new BackgroundTransferRequest(cdnUri, localUri);
            transfer.TransferProgressChanged += OnTransferProgressChanged;
            transfer.TransferStatusChanged += OnTransferStatusChanged;
            // After a fresh dispatch or a URL fallback BytesTransferred is 0, so this is the full
            // file size.
            transfer.TransferPreferences = DetermineTransferPreference(task.TotalBytesToTransfer - task.BytesTransferred);
            #endregion

            #region Modify the prefernce on exceptions and re-try
            Boolean shouldRetry = true;
            Boolean isRequestAdded = false;
            // At most two attempts: if Add throws with a looser preference, it retries once with
            // None; a failure with None fails the task.
            while (shouldRetry)
            {
                shouldRetry = false;
                try
                {
                    // Set before Add so that transfer events, which look the task up by this id,
                    // can find it.
                    task.TransferRequestId = transfer.RequestId;
                    BackgroundTransferService.Add(transfer);
                    isRequestAdded = true;
                    task.Status = TaskStatus.Waiting;
                }
                catch (Exception e)
                {
                    if (transfer.TransferPreferences != TransferPreferences.None)
                    {
                        shouldRetry = true;
                        transfer.TransferPreferences = TransferPreferences.None;
                    }
                    if (!shouldRetry)
                    {
                        task.TransferRequestId = null;
                        DeclareTaskFailed(task, e);
                    }
                }
            }
            #endregion

            // Runs on both success and failure, so the new status or failure is stored.
            _taskPool.Update(task);
            return isRequestAdded;
        }

        /// <summary>
        /// Completed counts only with no error, HTTP 200 or 206, and all bytes received; a 206 with
        /// 5,000 of 10,000 bytes maps to Failed. Paused shows as Waiting, and None or Unknown
        /// becomes Pending.
        /// </summary>
        private TaskStatus StatusMap(BackgroundTransferRequest transfer)
        {
            switch (transfer.TransferStatus)
            { //TransferStatus is CAPABLE WITH serveral additional status
                case TransferStatus.Completed:
                    {//we've download the complete file
                        if (transfer.TransferError == null)
                        {
                            if (transfer.StatusCode == 200 || transfer.StatusCode == 206)
                            {
                                if (transfer.BytesReceived >= transfer.TotalBytesToReceive)
                                {
                                    return TaskStatus.Completed;
                                }
                            }
                        }
                        return TaskStatus.Failed;
                    }
                case TransferStatus.Waiting:
                case TransferStatus.Paused: return TaskStatus.Waiting;
                case TransferStatus.WaitingForExternalPower: return TaskStatus.WaitingForExternalPower;
                case TransferStatus.WaitingForExternalPowerDueToBatterySaverMode: return TaskStatus.WaitingForExternalPowerDueToBatterySaverMode;
                case TransferStatus.WaitingForNonVoiceBlockingNetwork: return TaskStatus.WaitingForNonVoiceBlockingNetwork;
                case TransferStatus.WaitingForWiFi: return TaskStatus.WaitingForWiFi;
                case TransferStatus.Transferring: return TaskStatus.Active;
            }
            // TransferStatus.None, TransferStatus.Unknown
            return TaskStatus.Pending;
        }

        /// <summary>
        /// Leaves task null when no task owns the request; such a request is removed and its file
        /// deleted. Exceptions are swallowed, which also leaves task null, so the caller skips the
        /// event.
        /// </summary>
        private void PreHandleTransferEvent(BackgroundTransferEventArgs e, ref TaskObject task)
        {
            try
            {
                BackgroundTransferRequest transfer = e.Request;
                task = _taskPool.FindTaskObjectByRequestId(transfer.RequestId);
                if (task == null)
                {
                    try
                    {
                        BackgroundTransferService.Remove(transfer);                        
                    }
                    catch { }
                    FileHelper.DeleteFile(transfer.DownloadLocation.ToString());
                    return;
                }
            }
            catch (Exception) { }
        }

        private void OnTransferStatusChanged(object sender, BackgroundTransferEventArgs e)
        {
            TaskObject task = null;
            PreHandleTransferEvent(e, ref task);
            if (task != null)
            {
                HandleTransferStatusChanged(e.Request, task);
            }
        }

        /// <summary>
        /// A non-completed status is mapped and stored; on completion the request is removed to
        /// free its slot, then the file is merged or the next URL is tried, and a deferred sweep
        /// fills free slots.
        /// </summary>
        private void HandleTransferStatusChanged(BackgroundTransferRequest transfer, TaskObject task)
        {
            HandleTransferProgressChanged(transfer, task);
            task.DateUpdated = DateTime.Now;

            //keep the download status valid
            if (transfer.TransferStatus != TransferStatus.Completed)
            { //not a completed transfer
                // StatusBeforeFailed follows every live status, so it holds the last state seen
                // before a failure.
                task.Status = StatusMap(transfer);
                task.StatusBeforeFailed = task.Status;
                _taskPool.Update(task);
                return;
            }

            //handle transfer completion or restart it
            task.Status = StatusMap(transfer);

            try
            {
                BackgroundTransferService.Remove(transfer);
                task.TransferRequestId = null;
            }
            catch (Exception) { }
            
            if (task.Status == TaskStatus.Completed)
            {
                // MergeFile's return value becomes the stored byte count.
                task.BytesTransferred = FileHelper.MergeFile(task.TemporaryPath, task.FilePath);
                DeclareTaskSucceeded(task, transfer.StatusCode);
            }
            else
            {
                FileHelper.DeleteFile(task.TemporaryPath);
                task.Message += "[" + transfer.StatusCode + ":" + transfer.BytesReceived + "bytes]";
                // On success SelectNextRequestUrl leaves the task Pending, so the sweep below
                // queues it with the next URL.
                if (!SelectNextRequestUrl(task)) //failed and no retry candidate
                {
                    DeclareTaskFailed(task, transfer.TransferError, transfer.StatusCode);
                }
            }
            _taskPool.Update(task);
            // Deferred until after Update, so the sweep sees the new status.
            Deployment.Current.Dispatcher.BeginInvoke(() => { SchedulePendingTask(); });
        }

        private void OnTransferProgressChanged(object sender, BackgroundTransferEventArgs e)
        {
            TaskObject task = null;
            PreHandleTransferEvent(e, ref task);
            if (task != null)
            {
                HandleTransferProgressChanged(e.Request, task);
            }
        }

        /// <summary>
        /// Only positive values overwrite, so an unknown total keeps the size reported at dispatch.
        /// </summary>
        private void HandleTransferProgressChanged(BackgroundTransferRequest transfer, TaskObject task)
        {
            task.DateUpdated = DateTime.Now;
            if (transfer.BytesReceived > 0)
            {
                task.BytesTransferred = transfer.BytesReceived;
            }
            if (transfer.TotalBytesToReceive > 0)
            {
                task.TotalBytesToTransfer = transfer.TotalBytesToReceive;
            }
            _taskPool.Update(task);
            Deployment.Current.Dispatcher.BeginInvoke(() => { UpdateDownloadInformation(); });
        }

        /// <summary>
        /// With candidates [A, B, C] and current B, it picks C; with current C it returns false. A
        /// URL not in the list gives IndexOf -1, so it restarts at A.
        /// </summary>
        private bool SelectNextRequestUrl(TaskObject task)
        {
            if (task.RequestUrlCandidates == null)
            {
                return false; // no selectable cdn candidate
            }
            int currentUrlIndex = task.RequestUrlCandidates.IndexOf(task.RequestUrl);
            int theNextUrlIndex = currentUrlIndex + 1;
            if (theNextUrlIndex >= task.RequestUrlCandidates.Count)
            {
                return false; // no more cdn candidate
            }
            task.RequestUrl = task.RequestUrlCandidates[theNextUrlIndex];
            task.TransferRequestId = null;
            task.BytesTransferred = 0;
            task.TotalBytesToTransfer = 0;
            task.Status = TaskStatus.Pending;
            return true;
        }

        #endregion

        #region Additions and Removals

        /// <summary>
        /// Checks run in order: the 32-task limit, argument validity, then an existing hash. A
        /// duplicate returns false without a notification.
        /// </summary>
        public bool NewDownload(NewDownloadArgs args)
        {
            var ntf = new DownloadNotificationArgs()
            {
                TaskHash = args.hash,
                TaskName = args.name
            };
            if (_taskPool.Size >= MaxDownloads)
            {
                ntf.NotificationType = DownloadNotificationType.DownloadLimitReached;
                FireDownloadNotification(ntf);
                return false;
            }
            if (!args.IsValid)
            {
                ntf.NotificationType = DownloadNotificationType.DownloadFailed;
                FireDownloadNotification(ntf);
                return false;
            }
            TaskObject task = _taskPool.FindTaskObjectByHashId(args.hash);
            if (task != null)
            {
                return false;
            }

            task = new TaskObject();
            task.currentEpisode = args.currentEpisode;
            task.mtype = args.mtype;
            task.DispatchUrl = args.url;
            task.MplayUrl = args.mpurl;
            task.Name = args.name;
            task.FilePath = args.path;
            task.MediaId = args.mid;
            task.HashId = args.hash;
            task.DateCreated = DateTime.Now;
            task.DateUpdated = task.DateCreated;
            task.Status = TaskStatus.Accepted; // accepted and waiting for dispatch
            _taskPool.Add(task);

            ntf.NotificationType = DownloadNotificationType.DownloadCreated;
            FireDownloadNotification(ntf);

            // Dispatches at once; when no client is free a new one is created, so several
            // dispatches can run in parallel.
            DispatchDownloadUsingPool(task);
            return true;
        }

        public bool RemoveDownload(string hash)
        {
            TaskObject task = _taskPool.FindTaskObjectByHashId(hash);
            if (task == null)
            {
                return false;
            }

            // An Accepted task may still have a dispatch running, so that request is cancelled.
            if (task.Status == TaskStatus.Accepted)
            { //dispatching / scheduling / queueing
                CancelDispatchRequest(task);
            }
            else if (!String.IsNullOrEmpty(task.TransferRequestId))
            { //downloading or completed and not re-scheduled
                BackgroundTransferRequest transfer = BackgroundTransferService.Find(task.TransferRequestId);
                if (transfer != null)
                {
                    BackgroundTransferService.Remove(transfer);
                    // The removed request frees a slot, so a sweep is queued to fill it.
                    Deployment.Current.Dispatcher.BeginInvoke(() => { SchedulePendingTask(); });
                }
            }
            _taskPool.Remove(task);
            FileHelper.DeleteFile(task.TemporaryPath);
            FileHelper.DeleteFile(task.FilePath);
            
            var ntf = new DownloadNotificationArgs();
            ntf.TaskHash = task.HashId;
            ntf.TaskName = task.Name;
            ntf.NotificationType = DownloadNotificationType.DownloadRemoved;
            FireDownloadNotification(ntf);
            return true;
        }

        /// <summary>
        /// Restarts a failed task from dispatch and discards its URLs, temporary file and finished
        /// file.
        /// </summary>
        public bool RetryDownload(string hash)
        {
            TaskObject task = _taskPool.FindTaskObjectByHashId(hash);
            if (task == null)
            {
                return false;
            }

            // A task under 1 MB, including one whose size is still 0, is forced to Failed so it
            // can always be retried.
            if (task.TotalBytesToTransfer < SizeFormatter.MB)
            {
                task.Status = TaskStatus.Failed;
            }
            if (task.Status != TaskStatus.Failed)
            {
                return false;
            }
            // A transfer still waiting or running is removed, so it frees its slot and its later
            // events don't delete the temporary file the retry downloads into.
            if (!String.IsNullOrEmpty(task.TransferRequestId))
            {
                BackgroundTransferRequest transfer = BackgroundTransferService.Find(task.TransferRequestId);
                if (transfer != null)
                {
                    BackgroundTransferService.Remove(transfer);
                }
            }
            FileHelper.DeleteFile(task.TemporaryPath);
            task.Status = TaskStatus.Accepted;
            task.RequestUrl = null;
            task.RequestUrlCandidates = null;
            task.BytesTransferred = 0;
            task.TotalBytesToTransfer = 0;
            task.TransferRequestId = null;
            task.TemporaryPath = null;
            task.DateUpdated = DateTime.Now;
            _taskPool.Update(task);

            // FilePath is cleared too, so the new download starts from an empty file.
            FileHelper.DeleteFile(task.FilePath);

            DispatchDownloadUsingPool(task);
            return true;
        }

        /// <summary>
        /// Removes every queued background request, even one without a task, with its download
        /// file, then deletes each task's file and empties the pool.
        /// </summary>
        public void RemovalAll()
        {
            foreach (BackgroundTransferRequest transfer in BackgroundTransferService.Requests)
            {
                BackgroundTransferService.Remove(transfer);
                FileHelper.DeleteFile(transfer.DownloadLocation.ToString());
                transfer.Dispose();
            }
            foreach (TaskObject task in _taskPool)
            {
                FileHelper.DeleteFile(task.FilePath);
            }
            _taskPool.RemoveAll();
        }

        #endregion

        #region Registers, Un-registrations
        
        public Boolean ContainsDownload(string hash)
        {
            return _taskPool.FindTaskObjectByHashId(hash) != null;
        }

        public void RegisterObserver(IDownloadObserver observer, ItemsControl ItemsControlTaskListViewer)
        {
            _taskPool.RegisterObserver(observer, ItemsControlTaskListViewer);
        }

        #endregion

        #region Helper

        /// <summary>
        /// Does not persist the change; callers call _taskPool.Update afterwards. An httpStatus of
        /// -1 means no HTTP status, and the message grows only when an error is given.
        /// </summary>
        private void DeclareTaskFailed(TaskObject task, Exception error = null, long httpStatus = -1)
        {
            task.DateUpdated = DateTime.Now;
            task.StatusBeforeFailed = task.Status;
            task.Status = TaskStatus.Failed;
            task.IsDispatchInProgress = false;
            if (error != null && error.Message != null)
            {
                task.Message += "[FAIL:" + httpStatus + " " + error.Message + "]";                
            }
            var ntf = new DownloadNotificationArgs();
            ntf.NotificationType = DownloadNotificationType.DownloadFailed;
            ntf.TaskHash = task.HashId;
            ntf.TaskName = task.Name;
            ntf.StatusCode = httpStatus;
            ntf.Error = error;
            FireDownloadNotification(ntf);
        }

        /// <summary>
        /// Like DeclareTaskFailed it only changes the task in memory, and the caller stores it.
        /// </summary>
        private void DeclareTaskSucceeded(TaskObject task, long httpStatus)
        {
            task.Status = TaskStatus.Completed;
            var ntf = new DownloadNotificationArgs();
            ntf.TaskName = task.Name;
            ntf.TaskHash = task.HashId;
            ntf.NotificationType = DownloadNotificationType.DownloadCompleted;
            ntf.StatusCode = httpStatus;
            FireDownloadNotification(ntf);
        }

        /// <summary>
        /// Posted through BeginInvoke, so the event is raised later on the UI thread, and the null
        /// check uses the subscribers present at that time.
        /// </summary>
        private void FireDownloadNotification(DownloadNotificationArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (DownloadNotification != null)
                        DownloadNotification(this, e);
                }
            );
        }
        #endregion

    } // end of class DownloadManager
} // end of namespace Galrinia.Download
