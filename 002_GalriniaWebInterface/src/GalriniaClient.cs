/*
 * Turns HTTP GET reads into typed JSON results raised as events, using one reusable WebClient per
 * instance. Each public request method passes its request arguments and a matching completion
 * method to Fetch. Fetch cancels any read still running, then starts OpenReadAsync with that
 * completion method as the user state. When the read ends, OpenReadCompletedHandlerStub forwards
 * to the carried method, which hands the response to OnAsyncIoCompleted to buffer, deserialize and
 * raise the typed event. The URL, response time, Error and IoCancelled fields describe the latest
 * request, and a Fetch made while a completion handler runs is refused.
 */
namespace Galrinia.WebInterface {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using global::Newtonsoft.Json;
    using Galrinia.WebInterface.Interfaces;

    #region Client
    /// <summary>
    /// Runs one request at a time: starting a new fetch cancels the one in flight, so callers that
    /// need parallel requests must use separate instances. The FetchBegined hook is static and
    /// shared by every instance.
    /// </summary>
    public class GalriniaClient : IMediaListFetch, IMediaDetailFetch, IHttpRequestClient {

        /// <summary>
        /// Signature of the static FetchBegined hook. Fetch calls it with no arguments at the start
        /// of every call.
        /// </summary>
        public delegate void FetchBeginHandler();

        /// <summary>
        /// Backing delegate for FocusImagesFetchCompleted. It is null while nothing is subscribed.
        /// OnFocusImagesFetchCompleted passes its current value to OnAsyncIoCompleted, which skips
        /// the call when it is null.
        /// </summary>
        private AsyncIoCompletedHandler<MediaFocusImageRequestResult> _focusImagesFetchCompleted = null;
        /// <summary>
        /// Raised once per completed or cancelled FetchFocusImages read. It receives the parsed
        /// MediaFocusImageRequestResult, or null when the read was cancelled, failed or could not
        /// be parsed. The same lock-free accessor pattern is used by every event below.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaFocusImageRequestResult> FocusImagesFetchCompleted {
            add {
                AsyncIoCompletedHandler<MediaFocusImageRequestResult> orig;
                AsyncIoCompletedHandler<MediaFocusImageRequestResult> comp;
                orig = _focusImagesFetchCompleted;
                do {
                    comp = orig;
                    // Lock-free subscribe. Build the combined list from the snapshot comp, then
                    // store it only if the field still equals comp. CompareExchange returns the
                    // value it found. If another thread changed the field in between, that value
                    // differs from comp and the loop retries from it, so no concurrent
                    // subscription is lost.
                    orig = Interlocked.CompareExchange(
                                ref _focusImagesFetchCompleted, (AsyncIoCompletedHandler<MediaFocusImageRequestResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaFocusImageRequestResult> orig;
                AsyncIoCompletedHandler<MediaFocusImageRequestResult> comp;
                orig = _focusImagesFetchCompleted;
                do {
                    comp = orig;
                    // Same compare-and-retry loop for unsubscribe. Removing a handler that is not
                    // subscribed leaves the list as it was. Removing the last one sets the field
                    // back to null.
                    orig = Interlocked.CompareExchange(
                                ref _focusImagesFetchCompleted, (AsyncIoCompletedHandler<MediaFocusImageRequestResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for RecommendedListFetchCompleted, handed to OnAsyncIoCompleted by
        /// OnRecommendedListFetchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<MediaChoiceListRequestResult> _recommendedListFetchCompleted = null;
        /// <summary>
        /// Raised after each FetchRecommendedList read with a MediaChoiceListRequestResult, or null
        /// on cancel, error or parse failure.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaChoiceListRequestResult> RecommendedListFetchCompleted {
            add {
                AsyncIoCompletedHandler<MediaChoiceListRequestResult> orig;
                AsyncIoCompletedHandler<MediaChoiceListRequestResult> comp;
                orig = _recommendedListFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _recommendedListFetchCompleted, (AsyncIoCompletedHandler<MediaChoiceListRequestResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaChoiceListRequestResult> orig;
                AsyncIoCompletedHandler<MediaChoiceListRequestResult> comp;
                orig = _recommendedListFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _recommendedListFetchCompleted, (AsyncIoCompletedHandler<MediaChoiceListRequestResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for SearchCompleted, read by OnSearchCompleted at completion time.
        /// </summary>
        private AsyncIoCompletedHandler<MediaSearchResult> _searchCompleted = null;
        /// <summary>
        /// Raised after each FetchMediaSearchResult read with the parsed MediaSearchResult, or null
        /// when nothing could be parsed.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaSearchResult> SearchCompleted {
            add {
                AsyncIoCompletedHandler<MediaSearchResult> orig;
                AsyncIoCompletedHandler<MediaSearchResult> comp;
                orig = _searchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _searchCompleted, (AsyncIoCompletedHandler<MediaSearchResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaSearchResult> orig;
                AsyncIoCompletedHandler<MediaSearchResult> comp;
                orig = _searchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _searchCompleted, (AsyncIoCompletedHandler<MediaSearchResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for SuggestionCompleted, read by OnSuggestionCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<MediaSearchSuggestion> _suggestionCompleted = null;
        /// <summary>
        /// Raised after each FetchSearchSuggestion read with a MediaSearchSuggestion, or null on
        /// cancel, error or parse failure.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaSearchSuggestion> SuggestionCompleted {
            add {
                AsyncIoCompletedHandler<MediaSearchSuggestion> orig;
                AsyncIoCompletedHandler<MediaSearchSuggestion> comp;
                orig = _suggestionCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _suggestionCompleted, (AsyncIoCompletedHandler<MediaSearchSuggestion>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaSearchSuggestion> orig;
                AsyncIoCompletedHandler<MediaSearchSuggestion> comp;
                orig = _suggestionCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _suggestionCompleted, (AsyncIoCompletedHandler<MediaSearchSuggestion>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for MediaDetailFetchCompleted, read by OnDetailFetchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<MediaDetailRequestResult> _mediaDetailFetchCompleted = null;
        /// <summary>
        /// Raised after each FetchMediaDetail read with a MediaDetailRequestResult, or null when
        /// the read yielded no parsed object.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaDetailRequestResult> MediaDetailFetchCompleted {
            add {
                AsyncIoCompletedHandler<MediaDetailRequestResult> orig;
                AsyncIoCompletedHandler<MediaDetailRequestResult> comp;
                orig = _mediaDetailFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaDetailFetchCompleted, (AsyncIoCompletedHandler<MediaDetailRequestResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaDetailRequestResult> orig;
                AsyncIoCompletedHandler<MediaDetailRequestResult> comp;
                orig = _mediaDetailFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaDetailFetchCompleted, (AsyncIoCompletedHandler<MediaDetailRequestResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for MediaListFetchCompleted, read by OnMediaListFetchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<MediaListRequestResult> _mediaListFetchCompleted = null;
        /// <summary>
        /// Raised after each FetchMediaList read with a MediaListRequestResult, or null on cancel,
        /// error or parse failure.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaListRequestResult> MediaListFetchCompleted {
            add {
                AsyncIoCompletedHandler<MediaListRequestResult> orig;
                AsyncIoCompletedHandler<MediaListRequestResult> comp;
                orig = _mediaListFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaListFetchCompleted, (AsyncIoCompletedHandler<MediaListRequestResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaListRequestResult> orig;
                AsyncIoCompletedHandler<MediaListRequestResult> comp;
                orig = _mediaListFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaListFetchCompleted, (AsyncIoCompletedHandler<MediaListRequestResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for MediaTagFetchCompleted, read by OnTagFetchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<MediaTagRequestResult> _mediaTagFetchCompleted = null;
        /// <summary>
        /// Raised after each FetchMediaTag read with a MediaTagRequestResult, or null when nothing
        /// was parsed.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaTagRequestResult> MediaTagFetchCompleted {
            add {
                AsyncIoCompletedHandler<MediaTagRequestResult> orig;
                AsyncIoCompletedHandler<MediaTagRequestResult> comp;
                orig = _mediaTagFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaTagFetchCompleted, (AsyncIoCompletedHandler<MediaTagRequestResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaTagRequestResult> orig;
                AsyncIoCompletedHandler<MediaTagRequestResult> comp;
                orig = _mediaTagFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaTagFetchCompleted, (AsyncIoCompletedHandler<MediaTagRequestResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for MediaPictureFetchCompleted, read by OnPictureFetchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<MediaPictureRequestResult> _mediaPictureFetchCompleted = null;
        /// <summary>
        /// Raised after each FetchMediaPicture read with a MediaPictureRequestResult, or null on
        /// cancel, error or parse failure.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaPictureRequestResult> MediaPictureFetchCompleted {
            add {
                AsyncIoCompletedHandler<MediaPictureRequestResult> orig;
                AsyncIoCompletedHandler<MediaPictureRequestResult> comp;
                orig = _mediaPictureFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaPictureFetchCompleted, (AsyncIoCompletedHandler<MediaPictureRequestResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaPictureRequestResult> orig;
                AsyncIoCompletedHandler<MediaPictureRequestResult> comp;
                orig = _mediaPictureFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaPictureFetchCompleted, (AsyncIoCompletedHandler<MediaPictureRequestResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for MediaCommentsFetchCompleted, read by OnCommentsFetchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<MediaCommentsRequestResult> _mediaCommentsFetchCompleted = null;
        /// <summary>
        /// Raised after each FetchMediaComments read with a MediaCommentsRequestResult, or null
        /// when nothing was parsed.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaCommentsRequestResult> MediaCommentsFetchCompleted {
            add {
                AsyncIoCompletedHandler<MediaCommentsRequestResult> orig;
                AsyncIoCompletedHandler<MediaCommentsRequestResult> comp;
                orig = _mediaCommentsFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaCommentsFetchCompleted, (AsyncIoCompletedHandler<MediaCommentsRequestResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaCommentsRequestResult> orig;
                AsyncIoCompletedHandler<MediaCommentsRequestResult> comp;
                orig = _mediaCommentsFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _mediaCommentsFetchCompleted, (AsyncIoCompletedHandler<MediaCommentsRequestResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for CheckForUpdateCompleted, read by OnCheckForUpdateCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<AppUpdateInformation> _checkForUpdateCompleted = null;
        /// <summary>
        /// Raised after each CheckForUpdate read with the parsed AppUpdateInformation, or null on
        /// cancel, error or parse failure.
        /// </summary>
        public event AsyncIoCompletedHandler<AppUpdateInformation> CheckForUpdateCompleted {
            add {
                AsyncIoCompletedHandler<AppUpdateInformation> orig;
                AsyncIoCompletedHandler<AppUpdateInformation> comp;
                orig = _checkForUpdateCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _checkForUpdateCompleted, (AsyncIoCompletedHandler<AppUpdateInformation>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<AppUpdateInformation> orig;
                AsyncIoCompletedHandler<AppUpdateInformation> comp;
                orig = _checkForUpdateCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _checkForUpdateCompleted, (AsyncIoCompletedHandler<AppUpdateInformation>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for RankingListFetchCompleted, read by OnRankingListFetchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<MediaRankingRequestResult> _rankingListFetchCompleted = null;
        /// <summary>
        /// Raised after each FetchMediaRankingList read with a MediaRankingRequestResult, or null
        /// when nothing was parsed.
        /// </summary>
        public event AsyncIoCompletedHandler<MediaRankingRequestResult> RankingListFetchCompleted {
            add {
                AsyncIoCompletedHandler<MediaRankingRequestResult> orig;
                AsyncIoCompletedHandler<MediaRankingRequestResult> comp;
                orig = _rankingListFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _rankingListFetchCompleted, (AsyncIoCompletedHandler<MediaRankingRequestResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<MediaRankingRequestResult> orig;
                AsyncIoCompletedHandler<MediaRankingRequestResult> comp;
                orig = _rankingListFetchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _rankingListFetchCompleted, (AsyncIoCompletedHandler<MediaRankingRequestResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for FspDispatchCompleted, read by OnFspDispatchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<FspDispatchResult> _fspDispatchCompleted = null;
        /// <summary>
        /// Raised after each FspDispatch read with an FspDispatchResult, or null on cancel, error
        /// or parse failure.
        /// </summary>
        public event AsyncIoCompletedHandler<FspDispatchResult> FspDispatchCompleted {
            add {
                AsyncIoCompletedHandler<FspDispatchResult> orig;
                AsyncIoCompletedHandler<FspDispatchResult> comp;
                orig = _fspDispatchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _fspDispatchCompleted, (AsyncIoCompletedHandler<FspDispatchResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<FspDispatchResult> orig;
                AsyncIoCompletedHandler<FspDispatchResult> comp;
                orig = _fspDispatchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _fspDispatchCompleted, (AsyncIoCompletedHandler<FspDispatchResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for FspMp4PlayingDispatchCompleted, read by
        /// OnFspMp4PlayingDispatchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<FspMp4PlayingDispatchResult> _fspMp4PlayingDispatchCompleted = null;
        /// <summary>
        /// Raised after each FspMp4PlayingDispatch read with an FspMp4PlayingDispatchResult, or
        /// null when nothing was parsed.
        /// </summary>
        public event AsyncIoCompletedHandler<FspMp4PlayingDispatchResult> FspMp4PlayingDispatchCompleted {
            add {
                AsyncIoCompletedHandler<FspMp4PlayingDispatchResult> orig;
                AsyncIoCompletedHandler<FspMp4PlayingDispatchResult> comp;
                orig = _fspMp4PlayingDispatchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _fspMp4PlayingDispatchCompleted, (AsyncIoCompletedHandler<FspMp4PlayingDispatchResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<FspMp4PlayingDispatchResult> orig;
                AsyncIoCompletedHandler<FspMp4PlayingDispatchResult> comp;
                orig = _fspMp4PlayingDispatchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _fspMp4PlayingDispatchCompleted, (AsyncIoCompletedHandler<FspMp4PlayingDispatchResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Backing delegate for FspMp4DownloadDispatchCompleted, read by
        /// OnFspMp4DownloadDispatchCompleted.
        /// </summary>
        private AsyncIoCompletedHandler<FspMp4DownloadDispatchResult> _fspMp4DownloadDispatchCompleted = null;
        /// <summary>
        /// Raised after each FspMp4DownloadDispatch read with an FspMp4DownloadDispatchResult, or
        /// null on cancel, error or parse failure.
        /// </summary>
        public event AsyncIoCompletedHandler<FspMp4DownloadDispatchResult> FspMp4DownloadDispatchCompleted {
            add {
                AsyncIoCompletedHandler<FspMp4DownloadDispatchResult> orig;
                AsyncIoCompletedHandler<FspMp4DownloadDispatchResult> comp;
                orig = _fspMp4DownloadDispatchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _fspMp4DownloadDispatchCompleted, (AsyncIoCompletedHandler<FspMp4DownloadDispatchResult>)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                AsyncIoCompletedHandler<FspMp4DownloadDispatchResult> orig;
                AsyncIoCompletedHandler<FspMp4DownloadDispatchResult> comp;
                orig = _fspMp4DownloadDispatchCompleted;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _fspMp4DownloadDispatchCompleted, (AsyncIoCompletedHandler<FspMp4DownloadDispatchResult>)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// Set from args.RequestUrl before the Uri is built. It therefore holds the latest
        /// attempted URL even when parsing that URL fails and Fetch returns false.
        /// </summary>
        private string _requestUrl = string.Empty;
        /// <summary>
        /// Created on the first Fetch and reused afterwards. Because it is created lazily, IsBusy
        /// and CancelLastAsyncOperation treat null as "nothing running".
        /// </summary>
        private WebClient _webClient = null;
        /// <summary>
        /// Completion target of the latest request. Each read also carries its own handler as its
        /// user state, and the stub forwards to that one, so a cancelled read still reaches the
        /// event of the fetch that started it.
        /// </summary>
        private OpenReadCompletedEventHandler _registeredHandler = null;
        /// <summary>
        /// Reset and started when a read is issued, stopped in OnAsyncIoCompleted. It is shared by
        /// all request types because only one read runs at a time.
        /// </summary>
        private Stopwatch _responseStopWatch = new Stopwatch();
        /// <summary>
        /// Zeroed when a read starts and filled in at completion, so GetResponseTime returns zero
        /// while a request is in flight.
        /// </summary>
        private TimeSpan _responseTimeSpan = TimeSpan.FromTicks(0);
        /// <summary>
        /// Reentrancy flag. It is true only while the stub is running a forwarded completion
        /// handler, and Fetch refuses new requests while it is set.
        /// </summary>
        private bool _overlap = false;
        /// <summary>
        /// Copy of args.Cancelled from the most recently completed read. It does not change when a
        /// new read starts.
        /// </summary>
        private bool _cancelled = false;
        /// <summary>
        /// Static, so subscribers hear Fetch calls from every GalriniaClient instance, not just
        /// one.
        /// </summary>
        private static FetchBeginHandler _fetchBegined = null;
        public static event FetchBeginHandler FetchBegined {
            add {
                FetchBeginHandler orig;
                FetchBeginHandler comp;
                orig = _fetchBegined;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _fetchBegined, (FetchBeginHandler)Delegate.Combine(comp, value), comp);
                } while (orig != comp);
            }
            remove {
                FetchBeginHandler orig;
                FetchBeginHandler comp;
                orig = _fetchBegined;
                do {
                    comp = orig;
                    orig = Interlocked.CompareExchange(
                                ref _fetchBegined, (FetchBeginHandler)Delegate.Remove(comp, value), comp);
                } while (orig != comp);
            }
        }

        /// <summary>
        /// False before the first Fetch, because no WebClient exists yet. After that it mirrors the
        /// WebClient's own busy state.
        /// </summary>
        public bool IsBusy {
            get {
                return _webClient == null ? false : _webClient.IsBusy;
            }
        }


        /// <summary>
        /// Elapsed time from issuing the latest read to its completion handler. It is zero until
        /// that read completes.
        /// </summary>
        public TimeSpan GetResponseTime() {
            return _responseTimeSpan;
        }

        /// <summary>
        /// Latest URL passed to Fetch, including one that failed to parse.
        /// </summary>
        public string GetRequestUrl() {
            return _requestUrl;
        }

        /// <summary>
        /// Null-tolerant wrapper, so callers can cancel through an optional IHttpRequestClient
        /// field without checking it first.
        /// </summary>
        public static void SafeIoCancel(IHttpRequestClient client) {
            if (client != null) {
                client.CancelLastAsyncOperation();
            }
        }

        public object State {
            get;
            set;
        }

        /// <summary>
        /// Starts an asynchronous GET for args.RequestUrl and routes the completion to handler.
        /// Returns true when the read was started. The parsed result arrives later through the
        /// event that handler raises. Returns false when the call is made from inside a completion
        /// handler or when starting the read throws.
        /// </summary>
        public bool Fetch(RequestArgs args, OpenReadCompletedEventHandler handler) {
            // Raised before the overlap check, so FetchBegined subscribers hear refused calls too.
            if (_fetchBegined != null) {
                _fetchBegined();
            }

            // A completion handler that calls Fetch directly lands here while _overlap is true.
            // That call is rejected rather than cancelling and reusing the WebClient mid-dispatch.
            if (_overlap == true) {
                return false;
            }

            // Cancelling is asynchronous. The earlier read still completes later with Cancelled
            // set, and its own event then fires with a null result.
            CancelLastAsyncOperation();

            // Subscribing the stub only at creation keeps a single subscription. Adding it on
            // every Fetch would forward each completion once per earlier call.
            if (_webClient == null) {
                _webClient = new WebClient();
                _webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(OpenReadCompletedHandlerStub);
            }

            // The same delegate is passed as the read's user state below. That user state, not
            // this field, decides which event the stub reaches.
            _registeredHandler = handler;

            try {
                _requestUrl = args.RequestUrl;
                // Throws for a null, relative or malformed URL. The catch below stores that in
                // Error and returns false without issuing a read.
                Uri uri = new Uri(_requestUrl);
                bool debug = Debugger.IsAttached;
                // The handler travels with this read as its user state. A completion of an older,
                // cancelled read therefore still reaches the handler that read was started with.
                _webClient.OpenReadAsync(uri, _registeredHandler);

                // Response time
                _responseTimeSpan = TimeSpan.FromTicks(0);
                // Reset zeroes and stops the watch before Start, so each measurement begins fresh
                // for the new read.
                _responseStopWatch.Reset();
                _responseStopWatch.Start();
            }
            catch (Exception e) {
                // Error keeps this exception until a later completion or failure replaces it.
                // _requestUrl already holds the rejected URL.
                HandleException(e);
                return false;
            }
            // True only means the read was queued. Success or failure is reported through the
            // event and the Error and IoCancelled properties.
            return true;
        }

        /// <summary>
        /// Set by HandleException and overwritten in OnAsyncIoCompleted. It is not cleared when a
        /// new Fetch starts, so it should be read from within or after the completion event.
        /// </summary>
        public Exception Error {
            get;
            private set;
        }

        /// <summary>
        /// Reports whether the most recently completed read was cancelled. It is not updated when a
        /// read starts.
        /// </summary>
        public bool IoCancelled {
            get {
                return _cancelled;
            }
        }

        #region native

        /// <summary>
        /// Each request method below pairs its arguments with the completion method that parses the
        /// matching result type. That pairing is the only thing that decides which event fires.
        /// </summary>
        public bool FetchFocusImages(MediaFocusImageRequestArgs args) {
            return Fetch(args, OnFocusImagesFetchCompleted);
        }

        public bool FetchRecommendedList(MediaChoiceListRequestArgs args) {
            return Fetch(args, OnRecommendedListFetchCompleted);
        }

        public bool FetchMediaTag(MediaTagRequestArgs args) {
            return Fetch(args, OnTagFetchCompleted);
        }

        public bool FetchMediaList(MediaListRequestArgs args) {
            return Fetch(args, OnMediaListFetchCompleted);
        }

        public bool FetchMediaDetail(MediaDetailRequestArgs args) {
            return Fetch(args, OnDetailFetchCompleted);
        }

        public bool FetchMediaSearchResult(MediaSearchArgs args) {
            return Fetch(args, OnSearchCompleted);
        }

        public bool FetchSearchSuggestion(MediaSearchSuggestionArgs args) {
            return Fetch(args, OnSuggestionCompleted);
        }

        public bool CheckForUpdate(AppUpdateRequestArgs args) {
            return Fetch(args, OnCheckForUpdateCompleted);
        }

        public bool FetchMediaRankingList(MediaRankingRequestArgs args) {
            return Fetch(args, OnRankingListFetchCompleted);
        }

        public bool FetchMediaPicture(MediaPictureRequestArgs args) {
            return Fetch(args, OnPictureFetchCompleted);
        }

        public bool FetchMediaComments(MediaCommentsRequestArgs args) {
            return Fetch(args, OnCommentsFetchCompleted);
        }

        /// <summary>
        /// FspDispatch and the two Mp4 variants below all take FspDispatchRequestArgs. They differ
        /// only in the result type parsed and the event raised.
        /// </summary>
        public bool FspDispatch(FspDispatchRequestArgs args) {
            return Fetch(args, OnFspDispatchCompleted);
        }
        public bool FspMp4PlayingDispatch(FspDispatchRequestArgs args) {
            return Fetch(args, OnFspMp4PlayingDispatchCompleted);
        }

        public bool FspMp4DownloadDispatch(FspDispatchRequestArgs args) {
            return Fetch(args, OnFspMp4DownloadDispatchCompleted);
        }

        #endregion

        // Json test
        [Conditional("DEBUG")]
        private void DebugJsonParsing(OpenReadCompletedEventArgs e, MemoryStream ms) {
            if (e.Error != null) {
                return;
            }
            if (e.Result != null) {
                StringBuilder sb = new StringBuilder();
                sb.Append(Encoding.UTF8.GetChars(ms.GetBuffer()));
                string data = sb.ToString();

                MatchCollection mc = Regex.Matches(data, @"\\u\w{4}");
                int prevIndex = 0;
                if (mc != null && mc.Count > 0) {
                    sb.Clear();
                    foreach (Match m in mc) {
                        string mStr = m.Value;
                        if (mStr.StartsWith("\\u")) {
                            string hex = mStr.Substring(2);
                            byte[] bytes = new byte[2];
                            bytes[0] = Convert.ToByte(hex.Substring(2), 16);
                            bytes[1] = Convert.ToByte(hex.Substring(0, 2), 16);
                            mStr = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
                            sb.Append(data.Substring(prevIndex, m.Index - prevIndex));
                            sb.Append(mStr);

                            prevIndex = m.Index + m.Length;
                        }
                    }
                    sb.Append(data.Substring(prevIndex));
                    data = sb.ToString();

                    PrintData(sb, data);
                }
            }
        }

        [Conditional("DEBUG")]
        private static void PrintData(StringBuilder sb, string data) {
            int chunkSize = 80;
            int index = 0;
            while (index < data.Length) {
                int delta = chunkSize;
                if ((index + chunkSize) > sb.Length) {
                    delta = sb.Length - index;
                }

                index += delta;
            }
        }

        [Conditional("DEBUG")]
        private void HandleOverlapError() {
            throw new Exception("GalriniaClient: Logic fault, overlapped request detected");
        }

        /// <summary>
        /// Runs for every read completion on the shared WebClient, cancelled or failed ones
        /// included. It then forwards to whichever handler the read carried as user state.
        /// </summary>
        private void OpenReadCompletedHandlerStub(object o, OpenReadCompletedEventArgs e) {
            try {
                // Reading Result makes the WebClient event args throw when the read failed or was
                // cancelled. Catching that here records the exception in Error before the typed
                // handler runs.
                e.Result.ToString();
            }
            catch (Exception we) {
                HandleException(we);
            }
            // While this is true, any Fetch call made by the forwarded handler or its event
            // subscribers returns false.
            _overlap = true;
            // The handler is taken from the read's own user state rather than _registeredHandler.
            // A completion arriving after a newer Fetch therefore goes to the event of the request
            // that started it.
            OpenReadCompletedEventHandler handler = e.UserState as OpenReadCompletedEventHandler;
            if (handler != null) {
                handler(o, e);
            }
            _overlap = false;
        }


        /// <summary>
        /// Records the exception without rethrowing. Only the latest one is kept.
        /// </summary>
        private void HandleException(Exception e) {
            Error = e;
        }

        /// <summary>
        /// Does nothing before the first Fetch or when no read is running. Otherwise the running
        /// read ends through the normal completion path with Cancelled set.
        /// </summary>
        public void CancelLastAsyncOperation() {
            if (_webClient != null) {
                if (_webClient.IsBusy) {
                    _webClient.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Shared completion logic for every request type. It records timing and the cancel and
        /// error state, parses the body as T, then invokes the event delegate snapshot passed in.
        /// The sender given to subscribers is this client, not the WebClient.
        /// </summary>
        private void OnAsyncIoCompleted<T>(object s, OpenReadCompletedEventArgs args, AsyncIoCompletedHandler<T> handler) where T : new() {
            // Response time
            _responseTimeSpan = _responseStopWatch.Elapsed;
            _responseStopWatch.Stop();

            // Stays null for reference result types unless parsing succeeds. Subscribers get null
            // for a cancel, an error, a missing body or a JSON failure.
            T obj = default(T);

            // Copied before anything can throw, so IoCancelled is correct even when parsing fails.
            _cancelled = args.Cancelled;

            try {
                // Replaces whatever the stub recorded from touching Result. After a cancelled read
                // this leaves args.Error in Error.
                Error = args.Error;
                // Checking Cancelled and Error first means Result is only read when it cannot
                // throw.
                if (args.Cancelled == false && Error == null && args.Result != null) {
                    using (MemoryStream ms = new MemoryStream()) {
                        // The response stream is copied into memory and rewound to position 0, so
                        // the deserializer reads from the first byte.
                        args.Result.CopyTo(ms);
                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                        // Any exception thrown while parsing is caught below into Error, and obj
                        // stays null.
                        obj = Json.Deserialize<T>(ms);
                        ms.Close();
                    }
                }
            }
            catch (Exception e) {
                HandleException(e);
            }
            
            // The delegate arrives as a parameter, so the null check and the call use the same
            // snapshot. A subscriber removed concurrently cannot turn it null between them.
            if (handler != null) {
                handler(this, obj);
            }
        }

        /// <summary>
        /// Each On*Completed method below only binds its result type to its event's backing field.
        /// When adding a request type, pair a new backing field with a method of this form and pass
        /// it to Fetch.
        /// </summary>
        private void OnFocusImagesFetchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaFocusImageRequestResult>(
                s, args, _focusImagesFetchCompleted);
        }

        private void OnRecommendedListFetchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaChoiceListRequestResult>(
                s, args, _recommendedListFetchCompleted);
        }

        private void OnTagFetchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaTagRequestResult>(
                s, args, _mediaTagFetchCompleted);
        }

        private void OnMediaListFetchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaListRequestResult>(
                s, args, _mediaListFetchCompleted);
        }

        private void OnDetailFetchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaDetailRequestResult>(
                s, args, _mediaDetailFetchCompleted);
        }

        private void OnSearchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaSearchResult>(
                s, args, _searchCompleted);
        }

        private void OnSuggestionCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaSearchSuggestion>(
                s, args, _suggestionCompleted);
        }

        private void OnCheckForUpdateCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<AppUpdateInformation>(
                s, args, _checkForUpdateCompleted);
        }

        private void OnRankingListFetchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaRankingRequestResult>(
                s, args, _rankingListFetchCompleted);
        }

        private void OnCommentsFetchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaCommentsRequestResult>(
                s, args, _mediaCommentsFetchCompleted);
        }

        private void OnPictureFetchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<MediaPictureRequestResult>(
                s, args, _mediaPictureFetchCompleted);
        }

        /// <summary>
        /// Parses the body as FspDispatchResult and raises FspDispatchCompleted.
        /// </summary>
        private void OnFspDispatchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<FspDispatchResult>(
                s, args, _fspDispatchCompleted);
        }

        /// <summary>
        /// Parses the body as FspMp4PlayingDispatchResult and raises
        /// FspMp4PlayingDispatchCompleted.
        /// </summary>
        private void OnFspMp4PlayingDispatchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<FspMp4PlayingDispatchResult>(
                s, args, _fspMp4PlayingDispatchCompleted);
        }

        /// <summary>
        /// Parses the body as FspMp4DownloadDispatchResult and raises
        /// FspMp4DownloadDispatchCompleted.
        /// </summary>
        private void OnFspMp4DownloadDispatchCompleted(object s, OpenReadCompletedEventArgs args) {
            OnAsyncIoCompleted<FspMp4DownloadDispatchResult>(
                s, args, _fspMp4DownloadDispatchCompleted);
        }
    }
    #endregion
}
