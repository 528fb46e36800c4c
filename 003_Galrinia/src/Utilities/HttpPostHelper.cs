/*
 * Sends a form-encoded POST asynchronously and reports the response text through an event.
 * PostData builds the body and requests the request stream. PostCallBack writes the UTF-8 body
 * carried in HttpPostState and starts the response, and CompleteCallback reads the whole body. A
 * failure to get the stream or the response is reported as an event that carries the exception
 * instead of text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace Galrinia.Utilities
{
    public class HttpUrlEncodedPostHelper
    {
        public HttpUrlEncodedPostHelper()
        {
        }

        public void PostData(string url, IDictionary<string, object> parameters)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            StringBuilder parmaBuilder = new StringBuilder();
            foreach (KeyValuePair<string, object> parm in parameters)
            {
                // Values are escaped but keys are not, and every pair ends with "&"; for {cli:
                // winphone, ver: 1.0} the body is "cli=winphone&ver=1.0&". A null value becomes an
                // empty string through Convert.ToString.
                parmaBuilder.Append(parm.Key + "=" + Uri.EscapeDataString(Convert.ToString(parm.Value)) + "&");
            }
            String strPostData = parmaBuilder.ToString();
            // Every request carries the fixed value built by GetCookie.
            request.Headers["Cookie"] = GetCookie();
            request.BeginGetRequestStream(new AsyncCallback(PostCallBack), new HttpPostState(request, strPostData));
        }

        private void PostCallBack(IAsyncResult result)
        {
            Stream s;
            try
            {
                s = ((HttpPostState)result.AsyncState).Request.EndGetRequestStream(result);
            }
            catch (Exception ex)
            {
                OnDownloadStringCompleted(new DownloadStringCompletedEventArgs(ex));
                return;
            }

            foreach (var b in ((HttpPostState)result.AsyncState).PostData)
            {
                s.WriteByte(b);
            }
            // The body stream is closed before BeginGetResponse is started.
            s.Close();
            ((HttpPostState)result.AsyncState).Request.BeginGetResponse(new AsyncCallback(CompleteCallback), ((HttpPostState)result.AsyncState).Request);
        }

        private void CompleteCallback(IAsyncResult result)
        {
            HttpWebRequest request = (HttpWebRequest)result.AsyncState;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.EndGetResponse(result);
            }
            catch (Exception ex)
            {
                OnDownloadStringCompleted(new DownloadStringCompletedEventArgs(ex));
                return;
            }
            string str = "";
            // The whole response is read as one string before subscribers are notified.
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                str = reader.ReadToEnd();
                OnDownloadStringCompleted(new DownloadStringCompletedEventArgs(str));
            }
        }

        private String GetCookie()
        {
            String strCookie = "NULL";

            strCookie += "222";

            return strCookie;

        }

        protected void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            // With no subscribers, the result is dropped.
            if (this.DownloadStringCompleted != null)
            {
                this.DownloadStringCompleted(this, e);
            }
        }

        public event DownloadStringCompletedHandler DownloadStringCompleted;

        public delegate void DownloadStringCompletedHandler(object sender, DownloadStringCompletedEventArgs e);


    }

    /// <summary>
    /// Pairs a request with its body, encoded to UTF-8 once at construction, so the stream callback
    /// can write raw bytes.
    /// </summary>
    public class HttpPostState
    {
        public HttpWebRequest Request { get; private set; }
        public byte[] PostData { get; private set; }

        public HttpPostState(HttpWebRequest request, string postData)
        {
            this.Request = request;
            this.PostData = Encoding.UTF8.GetBytes(postData);
        }
    }
}
