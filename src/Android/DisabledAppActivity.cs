/*
 * Shows a disabled notice in a WebView while the app is marked disabled, and hands back to
 * MainActivity once refreshed app info says it is enabled again. The page is the app info's
 * DisabledUri when that is a well-formed absolute URI, otherwise a bundled asset page, with inline
 * HTML as the last fallback if the asset fails too. Connectivity is read from ConnectivityManager
 * in OnCreate and OnResume and passed to the WebView, the intercepting client and the receiver.
 * The receiver reports changes through ConnectivityChanged while it is registered between OnResume
 * and OnPause. Pages that finish loading while online can pass cache requests to Cache.Instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Webkit;

using GaldaLin.TouchApp.Viewer.Android;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// Rotation, screen-size and keyboard changes do not recreate the activity, and SingleTask
    /// keeps a single instance in its task.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden, HardwareAccelerated = true, LaunchMode = LaunchMode.SingleTask)]
    public class DisabledAppActivity : Activity, IConnectivityListener
    {
        const string TAG = "DisabledApp";
        /// <summary>
        /// PageError compares the failing URL with this exact string to choose between falling back
        /// to this page and showing inline HTML.
        /// </summary>
        const string APK_DISABLED_PAGE = "file:///android_asset/baseFiles/disabled.html";

        WebView webView;
        private InterceptingWebClient webViewClient;
        ConnectivityReceiver connReceiver = null;


        /// <summary>
        /// OnCreate overwrites this before SetupWebview reads it, so the client and WebView start
        /// with the measured state rather than this default.
        /// </summary>
        bool _isOnline = true;

        #region Event Handlers
        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            SetContentView(Resource.Layout.DisabledActivity);
            webView = FindViewById<WebView>(Resource.Id.disabled_webView);


            //Check Connectivity
            var connMgr = (ConnectivityManager)GetSystemService(ConnectivityService);
            // ActiveNetworkInfo is null when no network is active, and the else branch counts that
            // as offline.
            var activeNetworkInfo = connMgr.ActiveNetworkInfo;
            if (activeNetworkInfo != null)
            {
                _isOnline = activeNetworkInfo.IsConnectedOrConnecting;

            }
            else
            {
                _isOnline = false;
            }

            // SetupWebview must run first because it creates the webViewClient the receiver is
            // given, and it attaches the finish and error handlers before LoadDisabledPage starts
            // the first load.
            SetupWebview();
            connReceiver = new ConnectivityReceiver(_isOnline, this, webViewClient);
           
            LoadDisabledPage();
        }

        protected override void OnDestroy()
		{
			base.OnDestroy();
            if (webViewClient != null)
            {
                // Detaching the handlers stops PageLoaded and PageError from running against a
                // WebView that is set to null below.
                webViewClient.PageFinished -= PageLoaded;
                webViewClient.ReceivedError -= PageError;
                webViewClient = null;
            }
            webView.SetWebViewClient(null);
            connReceiver = null;

			webView = null;
		}

		/// <summary>
		/// This is async void, so the catch below is the only place its failures are handled.
		/// CheckIfEnabled runs only after UpdateAppInfo has completed.
		/// </summary>
		protected async override void OnStart()
		{
			base.OnStart ();
            AppCore.Analytics.SendScreenView("Disabled");
            try
            {
                await UpdateAppInfo(this, CancellationToken.None);
                
                CheckIfEnabled();
            }
            catch (Exception e)
            {
                TraceLog.Error(TAG, "Exception updating AppInfo: {0} - {1}", e.GetType().Name, e.Message);
            }
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			if (connReceiver != null)
			{
				// Stays false when there is no active network.
				var isAvailable = false;
                var connMgr = (ConnectivityManager)GetSystemService(ConnectivityService);
                var activeNetworkInfo = connMgr.ActiveNetworkInfo;
                if (activeNetworkInfo != null)
                {
                    isAvailable = connMgr.ActiveNetworkInfo.IsConnectedOrConnecting;

                }

                // The state is re-read before the receiver registers, so a change that happened
                // while paused is not missed.
                connReceiver.SetNetworkAvailability(isAvailable);

				connReceiver.RegisterSelf(this);
			}

			webView.OnResume();
			webView.ResumeTimers();
		}

		protected override void OnPause ()
		{
			base.OnPause ();

			if (connReceiver != null)
			{
				// Pairs with RegisterSelf in OnResume, so the receiver is registered only while
				// the activity is in the foreground.
				connReceiver.UnregisterSelf(this);
			}

			webView.OnPause();
			webView.PauseTimers();
		}




		public override void OnBackPressed()
		{
			// Back moves through the WebView history first and leaves the activity only when there
			// is no earlier page.
			if (webView != null && webView.CanGoBack())
			{
				webView.GoBack();
				return;
			}

			base.OnBackPressed();
		}

		#endregion
		#region Private Methods
		void CheckIfEnabled()
		{
			if (AppCore.IsDisabled == false)
			{
				var appactivity = new Intent(this, typeof(MainActivity));
				// NoUserAction marks this switch as not started by the user.
				appactivity.AddFlags(ActivityFlags.NewTask | ActivityFlags.NoUserAction);
                StartActivity(appactivity);
				Finish();
			}
		}

        /// <summary>
        /// Grabs the appinfo and updates settings required on app info
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cancelToken"></param>
        public static async Task UpdateAppInfo(Context ctx, CancellationToken cancelToken = default(CancellationToken))
        {
            // If the refresh reports false, the tracker ID, cache and splash settings below stay
            // as they were.
            if (await AppInfoCache.UpdateAppInfo(false, cancelToken) == false)
            {
                return;
            }
            
            // Errors are logged and not rethrown, so OnStart still goes on to CheckIfEnabled.
            try
            {
                // Check if cache is enabled or not
                AppCore.Analytics.TrackerId = AppCore.CurrentAppInfo.GATrackingIDAndroid;
                CheckCacheDisabled();

                // Check if a splash screen has changed when multi-tenant
				if (AppCore.IsMulti)
				{
					CheckSplashChanged();
				}
			}
            catch (Exception e)
            {
                TraceLog.Unexpected(TAG, e, "UpdateAppInfo");
            }
        }

        static void CheckCacheDisabled()
        {
            // Preview apps keep their current caching state.
            if (AppCore.IsPreviewApp == true)
                return;

            if (AppCore.CurrentAppInfo.CacheEnabledAndroid == false)
            {
                Cache.Instance.DisableCaching();
            }
            else
            {
                // Enable the cache unless the user has opted out of caching
                bool cacheEnabled = PersistentLayer.Instance.GetBool("cache.user.enabled", true);
                // This only turns caching on; a user opt-out leaves the current cache state
                // unchanged.
                if (cacheEnabled)
                    Cache.Instance.EnableCaching();
            }
        }

		static void CheckSplashChanged()
		{
			var tenant = AppCore.TenantDB.CurrentTenant;
            if (tenant == null)
                return;

			// A blank or whitespace URL clears both stored splash keys.
			if (string.IsNullOrWhiteSpace(tenant.SplashUrl) == true)
			{
				// no URL, remove local splash screen - nothing to download
                PersistentLayer.Instance.Edit()
                .RemoveKey("current_splash_url")
                .RemoveKey("tenant_splash_Location")
                .Commit();
			}
			else
			{
                string fname = PersistentLayer.Instance.GetString("current_splash_url", null);
				// A download is scheduled only when the stored URL differs. A missing key returns
				// null, which differs from any non-blank URL, so the first run downloads.
				if (fname != tenant.SplashUrl)
				{
					AppCore.TenantDB.ScheduleDownloadSplash(tenant);
				}
			}

		}
		#endregion
		#region WebView Events

		void SetupWebview()
		{
            //Webview settings
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.UseWideViewPort = true;
            webView.Settings.SetGeolocationEnabled(false);
            webView.Settings.SetSupportZoom(true);
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.DisplayZoomControls = false;

            // The client is created with the online state measured in OnCreate.
            webViewClient = new InterceptingWebClient(_isOnline);
			webViewClient.PageFinished += PageLoaded;
			webViewClient.ReceivedError += PageError;
			
            webView.SetWebViewClient(webViewClient);
			webView.SetNetworkAvailable(_isOnline);

		}

        public void ConnectivityChanged(bool isAvailable)
        {
            _isOnline = isAvailable;
            
            if (webView != null)
            {
                // The WebView can already be null after OnDestroy, so the update is skipped then.
                webView.SetNetworkAvailable(isAvailable);
            }
        }

        private void LoadDisabledPage()
        {
            if (webView == null)
                return;

            var appInfo = AppCore.CurrentAppInfo;
            // For example, a relative value such as "disabled.html" is not an absolute URI, so the
            // bundled page is shown.
            if (string.IsNullOrWhiteSpace(appInfo.DisabledUri) ||
                System.Uri.IsWellFormedUriString(appInfo.DisabledUri, UriKind.Absolute) == false)
            {
                LoadAPKDisabledPage();
            }
            else
            {
                webView.LoadUrl(appInfo.DisabledUri);
            }
        }
        private void LoadAPKDisabledPage()
        {
            webView.LoadUrl(APK_DISABLED_PAGE);
        }
        void PageError(object sender, WebViewErrorEventArgs e)
        {
            // A failure on any other URL falls back to the asset page. A failure of the asset page
            // itself switches to inline HTML, which ends the chain without looping.
            if (e.FailingUrl != APK_DISABLED_PAGE)
            {
                LoadAPKDisabledPage();
            }
            else
            {
                webView.LoadData("<!DOCTYPE html><html><head><title>ERROR</title></head><body><h2>Disabled</h2>This app has been disabled. Please contact support for more information.<br/>There was an error loading the normal disabled message.</body></html>",
                                  "text/html",
                                  "utf-8");
            }
        }

        /// <summary>
        /// Runs on each finished page load. The handler is async void, so every exception is caught
        /// below.
        /// </summary>
        private async void PageLoaded(object sender, WebViewLoadedEventArgs e)
        {
            if (_isOnline == false)
            {
                // if offline, don't bother.
                return;
            }
            // A null or empty request list means there is nothing to store.
            if (e.CacheRequest == null || e.CacheRequest.Count == 0)
            {
                // nothing changed.
                return; 
            }
            try
            {
                TraceLog.Verbose(TAG, "Adding/Updating {0} cache entries", e.CacheRequest.Count);
                // After ConfigureAwait(false) the code may continue off the UI thread, and nothing
                // that follows touches UI objects.
                await Cache.Instance.ExecuteUpdates(e.CacheRequest, null).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                //ignore
            }
            catch (AggregateException )
            {
                // The individual inner exceptions are not logged, only that errors occurred.
                TraceLog.Error(TAG, "Errors occurred updating the cache");
            }
            catch (Exception ex)
            {
                TraceLog.Error(TAG, "Exception updating cache: {0} - {1}", ex.GetType().Name, ex.Message);
            }
        }
        #endregion
    }
}
