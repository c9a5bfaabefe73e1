/*
 * Base event arguments holding the WebView that raised the event; subclasses pass the view to this
 * constructor.
 */
using Android.Webkit;
using System;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class WebViewEventArgs : EventArgs
    {
        public WebViewEventArgs()
        { 
        }

        public WebViewEventArgs(WebView webview)
        :this()
        {
            WebView = webview;
        }

        public WebView WebView
        {
            get;
            set;
        }
    }
}
