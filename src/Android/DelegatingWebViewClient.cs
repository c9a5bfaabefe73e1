/*
 * Turns Android WebView callbacks into .NET events, and keeps in mPagesLoading the URLs that have
 * started but not yet finished loading. That list is added to in OnPageStarted, emptied in
 * OnPageFinished and trimmed on main-frame errors. OnConnectionNeeded and OnReceivedSslError read
 * it to choose which URL to report. ShouldOverrideUrlLoading lets the WebView load URLs that match
 * HandledSchemes and sends every other URL to an external activity through an intent.
 * ConnectivityChanged keeps IsConnected in step with the network state. ConnectionNeeded,
 * PageSSLError and NoActivityForUrl are raised on the view's thread through Post.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Net.Http;
using Android.Webkit;
using Java.IO;
using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class DelegatingWebViewClient : WebViewClient, IConnectivityListener
    {
        const string TAG = "DelegatingWebClient";

        public static readonly Regex DEFAULT_HANDLED_SCHEMES = new Regex("^((https?|file)://|(data|about):)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Handed as it is to the args of each PageFinished event.
        /// </summary>
        protected ConcurrentBag<BaseCacheRequest> _cacheRequest = new ConcurrentBag<BaseCacheRequest>();

        /// <summary>
        /// Used as a set of URLs whose ConnectionNeeded post is still pending, so repeated calls
        /// for the same URL in that window raise only one event.
        /// </summary>
        protected ConcurrentDictionary<string, bool> mPagesNeedingConnection = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Holds URLs in the order they started; the last entry is treated as the current page.
        /// </summary>
        protected List<string> mPagesLoading = new List<string>();
        protected Regex mHandledSchemes = DEFAULT_HANDLED_SCHEMES;

        public DelegatingWebViewClient()
            : base()
        {
            IsConnected = true;
        }

        public DelegatingWebViewClient(bool connected)
        {
            IsConnected = connected;
        }
        
        /// <summary>
        /// Written by the constructors and by ConnectivityChanged.
        /// </summary>
        public virtual bool IsConnected
        {
            get;
            set;
        }

        public bool HardRefresh
        {
            get;
            set;
        }

        /// <summary>
        /// Setting this to null stops in-view handling, so ShouldOverrideUrlLoading sends every URL
        /// to an intent.
        /// </summary>
        public virtual Regex HandledSchemes
        {
            get
            {
                return mHandledSchemes;
            }
            set
            {
                mHandledSchemes = value;
            }
        }

        public event EventHandler<WebViewLoadedEventArgs> PageFinished;
        public event EventHandler<WebViewPageStartedEventArgs> PageStarted;
        public event EventHandler<WebViewErrorEventArgs> ReceivedError;
        public event EventHandler<WebViewUrlEventArgs> NoActivityForUrl;
        public event EventHandler<WebViewPageSSLErrorEventArgs> PageSSLError;
        public event EventHandler<WebViewUrlEventArgs> ConnectionNeeded;
        public Action<global::Android.Webkit.WebView, SslErrorHandler, SslError> ReceivedSslError;

        #region Overriding WebClient

        /// <summary>
        /// Reports the newest loading URL rather than the given one whenever any load is tracked.
        /// For example, with ["a","b"] loading and url "c", "b" is reported. The URL is stored only
        /// if a ConnectionNeeded handler is attached at the time of the call; otherwise the call
        /// does nothing.
        /// </summary>
        public virtual void OnConnectionNeeded(global::Android.Webkit.WebView view, string url)
        {
            string curUrl = url;
            if (mPagesLoading.Count > 0)
            {
                curUrl = mPagesLoading[mPagesLoading.Count - 1];
            }

            if (mPagesNeedingConnection.TryAdd(curUrl, true) && ConnectionNeeded != null)
            {
                view.Post(() =>
                {
                    // The removal also frees the key, so a later call for the same URL can raise
                    // the event again.
                    if (mPagesNeedingConnection.TryRemove(curUrl, out bool dummy))
                    {
                        this.ConnectionNeeded?.Invoke(this, new WebViewUrlEventArgs(view, curUrl));
                    }
                });
            }
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            // A finished page clears the whole list, including any earlier redirect URLs that were
            // still tracked.
            mPagesLoading.Clear();

            this.PageFinished?.Invoke(this, new WebViewLoadedEventArgs(view, url, _cacheRequest));
        }

        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            // Redirects add more entries, and they build up until OnPageFinished runs.
            mPagesLoading.Add(url);
            this.PageStarted?.Invoke(this, new WebViewPageStartedEventArgs(view, url, favicon));
        }

        [Obsolete("This event is used to support older API levels")]
        public override void OnReceivedError(global::Android.Webkit.WebView view, ClientError errorCode, string description, string failingUrl)
        {
            // Clear any pending loads if done (since receiving certain errors don't always clear the loading)
            if (view.Progress >= 100)
            {
                // At full progress the load is over, so stale entries are dropped; otherwise they
                // would still be reported by OnConnectionNeeded or trigger PageSSLError.
                mPagesLoading.Clear();
            }
            else
            {
                // Removes only the first matching entry.
                mPagesLoading.Remove(failingUrl);
            }

            this.ReceivedError?.Invoke(this, new WebViewErrorEventArgs(view, errorCode, description, failingUrl));
        }

        public override void OnReceivedError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            // Subresource errors are ignored completely: no event is raised and the loading list
            // is left unchanged.
            if (request.IsForMainFrame)
            {
                OnReceivedError(view, error.ErrorCode, error.Description, request.Url.ToString());
            }
        }

        public override void OnReceivedSslError(global::Android.Webkit.WebView view, SslErrorHandler handler, SslError error)
        {

            // DeBUG STUFF
            TraceLog.Warn(TAG, "SSL Error on: {0} ({1})", error.Url, error.PrimaryError);
            // END
            if (ReceivedSslError == null)
            {
                // The default WebViewClient handling cancels the load.
                base.OnReceivedSslError(view, handler, error);
            }
            else
            {
                // The assigned action decides whether to call Proceed or Cancel on the handler.
                ReceivedSslError(view, handler, error);
            }

            // The event is raised only for errors on a tracked page URL; errors on other URLs go
            // only through the step above.
            if (mPagesLoading.Contains(error.Url))
            {
                OnPageSslError(view, error);
            }
        }

        /// <summary>
        /// Handles a confirmed SSL error.  Force ensures the PageSSLError is called on the main thread
        /// </summary>
        /// <param name="view">Web view.</param>
        /// <param name="error">Error event args.</param>
        public virtual void OnPageSslError(global::Android.Webkit.WebView view, SslError error)
        {
            view.Post(() =>
            {
                this.PageSSLError?.Invoke(this, new WebViewPageSSLErrorEventArgs(view, error));


            });
        }

        /// <summary>
        /// Raised on the calling thread, without Post.
        /// </summary>
        public virtual void OnNoActivityForUrl(global::Android.Webkit.WebView view, string url)
        {
            this.NoActivityForUrl?.Invoke(this, new WebViewUrlEventArgs(view, url));
        }

        /// <summary>
        /// Extends functionality to use the custom handled schemes regex
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="url">URL.</param>
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            // Enable TLS 1.2
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The property is read once, so the null check and the match use the same instance.
            var handledSchemes = HandledSchemes;
            if (handledSchemes != null && handledSchemes.IsMatch(url))
            {
                // Returning false lets the WebView load the URL itself.
                return false;
            }

            try
            {
                // Opens the URL in another app, as a browsable link.
                var intent = new Intent(Intent.ActionView);
                intent.AddCategory(Intent.CategoryBrowsable);
                intent.SetData(global::Android.Net.Uri.Parse(url));
                view.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                TraceLog.Warn(TAG, "No activity found to handle: {0}", url);
                this.OnNoActivityForUrl(view, url);
            }

            // Returns true for every unhandled URL, whether or not an activity was found, so the
            // WebView never loads it.
            return true;
        }

        #endregion

        #region IConnectivityListener

        public void ConnectivityChanged(bool isAvailable)
        {
            IsConnected = isAvailable;
        }

        #endregion
    }
}
