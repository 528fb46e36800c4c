// Stand-in for the phone's launchers in Microsoft.Phone.Tasks: plain declarations, nothing is launched.
namespace Microsoft.Phone.Tasks
{
    public class MarketplaceReviewTask
    {
        public void Show()
        {
        }
    }
}
