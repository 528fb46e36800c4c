// Stand-in for the phone's Microsoft.Phone.Shell: the application service with its lifetime events, the start tiles
// and the system tray. PhoneApplicationService.Current is the one App.xaml makes; the host's part (starting, leaving
// and closing the app) is played by the caller through Launch, Activate, Deactivate and Close. ShellTile.ActiveTiles
// holds the application's own tile ("/") first, then the tiles made by ShellTile.Create in this run. The tray's
// progress indicator is kept per page; nothing is drawn.
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// ShellTile.Create keeps only the URI, drops the tile data and leaves the app running, where a
    /// phone pins a tile showing that data and sends the app to the background.
    /// </summary>
    public enum IdleDetectionMode { Enabled, Disabled }

    public sealed class LaunchingEventArgs : System.EventArgs
    {
    }

    public sealed class ActivatedEventArgs : System.EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }

    public sealed class DeactivatedEventArgs : System.EventArgs
    {
    }

    public sealed class ClosingEventArgs : System.EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// Setting this has no effect here. On a phone, Disabled keeps the screen from locking
        /// while the app runs.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event System.EventHandler<LaunchingEventArgs> Launching;

        public event System.EventHandler<ActivatedEventArgs> Activated;

        public event System.EventHandler<DeactivatedEventArgs> Deactivated;

        public event System.EventHandler<ClosingEventArgs> Closing;

        public void Launch()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        public void Activate(bool isApplicationInstancePreserved)
        {
            if (Activated != null)
                Activated(this, new ActivatedEventArgs { IsApplicationInstancePreserved = isApplicationInstancePreserved });
        }

        public void Deactivate()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
        }

        public void Close()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public System.Uri BackgroundImage { get; set; }

        public int? Count { get; set; }

        public string BackTitle { get; set; }

        public string BackContent { get; set; }

        public System.Uri BackBackgroundImage { get; set; }
    }

    public sealed class ShellTile
    {
        private static readonly List<ShellTile> _tiles = new List<ShellTile> { new ShellTile(new System.Uri("/", System.UriKind.Relative)) };

        private ShellTile(System.Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        public System.Uri NavigationUri { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get
            {
                lock (_tiles)
                {
                    return _tiles.ToArray();
                }
            }
        }

        public static void Create(System.Uri navigationUri, ShellTileData initialData)
        {
            lock (_tiles)
            {
                if (_tiles.Exists(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                    throw new System.InvalidOperationException("Tiles can only be created once for each unique Uri.");
                _tiles.Add(new ShellTile(navigationUri));
            }
        }
    }

    public class ProgressIndicator
    {
        public bool IsVisible { get; set; }

        public bool IsIndeterminate { get; set; }

        public string Text { get; set; }
    }

    public static class SystemTray
    {
        private static readonly Dictionary<DependencyObject, ProgressIndicator> _indicators = new Dictionary<DependencyObject, ProgressIndicator>();

        public static ProgressIndicator GetProgressIndicator(DependencyObject element)
        {
            ProgressIndicator indicator;
            lock (_indicators)
            {
                return _indicators.TryGetValue(element, out indicator) ? indicator : null;
            }
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator value)
        {
            lock (_indicators)
            {
                _indicators[element] = value;
            }
        }
    }
}
