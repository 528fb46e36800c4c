// Stand-in for Microsoft.Phone.BackgroundTransfer: the phone's download service. An added request really downloads its
// address into the isolated-store path it is given, on a thread of its own, and reports its progress and status on
// the UI dispatcher as the phone does; removing it stops it. Requests are kept for this run only.
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus
    {
        None, Transferring, Waiting, WaitingForWiFi, WaitingForExternalPower, WaitingForExternalPowerDueToBatterySaverMode,
        WaitingForNonVoiceBlockingNetwork, Paused, Completed, Unknown
    }

    public enum TransferPreferences { None = 0, AllowCellular = 1, AllowBattery = 2, AllowCellularAndBattery = 3 }

    public sealed class BackgroundTransferEventArgs : System.EventArgs
    {
        public BackgroundTransferEventArgs(BackgroundTransferRequest request)
        {
            Request = request;
        }

        public BackgroundTransferRequest Request { get; private set; }
    }

    public sealed class BackgroundTransferRequest : System.IDisposable
    {
        private volatile bool _removed;

        public BackgroundTransferRequest(System.Uri requestUri, System.Uri downloadLocation)
        {
            RequestId = System.Guid.NewGuid().ToString();
            RequestUri = requestUri;
            DownloadLocation = downloadLocation;
            TotalBytesToReceive = -1;
        }

        public string RequestId { get; private set; }

        public System.Uri RequestUri { get; private set; }

        public System.Uri DownloadLocation { get; private set; }

        /// <summary>
        /// TransferPreferences is stored but never read in this stub, so a transfer starts at once;
        /// the phone's service, by contrast, keeps a request in a waiting status until Wi-Fi or
        /// external power allow it as the preferences require.
        /// </summary>
        public TransferPreferences TransferPreferences { get; set; }

        public TransferStatus TransferStatus { get; private set; }

        public System.Exception TransferError { get; private set; }

        public long StatusCode { get; private set; }

        public long BytesReceived { get; private set; }

        public long TotalBytesToReceive { get; private set; }

        public event System.EventHandler<BackgroundTransferEventArgs> TransferProgressChanged;

        public event System.EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;

        public void Dispose()
        {
        }

        internal void Start()
        {
            Report(() => TransferStatus = TransferStatus.Waiting, true);
            new Thread(Run) { IsBackground = true, Name = "BackgroundTransfer" }.Start();
        }

        internal void Stop()
        {
            _removed = true;
        }

        private void Run()
        {
            Report(() => TransferStatus = TransferStatus.Transferring, true);
            long received = 0, total = -1, code = 0;
            System.Exception error = null;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(RequestUri).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream output = store.OpenFile(DownloadLocation.OriginalString, FileMode.Create))
                {
                    code = (long)response.StatusCode;
                    total = response.ContentLength;
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while (!_removed && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        long now = received += read;
                        Report(() => { StatusCode = code; TotalBytesToReceive = total; BytesReceived = now; }, false);
                    }
                }
            }
            catch (System.Exception e)
            {
                error = e;
                HttpWebResponse response = e is WebException ? ((WebException)e).Response as HttpWebResponse : null;
                if (response != null)
                    code = (long)response.StatusCode;
            }
            Report(() =>
            {
                StatusCode = code;
                TotalBytesToReceive = total;
                BytesReceived = received;
                TransferError = error;
                TransferStatus = TransferStatus.Completed;
            }, true);
        }

        // The state changes on the dispatcher together with its event, so each handler sees the state it is told of.
        private void Report(System.Action change, bool isStatus)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_removed)
                    return;
                change();
                System.EventHandler<BackgroundTransferEventArgs> handler = isStatus ? TransferStatusChanged : TransferProgressChanged;
                if (handler != null)
                    handler(this, new BackgroundTransferEventArgs(this));
            });
        }
    }

    public static class BackgroundTransferService
    {
        private static readonly List<BackgroundTransferRequest> _requests = new List<BackgroundTransferRequest>();

        public static IEnumerable<BackgroundTransferRequest> Requests
        {
            get
            {
                lock (_requests)
                {
                    return _requests.ToList();
                }
            }
        }

        public static BackgroundTransferRequest Find(string requestId)
        {
            lock (_requests)
            {
                return _requests.FirstOrDefault(r => r.RequestId == requestId);
            }
        }

        /// <summary>
        /// Any download location is accepted here, whereas the phone's service requires the
        /// location to be under /shared/transfers and rejects a request otherwise.
        /// </summary>
        public static void Add(BackgroundTransferRequest request)
        {
            lock (_requests)
            {
                if (_requests.Contains(request))
                    throw new System.InvalidOperationException("The request has already been added.");
                _requests.Add(request);
            }
            request.Start();
        }

        public static void Remove(BackgroundTransferRequest request)
        {
            lock (_requests)
            {
                _requests.Remove(request);
            }
            request.Stop();
        }
    }
}
