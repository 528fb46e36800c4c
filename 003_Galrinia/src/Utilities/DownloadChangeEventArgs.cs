/*
 * Routed event data that carries a download progress value.
 */
using System.Windows;

namespace Galrinia.Utilities
{
    internal class DownloadChangeEventArgs : RoutedEventArgs
    {
        public double DownloadProgress { get; set; }
    }
}
