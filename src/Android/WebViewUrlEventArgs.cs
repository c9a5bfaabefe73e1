/*
 * Carries event data for web view callbacks: a URL, a finished load plus a thread-safe bag of
 * cache requests, a page start plus its favicon bitmap, or a load error with code, description and
 * failing URL. Each full constructor hands the web view to WebViewEventArgs and sets its own
 * fields after that.
 */
using System.Collections.Concurrent;
using Android.Graphics;
using Android.Webkit;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class WebViewUrlEventArgs : WebViewEventArgs
    {
        public string Url { get; set; }

        /// <summary>
        /// Leaves Url null until it is set.
        /// </summary>
        public WebViewUrlEventArgs()
        { }

        public WebViewUrlEventArgs(WebView webview, string url) : base(webview)
        {
            Url = url;
        }
    }

    public class WebViewLoadedEventArgs : WebViewUrlEventArgs
    {
        /// <summary>
        /// The bag is stored by reference, so handlers and the raiser share one collection.
        /// </summary>
        public ConcurrentBag<BaseCacheRequest> CacheRequest { get; set; }

        public WebViewLoadedEventArgs(WebView webview, string url, ConcurrentBag<BaseCacheRequest> cacheRequest) : base(webview, url)
        {
            this.CacheRequest = cacheRequest;
        }
    }

    public class WebViewPageStartedEventArgs : WebViewUrlEventArgs
    {
        public Bitmap Favicon { get; set; }

        public WebViewPageStartedEventArgs()
        { }

        public WebViewPageStartedEventArgs(WebView webview, string url, Bitmap favicon) : base(webview, url)
        {
            Favicon = favicon;
        }
    }

    public class WebViewErrorEventArgs : WebViewEventArgs
    {
        public ClientError ErrorCode { get; set; }
        public string Description { get; set; }
        public string FailingUrl { get; set; }

        public WebViewErrorEventArgs()
        { }

        public WebViewErrorEventArgs(WebView webview, ClientError errorCode, string description, string failingUrl) : base(webview)
        {
            ErrorCode = errorCode;
            Description = description;
            FailingUrl = failingUrl;
        }
    }
}
