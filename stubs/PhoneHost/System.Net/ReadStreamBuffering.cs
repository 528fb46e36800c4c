// Stand-in for the phone's HTTP stack default: Silverlight reads a response whole into memory before it hands it over
// (AllowReadStreamBuffering is true unless turned off), so WebClient.OpenReadAsync and HttpWebRequest give a stream
// that seeks and knows its Length. Here, once an Application has started, every http:// request made through
// WebRequest (and so WebClient) does the same.

namespace System.Net
{
    internal sealed class ReadStreamBuffering : IWebRequestCreate
    {
        internal static void Register()
        {
            WebRequest.RegisterPrefix("http://", new ReadStreamBuffering());
        }

        public WebRequest Create(Uri uri)
        {
            // CreateDefault looks up the scheme alone ("http:"), so it reaches .NET's own creator, not this one.
            HttpWebRequest request = (HttpWebRequest)WebRequest.CreateDefault(uri);
            request.AllowReadStreamBuffering = true;
            return request;
        }
    }
}
