/*
 * Event arguments pairing a WebView with its SslError; DelegatingWebViewClient raises them as
 * PageSSLError for URLs it tracks as loading.
 */
using Android.Net.Http;
using Android.Webkit;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class WebViewPageSSLErrorEventArgs : WebViewEventArgs
    {
        public WebViewPageSSLErrorEventArgs()
        {

        }

        public WebViewPageSSLErrorEventArgs (WebView webView, SslError error) : base(webView)
        {
            SslError = error;
        }

        public SslError SslError
        {
            get;
            set;
        }
    }
}
