/*
 * Follows an HTTP redirect chain one hop at a time. Begin resets the state and issues a GET. Each
 * callback records a 301/302 Location and requests it in turn, and a non-redirect status or an
 * error ends the chain. A Redirected handler can stop the chain by returning false. Every callback
 * raises TraceCompleted on the UI dispatcher with any error that occurred.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.IO;

namespace Galrinia.WebInterface
{
    public class HttpRedirectTracer
    {
        static readonly string _location = "Location";

        public event HttpRedirectEventHandler Redirected;

        public event HttpRedirectTraceCompletedHandler TraceCompleted;

        public string InitialRequest { get; private set; }

        public List<string> Redirects { get; private set; }

        public string FinalRequest { get; private set; }

        /// <summary>
        /// Becomes true only when a response other than 301/302 arrives. It stays false after an
        /// error or after a handler has stopped the chain.
        /// </summary>
        public bool RedirectFinish;

        public HttpRedirectTracer() {
            Redirects = new List<string>();
        }

        /// <summary>
        /// Returns false only when the first request cannot be started. Every later failure is
        /// reported through TraceCompleted instead.
        /// </summary>
        public bool Begin(string url) {
            Redirects.Clear();
            InitialRequest = string.Copy(url);
            FinalRequest = InitialRequest;
            RedirectFinish = false;
            return InitiateRequest(InitialRequest);
        }

        private bool InitiateRequest(string url) {
            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";
                // The 0-0 range asks for a single byte. Disabling automatic redirects makes each
                // 301/302 reach OnRequestEnded instead of being followed silently.
                request.Headers["Range"] = "bytes=0-0";
                request.AllowAutoRedirect = false;
                request.BeginGetResponse(new AsyncCallback(OnRequestEnded), request);
            } catch {
                return false;
            }
            return true;
        }

        void OnRequestEnded(IAsyncResult result) {
            Exception error = null;
            try {
                HttpWebRequest request = result.AsyncState as HttpWebRequest;
                HttpWebResponse response = null;
                response = request.EndGetResponse(result) as HttpWebResponse;
                // Only 302 and 301 continue the chain. Any other status, including 303 or 307,
                // marks the trace as finished.
                if (response.StatusCode == HttpStatusCode.Redirect ||
                    response.StatusCode == HttpStatusCode.MovedPermanently)
                {
                    string responseLocation = response.Headers[_location];
                    if (!string.IsNullOrEmpty(responseLocation))
                    {
                        Redirects.Add(responseLocation);
                        FinalRequest = responseLocation;
                        response.Close();
                        // The next hop is requested only if the handler allows it, and an error is
                        // recorded only if that request fails to start. The handler receives a
                        // response that is already closed.
                        if (HandleRedirected(response) && !InitiateRequest(responseLocation))
                            error = new WebException("Invalid HTTP 301/302 location");
                    } else {
                        error = new WebException("Invalid HTTP 301/302 response");
                    }
                }
                else
                {
                    RedirectFinish = true;
                    response.Close();
                }
            } catch (Exception e) {
                error = e;                
            }
            // Runs at the end of every callback, including one that has just started the next hop.
            // Subscribers can therefore see several completions during a single trace.
            HandleTraceCompleted(error);
        }

        bool HandleRedirected(HttpWebResponse response) {
            // With no subscriber, every redirect is followed.
            if (Redirected == null) {
                return true;
            }
            return Redirected(this, response);
        }

        void HandleTraceCompleted(Exception e) {
            if (TraceCompleted != null) {
                // Marshals the event to the UI thread through the Deployment dispatcher.
                Deployment.Current.Dispatcher.BeginInvoke(() => TraceCompleted(this, e));
            }
        }
    }
}
