// Stand-in for Silverlight's System.Windows.Deployment and System.Windows.Threading.Dispatcher:
// the phone's UI thread, one thread of its own that runs the queued actions one after another. As on the phone, the
// thread's SynchronizationContext is the dispatcher's, so a WebClient started there raises its events there.
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public class Deployment
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current
        {
            get { return _current; }
        }

        public Dispatcher Dispatcher { get; private set; }

        private Deployment()
        {
            Dispatcher = new Dispatcher();
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public void BeginInvoke(Action a)
        {
            _queue.Add(a);
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            _queue.Add(() => d.DynamicInvoke(args));
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // As on the phone, an unhandled exception on the UI thread goes to Application.UnhandledException;
                    // one that stays unhandled is written out, and the thread goes on.
                    if (Application.Current == null || !Application.Current.RaiseUnhandledException(e))
                        Console.Error.WriteLine(e);
                }
            }
        }
    }
}
