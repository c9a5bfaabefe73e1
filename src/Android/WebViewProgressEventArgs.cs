/*
 * Event arguments pairing a WebView with its new progress value, which is stored as given without
 * a range check.
 */
using Android.Webkit;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class WebViewProgressEventArgs : WebViewEventArgs
    {
        public WebViewProgressEventArgs()
        {
        }

        public WebViewProgressEventArgs(WebView view, int progress) 
            : base(view)
        {
            NewProgress = progress;
        }

        public int NewProgress
        {
            get;
            set;
        }
    }
}
