// Stand-in for Silverlight's System.Windows.Media.ImageSource and .Imaging: SetSource reads the picture and a
// BitmapImage then reports ImageOpened; nothing is decoded or drawn.
using System.IO;

namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }

        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            // Unlike Silverlight, which decodes the picture, PixelWidth and PixelHeight stay 0.
            streamSource.CopyTo(Stream.Null);
            OnOpened();
        }

        internal virtual void OnOpened()
        {
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;

        internal override void OnOpened()
        {
            EventHandler<RoutedEventArgs> handler = ImageOpened;
            if (handler != null)
                handler(this, new RoutedEventArgs());
        }
    }

    public sealed partial class WriteableBitmap : BitmapSource
    {
        /// <summary>
        /// The source is ignored, unlike Silverlight, which copies its pixels.
        /// </summary>
        public WriteableBitmap(BitmapSource source)
        {
        }
    }
}
