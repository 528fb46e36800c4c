using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Galrinia;
using Galrinia.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Xunit;

/// <summary>The phone's part: one App for the process, launched as the phone does, its UI thread and its network.</summary>
static class Phone
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    static App _app;

    /// <summary>Creates the App on the UI thread and launches it, once; the phone is on WiFi.</summary>
    public static App Start()
    {
        lock (typeof(Phone))
        {
            if (_app == null)
            {
                DeviceNetworkInformation.IsNetworkAvailable = true;
                NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
                Ui(() => { _app = new App(); PhoneApplicationService.Current.Launch(); });
            }
            return _app;
        }
    }

    /// <summary>Runs the action on the UI thread, as a page would, and waits for it.</summary>
    public static void Ui(Action action)
    {
        var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        Deployment.Current.Dispatcher.BeginInvoke(() =>
        {
            try { action(); done.SetResult(true); }
            catch (Exception e) { done.SetException(e); }
        });
        done.Wait();
    }

    /// <summary>Runs the action with the network down: no proxy answers and the phone reports no network.</summary>
    public static void Offline(Action action)
    {
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
        DeviceNetworkInformation.IsNetworkAvailable = false;
        try { action(); }
        finally
        {
            WebRequest.DefaultWebProxy = proxy;
            DeviceNetworkInformation.IsNetworkAvailable = true;
        }
    }

    /// <summary>Asks a list source for a page as MediaListView.BeginRequestContent does, and waits for the answer.</summary>
    public static ContentRequestCompletedArgs Page(MediaListViewContentSource source, int page, int pageSize)
    {
        var args = new ContentRequestArgs { Page = page, PageSize = pageSize, Position = (page - 1) * pageSize + 1 };
        var prepared = new PrepareContentRequestResult { CanBeAccomplished = true };
        var done = new TaskCompletionSource<ContentRequestCompletedArgs>();
        ContentRequestCompleteHandler handler = (s, e) => done.TrySetResult(e);
        source.ContentRequestComplete += handler;
        Ui(() =>
        {
            source.PrepareRequest(args, prepared);
            Assert.True(prepared.CanBeAccomplished, prepared.Message);
            source.RequestContent(args);
        });
        try { return done.Wait(); }
        finally { source.ContentRequestComplete -= handler; }
    }

    public static T Wait<T>(this TaskCompletionSource<T> source)
    {
        Assert.True(source.Task.Wait(Timeout), "timed out");
        return source.Task.Result;
    }

    /// <summary>Whether the isolated store holds the file.</summary>
    public static bool Exists(string path)
    {
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            return store.FileExists(path);
    }

    /// <summary>Waits until the condition holds.</summary>
    public static void Until(Func<bool> condition)
    {
        DateTime end = DateTime.Now + Timeout;
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(20);
        }
    }
}
