// Stand-in for Coding4Fun's ToastPrompt (Coding4Fun.Phone.Controls): plain declaration, nothing shown.
using System.Windows.Controls;
using System.Windows.Media;

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt : Control
    {
        public string Message { get; set; }

        public ImageSource ImageSource { get; set; }

        public void Show()
        {
        }
    }
}
