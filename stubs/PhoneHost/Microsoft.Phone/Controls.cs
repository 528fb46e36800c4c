// Stand-in for the phone's frame and page (Microsoft.Phone.Controls) and the toolkit's TransitionFrame, the frame in
// which the toolkit's page transitions play: plain declarations, nothing drawn.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : Frame
    {
        public PhoneApplicationFrame()
        {
            BackStack = new List<JournalEntry>();
        }

        public IEnumerable<JournalEntry> BackStack { get; private set; }

        public JournalEntry RemoveBackEntry()
        {
            return null;
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public partial class PhoneApplicationPage : Page
    {
    }
}
