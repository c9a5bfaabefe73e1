/*
 * Event arguments wrapping a WebView ConsoleMessage, set through the property.
 */
using Android.Webkit;
using System;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class WebConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessage ConsoleMessage
        {
            get;
            set;
        }
    }
}
