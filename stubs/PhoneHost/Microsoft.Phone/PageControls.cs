// Stand-in for the phone's page members, Pivot and Panorama (Microsoft.Phone.Controls), the application bar
// (Microsoft.Phone.Shell), the page's navigation context (System.Windows.Navigation) and MarketplaceDetailTask
// (Microsoft.Phone.Tasks), as the pages use them: plain declarations, nothing navigated, launched or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The page's virtual handlers are empty, and no event here is ever raised, where a phone
    /// raises them on the back key, on rotation and on navigation.
    /// </summary>
    public enum PageOrientation
    {
        None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34
    }

    public class OrientationChangedEventArgs : EventArgs
    {
    }

    public partial class PhoneApplicationPage
    {
        public IApplicationBar ApplicationBar { get; set; }

        public PageOrientation Orientation { get; set; }

        public IDictionary<string, object> State { get; internal set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }
    }

    public class Pivot : System.Windows.Controls.Primitives.Selector
    {
    }

    public class PivotItem : ContentControl
    {
    }

    public class Panorama : System.Windows.Controls.Primitives.Selector
    {
        public object DefaultItem { get; set; }
    }

    public class PanoramaItem : ContentControl
    {
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        IList Buttons { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new List<object>();
        }

        public bool IsVisible { get; set; }

        public IList Buttons { get; private set; }
    }

    public class ApplicationBarIconButton
    {
        public bool IsEnabled { get; set; }

        public event EventHandler Click;
    }

    public class ApplicationBarMenuItem
    {
        public event EventHandler Click;
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationContext
    {
        public NavigationContext()
        {
            QueryString = new Dictionary<string, string>();
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}

namespace System.Windows.Controls
{
    public partial class Page
    {
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications = 1, Music = 2 }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }

        public string ContentIdentifier { get; set; }

        public void Show()
        {
        }
    }
}

namespace System.Windows.Navigation
{
    public partial class NavigationService
    {
        public IEnumerable<JournalEntry> BackStack { get; internal set; }

        /// <summary>
        /// This method removes nothing and returns null. The phone's method removes the newest back
        /// entry and returns it.
        /// </summary>
        public JournalEntry RemoveBackEntry()
        {
            return null;
        }
    }
}
