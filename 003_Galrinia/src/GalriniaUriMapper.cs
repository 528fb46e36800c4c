/*
 * Addresses under /UI/, checked case-insensitively, pass through unchanged; any other address
 * keeps only its query string, which is appended to the main page address.
 */
using System;
using System.Windows.Navigation;

namespace Galrinia
{
    /// <summary>
    /// 启动地址(包括媒体中心带 ?id=...&amp;isMicroV=... 的重新启动)映射到 /UI/MainPage.xaml 并保留参数; /UI/ 下的地址不变
    /// </summary>
    public class GalriniaUriMapper : UriMapperBase
    {
        private const string _pageDirectory = "/UI/";
        private const string _mainPage = "/UI/MainPage.xaml";

        public override Uri MapUri(Uri uri)
        {
            string address = uri.OriginalString;
            if (address.StartsWith(_pageDirectory, StringComparison.OrdinalIgnoreCase))
            {
                return uri;
            }

            // E.g. /Launch?id=5 becomes /UI/MainPage.xaml?id=5, and an address with no query
            // becomes the main page alone.
            int query = address.IndexOf('?');
            return new Uri(query < 0 ? _mainPage : _mainPage + address.Substring(query), UriKind.Relative);
        }
    }
}
