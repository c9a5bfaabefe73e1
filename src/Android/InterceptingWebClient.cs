/*
 * Serves WebView GET requests from a local response cache when the device is offline, and
 * otherwise lets them go to the network while queuing cache work. DoRequest looks each URL up in
 * Cache.Instance.ResponseFileMap. An unknown URL queues a CacheRequest, and a known URL while
 * connected queues a CacheUpdateRequest; both of these return null. When offline it builds a
 * WebResourceResponse from the cached file. OnPageFinished replaces the request bag after each
 * page. It also prompts for HTTP authentication with a dialog.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Net.Http;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using GaldaLin.TouchApp.Viewer.Utils;
using GaldaLin.TouchApp.Utils;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class InterceptingWebClient : DelegatingWebViewClient
    {
        /// <summary>
        /// Set when the user cancels the login dialog; the next auth challenge is then cancelled
        /// without prompting, and the flag is cleared.
        /// </summary>
        bool cancel = false;
        const string TAG = "InterceptingWebClient";
        public InterceptingWebClient()
            : base()
        {
           
        }
        public InterceptingWebClient(bool isConnected)
        : base(isConnected)
        {
            
        }

        public override WebResourceResponse ShouldInterceptRequest(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // A null return tells the WebView to load the request normally, so non-GET requests
            // and a disabled cache always bypass the cache.
            if (!Cache.Instance.Enabled || request.Method.ToUpperInvariant() != "GET")
                return null;
            var retVal = DoRequest(request.Url.ToString(), request.RequestHeaders); // method is always get
            if (retVal == null && !IsConnected)
            {
                // Only when offline with no usable cached copy is the delegate told a connection
                // is needed.
                OnConnectionNeeded(view, request.Url.ToString());
            }
            return retVal;
        }

        [Obsolete("This method is obsoleted in later APIs, it exists to support older API levels")]
        public override WebResourceResponse ShouldInterceptRequest(global::Android.Webkit.WebView view, string url)
        {
            if (!Cache.Instance.Enabled)
                return null;

            var retVal = DoRequest(url);
            if (retVal == null && !IsConnected)
            {
                OnConnectionNeeded(view, url);
            }
            return retVal;
        }

        public override void OnReceivedHttpAuthRequest(global::Android.Webkit.WebView view, HttpAuthHandler handler, string host, string realm)
        {
            Dialog loginDialog = new Dialog(view.Context);
            loginDialog.Window.RequestFeature(WindowFeatures.NoTitle);
            loginDialog.Window.SetFlags(WindowManagerFlags.BlurBehind, WindowManagerFlags.BlurBehind);
            loginDialog.SetContentView(Resource.Layout.passwordDialog);
            loginDialog.SetCanceledOnTouchOutside(false);

            TextView user = loginDialog.FindViewById<TextView>(Resource.Id.username);
            TextView pass = loginDialog.FindViewById<TextView>(Resource.Id.password);
            TextView res = loginDialog.FindViewById<TextView>(Resource.Id.result);
            Button canButton = loginDialog.FindViewById<Button>(Resource.Id.cancelButton);
            Button loginButton = loginDialog.FindViewById<Button>(Resource.Id.LoginButton);

            res.Text = string.Format("{0} requires username and password", view.Url);
           
            // Cancelling proceeds with empty credentials rather than cancelling the handler, then
            // arms the cancel flag for the next challenge.
            canButton.Click += (a, c) => 
            {
                loginDialog.Dismiss();
                handler.Proceed("", "");
                cancel = true;
            };
            loginButton.Click += (a, c) =>
            {
                handler.Proceed(user.Text, pass.Text);
                loginDialog.Dismiss();
            };
            // The flag is read when the dialog is about to open, not from the button handlers, so
            // it only affects a later challenge.
            if (!cancel)
            {
                loginDialog.Show();
            }
            else
            {
                handler.Cancel();
                cancel = false;
            }
        }

        protected virtual global::Android.Webkit.WebResourceResponse DoRequest(string url, IDictionary<string, string> requestHeaders = null)
        {
            Stream stream = null;

            string charset;

            if (url == null)
                return null;
            if (!url.StartsWith("http:") && !url.StartsWith("https:"))
                return null;

            // Guards the Uri constructor below, which would throw on a malformed string.
            if (!System.Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return null;

            var u = new System.Uri(url, UriKind.Absolute);

            IFileData file;
            // Cache entries are keyed by absolute System.Uri, so the lookup uses the parsed form.
            if (!Cache.Instance.ResponseFileMap.TryGetValue(u, out file))
            {
                if (_cacheRequest != null)
                    _cacheRequest.Add(new CacheRequest(u));
                return null;
            }

            // While online, cached data is never served. A refresh of the entry is queued and the
            // network response is used; the cacheInfo values are only logged.
            if (IsConnected)
            {
                var cacheInfo = new FastCacheInfo(file);
                TraceLog.Verbose(TAG, " Url: " + url + "HasCache:" + cacheInfo.HasCacheHeaders + " IsCacheable:" + cacheInfo.IsCacheable + " IsFresh:" + cacheInfo.IsFresh);
                TraceLog.Verbose(TAG, "Retrieving {0} - CacheHeaders:{1} Cacheable:{2} Fresh:{3}", url, cacheInfo.HasCacheHeaders, cacheInfo.IsCacheable, cacheInfo.IsFresh);
                
                if (_cacheRequest != null)
                    _cacheRequest.Add(new CacheUpdateRequest(file));
                return null;
            }

            try
            {
                // A null stream or an IO failure, whether .NET or Java, falls back to the network
                // load.
                stream = Cache.Instance.GetData(file.Path);
                if (stream == null)
                    return null;
            }
            catch (System.IO.IOException)
            {
                TraceLog.Error(TAG, "Unable to get data from cache file for {0}, deferring to web", file.Path);
                return null;
            }
            catch (Java.IO.IOException)
            {
                TraceLog.Error(TAG, "Unable to get data from cache file for {0}, deferring to web", file.Path);
                return null;
            }

            // Separates the MIME type from any charset parameter; if none is given, the charset
            // defaults to "utf-8".
            var type = MIMEUtils.TrimCharEncoding(file.ContentType, out charset);
            if (charset == null)
            {
                charset = Encoding.UTF8.WebName;
            }

            // The constructor that takes a status code and headers exists only from Lollipop on;
            // older devices get type, charset and body only.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var responseHeaders = file.Headers as IDictionary<string, string>;
                if (responseHeaders == null)
                {
                    TraceLog.Warn(TAG, "Manually creating Header dictionary, this should not happen often (response for {0})", file.ResponseUri);
                    responseHeaders = file.Headers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                }

                // Cached responses are always reported as 200 OK, whatever status was stored.
                return new global::Android.Webkit.WebResourceResponse(type, charset, 200, "OK", responseHeaders, stream);
            }

            return new global::Android.Webkit.WebResourceResponse(type, charset, stream);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // A fresh concurrent bag is created for each finished page, because intercepted
            // requests can arrive off the UI thread. Before the first finish the bag may be null,
            // and then requests are not queued.
            _cacheRequest = new System.Collections.Concurrent.ConcurrentBag<BaseCacheRequest>();
        }
    }
}
