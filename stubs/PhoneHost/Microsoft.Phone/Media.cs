// Stand-in for the phone's picture helpers: Microsoft.Phone.PictureDecoder and the SaveJpeg extension of
// WriteableBitmap. Plain declarations: nothing is decoded or encoded.
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source, int maxPixelWidth, int maxPixelHeight)
        {
            return null;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
        }
    }
}
