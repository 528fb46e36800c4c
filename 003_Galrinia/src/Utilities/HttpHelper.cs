/*
 * Sends HTTP requests with HttpWebRequest's Begin/End callbacks and reports the body text, or an
 * exception, through a DownloadStringCompleted event raised on the UI dispatcher. HttpPostHelper
 * builds a multipart/form-data body in GetFormData and stores it in formData. It then asks for the
 * request stream, writes the body in RequestReady and reads the reply in ResponseReady.
 * HttpGetHelper skips the body and goes straight to the response. Both read the whole response as
 * text with StreamReader and wrap it in DownloadStringCompletedEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Threading;

namespace Galrinia.Utilities
{
    /// <summary>
    /// 下载完成的回调参数
    /// </summary>
    public class DownloadStringCompletedEventArgs : EventArgs
    {
        public string Result {
            get;
            private set;
        }

        public Exception Error
        {
            get;
            private set;
        }

        /// <summary>
        /// Each constructor sets one property, so a result carries either Result or Error and the
        /// other stays null.
        /// </summary>
        public DownloadStringCompletedEventArgs(string result)
        {
            Result = result;
        }

        public DownloadStringCompletedEventArgs(Exception ex)
        {
            Error = ex;
        }
    }

    public class HttpPostHelper
    {
        /// <summary>
        /// Holds the request body between PostData and RequestReady; another PostData call on the
        /// same instance before RequestReady runs replaces it.
        /// </summary>
        private byte []formData;

        public delegate void DownloadStringCompletedHandler(object sender, DownloadStringCompletedEventArgs e);
        public event DownloadStringCompletedHandler DownloadStringCompleted;

        public void PostData(string postUrl, IDictionary<string, object> parameters)
        {
            // GetFormData uses this one boundary to separate every part and to end the body.
            string boundary = "-----------------------------525258000";
            string contentType = "multipart/form-data;boundary=" + boundary;
            formData = GetFormData(parameters, boundary);
            ExcutePostRequest(postUrl, contentType);
        }

        private void ExcutePostRequest(string postUrl, string contentType)
        {
            HttpWebRequest request = WebRequest.Create(postUrl) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = contentType;
            // This call only starts the request; RequestReady runs later on a background thread
            // with the request as its state.
            request.BeginGetRequestStream(RequestReady, request);
        }

        private void RequestReady(IAsyncResult asyncResult)
        {
            HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
            // Runs on a background thread; a failure here is reported through the completion
            // event, as in ResponseReady.
            try
            {
                using (Stream postStream = request.EndGetRequestStream(asyncResult))
                {
                    postStream.Write(formData, 0, formData.Length);
                    postStream.Close();
                }
                request.BeginGetResponse(ResponseReady, request);
            }
            catch (Exception ex)
            {
                if (DownloadStringCompleted != null)
                {
                    // BeginInvoke queues the handler call to the UI thread, so subscribers can
                    // update controls directly.
                    Deployment.Current.Dispatcher.BeginInvoke(
                        () => DownloadStringCompleted.Invoke(this,
                        new DownloadStringCompletedEventArgs(ex)));
                }
            }
        }

        private void ResponseReady(IAsyncResult asyncResult)
        {
            HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                string result = string.Empty;
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        result = streamReader.ReadToEnd();
                    }
                }
                if (DownloadStringCompleted != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(
                        () => DownloadStringCompleted.Invoke(this, 
                        new DownloadStringCompletedEventArgs(result)));
                }
            }
            catch(Exception ex)
            {
                if (DownloadStringCompleted != null)
                {
                    // The handler gets a new exception with a fixed message instead of the caught
                    // one, unlike RequestReady, which passes the caught exception through.
                    Deployment.Current.Dispatcher.BeginInvoke(
                        () => DownloadStringCompleted.Invoke(this,
                        new DownloadStringCompletedEventArgs(new Exception("Error getting HTTP web response."))));
                }
                
            }
        }

        /// <summary>
        /// Builds the body in a MemoryStream with one part per dictionary entry, in enumeration
        /// order. A byte array becomes a file part whose filename is the key; any other value
        /// becomes a text field formatted with string.Format. For example, with {"id": 7} and
        /// boundary B the body is --B, CRLF, Content-Disposition:form-data;name="id", CRLF, CRLF,
        /// 7, CRLF, then --B-- and CRLF.
        /// </summary>
        private byte[] GetFormData(IDictionary<string, object> parameters, string boundary)
        {
            Stream postDataStream = new MemoryStream();
            Encoding encoding = Encoding.UTF8;

            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                if (parameter.Value is byte[])
                {
                    byte [] fileBuffer = parameter.Value as byte [];
                    // A byte-array part always uses the field name file and Content-Type
                    // application/zip; only the filename changes with the key.
                    string headerTemplate = string.Format("--{0}\r\n" +
                        "Content-Disposition:form-data;name=\"file\";filename=\"{1}\";\r\n" +
                        "Content-Type:application/zip\r\n\r\n", boundary, parameter.Key);

                    byte[] headerBytes = encoding.GetBytes(headerTemplate);
                    postDataStream.Write(headerBytes, 0, headerBytes.Length);
                    // The file bytes end with a CRLF, as the text parts do, before the next
                    // boundary or the trailer.
                    postDataStream.Write(fileBuffer, 0, fileBuffer.Length);
                    postDataStream.Write(encoding.GetBytes("\r\n"), 0, 2);
                }
                else
                {
                    string textPart = string.Format("--{0}\r\nContent-Disposition:form-data;name=\"{1}\"\r\n\r\n{2}\r\n", boundary, parameter.Key, parameter.Value);
                    byte[] textPartBytes = encoding.GetBytes(textPart);
                    postDataStream.Write(textPartBytes, 0, textPartBytes.Length);
                }
            }

            string trailer = "--" + boundary + "--\r\n";
            // Writing trailer.Length bytes works because the trailer is ASCII, so its character
            // count equals its UTF-8 byte count.
            postDataStream.Write(encoding.GetBytes(trailer), 0, trailer.Length);

            // The stream is rewound before the whole of it is read back into an array sized to its
            // length.
            postDataStream.Position = 0;
            byte[] buffer = new byte[postDataStream.Length];
            postDataStream.Read(buffer, 0, buffer.Length);
            postDataStream.Close();

            return buffer;
        }
    }

    public class HttpGetHelper
    {
        public delegate void DownloadStringCompletedHandler(object sender, DownloadStringCompletedEventArgs e);

        public event DownloadStringCompletedHandler DownloadStringCompleted;

        public void ExecuteGetReuqest(string url)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.BeginGetResponse(ResponseReady, request);
        }

        private void ResponseReady(IAsyncResult asyncResult)
        {
            try
            {
                // The cast and EndGetResponse sit inside the try, so an exception from
                // EndGetResponse, such as a WebException for a failed request, reaches the handler
                // as an Error.
                HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);
                string result = string.Empty;
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        result = streamReader.ReadToEnd();
                    }
                }
                if (DownloadStringCompleted != null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(
                        () => DownloadStringCompleted.Invoke(this,
                        new DownloadStringCompletedEventArgs(result)));
                }
            }
            catch(Exception ex)
            {
                if (DownloadStringCompleted != null)
                {
                    // As in HttpPostHelper.ResponseReady, the caught exception is replaced by one
                    // with a fixed message.
                    Deployment.Current.Dispatcher.BeginInvoke(
                        () => DownloadStringCompleted.Invoke(this,
                        new DownloadStringCompletedEventArgs(new Exception("Error getting HTTP web response."))));
                }
            }
        }
    }

}
