/*
 * Hosts the app's main web view and a footer web view. It loads the page an intent asks for, a
 * favorite or the home page, and shows error, no-connection and location prompts as fragments in
 * one container. OnCreate reads the network state first because the web clients and the
 * connectivity receiver are built from it. The receiver listens only between OnResume and OnPause
 * and reports changes through ConnectivityChanged. OnStart refreshes the app settings when online
 * and leaves for the disabled screen when the app is disabled.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// SingleTask sends a new launch to OnNewIntent instead of starting a second instance. The
	/// listed configuration changes let rotation and keyboard changes happen without recreating the
	/// activity and reloading its pages.
	/// </summary>
	[Activity(LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden, HardwareAccelerated = true)]
	public class MainActivity : AppCompatActivity, IConnectivityListener
	{
		const string TAG = nameof(MainActivity);

		WebView webView;
		WebView footerView;
		InterceptingWebClient webViewClient;
		FooterWebViewClient footerClient;
		ConnectivityReceiver connReceiver;

		bool _isOnline = true;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Main);
			SetSupportActionBar(FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar));
			webView = FindViewById<WebView>(Resource.Id.main_webView);
			footerView = FindViewById<WebView>(Resource.Id.footer_webView);

			//Check Connectivity
			var activeNetworkInfo = ((ConnectivityManager)GetSystemService(ConnectivityService)).ActiveNetworkInfo;
			_isOnline = activeNetworkInfo != null && activeNetworkInfo.IsConnectedOrConnecting;

			var appInfo = AppCore.CurrentAppInfo;
			switch (appInfo.Orientation)
			{
				case "landscape":
					RequestedOrientation = ScreenOrientation.Landscape;
					break;
				case "portrait":
					RequestedOrientation = ScreenOrientation.Portrait;
					break;
			}

			// This must run before the receiver is built, because it creates the two web clients
			// the receiver is given.
			SetupWebviews(appInfo);
			connReceiver = new ConnectivityReceiver(_isOnline, this, webViewClient, footerClient);

			var footerUrl = AppCore.Instance.GetFixedFooterUrl(appInfo.FooterBaseUri);
			if (footerUrl == null)
			{
				footerView.Visibility = ViewStates.Gone;
			}
			else
			{
				footerView.LoadUrl(footerUrl);
			}

			HandleIntent(Intent);

			Push.FcmAzure.RegisterAzureAsync(this);

			// The tour opens only when the app asks for it and the tour_shown preference is still
			// false or missing.
			if (appInfo.ShowTourOnStart && !PersistentLayer.Instance.GetBool("tour_shown", false))
			{
				StartActivity(new Intent(this, typeof(SingleTour)));
			}
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			// The new intent is stored as the activity's intent, so later reads of Intent see this
			// one and not the launching one.
			Intent = intent;
			HandleIntent(intent);
		}

		protected async override void OnStart()
		{
			base.OnStart();
			AppCore.Analytics.SendScreenView("Main");
			try
			{
				// An exception from the update is only logged, so the disabled check below still
				// runs.
				if (_isOnline)
					await DisabledAppActivity.UpdateAppInfo(this);
			}
			catch (Exception e)
			{
				TraceLog.Error(TAG, "Exception updating AppInfo: {0} - {1}", e.GetType().Name, e.Message);
			}

			if (AppCore.IsDisabled)
			{
				var intent = new Intent(this, typeof(DisabledAppActivity));
				// NewTask with ClearTask empties the task, so Back cannot return to this activity,
				// which also finishes itself.
				intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
				StartActivity(intent);
				Finish();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			var activeNetworkInfo = ((ConnectivityManager)GetSystemService(ConnectivityService)).ActiveNetworkInfo;
			// The receiver is unregistered while paused, so the current state is pushed to it
			// before it starts listening again.
			connReceiver.SetNetworkAvailability(activeNetworkInfo != null && activeNetworkInfo.IsConnectedOrConnecting);
			connReceiver.RegisterSelf(this);

			webView.OnResume();
			webView.ResumeTimers();

			// The refresh flag is one-shot: it is removed before the reload so that it fires only
			// once.
			if (PersistentLayer.Instance.GetBool("KEY_WEBVIEW_REFRESH", false))
			{
				PersistentLayer.Instance.Edit().RemoveKey("KEY_WEBVIEW_REFRESH").Commit();
				ReloadPage();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			connReceiver.UnregisterSelf(this);
			webView.OnPause();
			webView.PauseTimers();
		}

		public override void OnBackPressed()
		{
			if (webView.CanGoBack())
			{
				webView.GoBack();
				return;
			}

			base.OnBackPressed();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.main_menu, menu);
			menu.FindItem(Resource.Id.menuitem_addFavorite).SetVisible(AppCore.CurrentAppInfo.ShowFavorites);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Resource.Id.menuitem_settings)
			{
				StartActivity(new Intent(this, typeof(SettingsActivity)));
			}
			else if (item.ItemId == Resource.Id.menuitem_addFavorite)
			{
				AddFavorite();
			}

			return base.OnOptionsItemSelected(item);
		}

		public void LoadUrl(string url)
		{
			webView.LoadUrl(url);
		}

		public void LoadHomePage()
		{
			var tenant = AppCore.IsMulti ? AppCore.TenantDB.CurrentTenant : null;
			LoadUrl(tenant != null ? tenant.Url : AppCore.CurrentAppInfo.WebUrl);
		}

		public void ReloadPage()
		{
			webView.Reload();
		}

		public void RemoveFragment(Fragment fragment)
		{
			FragmentManager.BeginTransaction().Remove(fragment).Commit();
		}

		/// <summary>
		/// This is the listener callback from the connectivity receiver. PageLoaded and PageError
		/// read the stored flag.
		/// </summary>
		public void ConnectivityChanged(bool isAvailable)
		{
			_isOnline = isAvailable;
			webView.SetNetworkAvailable(isAvailable);
			footerView.SetNetworkAvailable(isAvailable);
		}

		/// <summary>
		/// Picks one page in this order: a non-external url extra, then the favorite named by the
		/// FavId extra (id 0 when absent), then the home page. The home page loads only when
		/// nothing is loaded yet, so a repeated intent without extras keeps the current page.
		/// </summary>
		void HandleIntent(Intent intent)
		{
			var url = intent.GetStringExtra("url");
			var external = url != null && intent.GetBooleanExtra("exturl", false);
			var favorite = AppCore.FavoriteDB.FindFavorite(intent.GetIntExtra("FavId", 0));
			if (url != null && !external)
			{
				LoadUrl(url);
			}
			else if (favorite != null)
			{
				LoadUrl(favorite.Url);
			}
			else if (webView.Url == null)
			{
				LoadHomePage();
			}

			// An external URL opens in WebBrowserActivity. With url=x and exturl=true, the main
			// view instead loads a favorite or, if it is still empty, the home page.
			if (external)
			{
				var browser = new Intent(this, typeof(WebBrowserActivity));
				browser.PutExtra("url", url);
				StartActivity(browser);
			}
		}

		void AddFavorite()
		{
			AppCore.Analytics.SendEvent("Favorites", "Add Favorite", null);
			// Duplicates are matched by URL among saved pages only, not among shared apps.
			if (AppCore.FavoriteDB.IsExists(webView.Url))
			{
				Toast.MakeText(this, "Already in Favorites", ToastLength.Short).Show();
				return;
			}

			int? tenantId = null;
			if (AppCore.IsMulti)
			{
				// Single-tenant apps store a null tenant. In multi-tenant mode, a missing current
				// tenant is stored as 0.
				tenantId = AppCore.TenantDB.CurrentTenant?.Id ?? 0;
			}

			AppCore.FavoriteDB.AddFavorite(new Favorite { Name = webView.Title, Url = webView.Url, AppId = AppCore.CurrentAppInfo.AppId, TenantId = tenantId });
			Toast.MakeText(this, "Added to Favorites", ToastLength.Short).Show();
		}

		void ShowFragment(Fragment fragment)
		{
			FragmentManager.BeginTransaction().Replace(Resource.Id.main_fragmentContainer, fragment).Commit();
		}

		#region WebView Events

		/// <summary>
		/// Zoom, zoom controls and the user agent follow the app settings, and a blank user agent
		/// keeps the web view's own. Both clients start from the online state read in OnCreate, and
		/// the footer client also feeds PageLoaded.
		/// </summary>
		void SetupWebviews(AppInfo appInfo)
		{
			//Webview settings
			webView.Settings.JavaScriptEnabled = true;
			webView.Settings.UseWideViewPort = true;
			webView.Settings.SetGeolocationEnabled(true);
			webView.Settings.SetSupportZoom(appInfo.EnableZoom);
			webView.Settings.BuiltInZoomControls = appInfo.EnableZoom;
			webView.Settings.DisplayZoomControls = appInfo.EnableZoomUI;
			if (!string.IsNullOrWhiteSpace(appInfo.UserAgent))
			{
				webView.Settings.UserAgentString = appInfo.UserAgent;
			}

			webViewClient = new InterceptingWebClient(_isOnline);
			webViewClient.PageStarted += PageStarted;
			webViewClient.PageFinished += PageLoaded;
			webViewClient.ReceivedError += PageError;
			webViewClient.PageSSLError += PageSSLError;
			webViewClient.ConnectionNeeded += ConnectionNeeded;
			webView.SetWebViewClient(webViewClient);
			webView.SetWebChromeClient(new GeoLocChromeClient(this));
			webView.SetNetworkAvailable(_isOnline);

			footerView.Settings.JavaScriptEnabled = true;
			footerClient = new FooterWebViewClient(this) { IsConnected = _isOnline };
			footerClient.PageFinished += PageLoaded;
			footerView.SetWebViewClient(footerClient);
			footerView.SetNetworkAvailable(_isOnline);
		}

		void PageStarted(object sender, WebViewPageStartedEventArgs e)
		{
			// A new page load removes whatever prompt fragment is showing, so an old error does
			// not stay over the new page.
			var prompt = FragmentManager.FindFragmentById(Resource.Id.main_fragmentContainer);
			if (prompt != null)
			{
				RemoveFragment(prompt);
			}
		}

		void PageError(object sender, WebViewErrorEventArgs e)
		{
			var prompt = ErrorPromptFragment.NewInstance();
			prompt.SetupForWebViewError(e, _isOnline);
			ShowFragment(prompt);
		}

		void PageSSLError(object sender, WebViewPageSSLErrorEventArgs e)
		{
			var prompt = ErrorPromptFragment.NewInstance();
			prompt.SetupForSSLError(e);
			ShowFragment(prompt);
		}

		void ConnectionNeeded(object sender, WebViewUrlEventArgs e)
		{
			var prompt = ErrorPromptFragment.NewInstance();
			prompt.SetArgumentValues(ErrorPromptType.NoConnection, GetString(Resource.String.viewer_error_noconn_prompt));
			ShowFragment(prompt);
		}

		/// <summary>
		/// Runs the cache updates collected by a page load, but only when online and the list is
		/// not empty. The catch is needed because no caller awaits this async void handler. After
		/// ConfigureAwait(false) the rest may run off the UI thread, so it only logs.
		/// </summary>
		async void PageLoaded(object sender, WebViewLoadedEventArgs e)
		{
			if (!_isOnline || e.CacheRequest == null || e.CacheRequest.Count == 0)
			{
				return;
			}
			try
			{
				await Cache.Instance.ExecuteUpdates(e.CacheRequest, null).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				TraceLog.Error(TAG, "Exception updating cache: {0} - {1}", ex.GetType().Name, ex.Message);
			}
		}

		class GeoLocChromeClient : WebChromeClient
		{
			readonly MainActivity activity;

			public GeoLocChromeClient(MainActivity activity)
			{
				this.activity = activity;
			}

			/// <summary>
			/// The prompt fragment receives the callback and is left to grant or deny the origin.
			/// </summary>
			public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
			{
				activity.ShowFragment(GeoLocPromptFragment.NewInstance(origin, callback));
			}
		}

		#endregion
	}
}
