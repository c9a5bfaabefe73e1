/*
 * Runs the Settings screen. OnCreate finds each button, shows or hides it from the current app
 * configuration, and wires it to an analytics event plus an activity, dialog or share intent. The
 * cache section has its own cycle. The switch state is read from PersistentLayer under
 * "cache.user.enabled" in OnResume and written back in OnPause. Update and clear actions run
 * through Cache.Instance after a confirmation dialog, and each ends by recomputing the size text.
 * A size calculation starts only when none is pending, and the view fields nulled in OnDestroy let
 * pending async work notice the screen is gone and return early.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Webkit;
using Android.Graphics;

using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using Newtonsoft.Json;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// ConfigurationChanges covers orientation, so rotating the device keeps this instance instead
	/// of recreating it and rerunning OnCreate. ParentActivity gives the toolbar's up arrow its
	/// target.
	/// </summary>
	[Activity (Label = "Settings", ParentActivity=typeof(MainActivity), 
			ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation)]			
	public class SettingsActivity : AppCompatActivity
	{		
		const string TAG = "SettingsActivity";

		/// <summary>
		/// Holds the size calculation that is still running, if any, so RefreshCacheSize can skip
		/// starting another. It is read and written only under _lock.
		/// </summary>
		Task _calcCacheTask;

        // cache and update
        TextView _txtCacheSize;
        Button _btnUpdateCache;
        Button _btnUpdateApp;
        Button _btnShareApp;
        Button _btnClearCache;
		Button _btnMessages;
		Button _btnCategories;
        SwitchCompat _tglBtnCache;
        /// <summary>
        /// Guards _calcCacheTask between RefreshCacheSize and OnDestroy.
        /// </summary>
        readonly object _lock = new object ();

        // view
        global::Android.Support.V7.Widget.Toolbar _toolBar;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// The layout must be set before any FindViewById call below, or every lookup would
			// return null.
			SetContentView (Resource.Layout.Settings);

            _txtCacheSize = FindViewById<TextView> (Resource.Id.settings_txtCacheSize);
            _tglBtnCache = FindViewById<SwitchCompat> (Resource.Id.settings_tglBtnCache);
            _btnUpdateCache = FindViewById<Button> (Resource.Id.settings_btnUpdateCache);
            _btnUpdateApp = FindViewById<Button> (Resource.Id.settings_btnUpdateApp);
			_btnMessages = FindViewById<Button> (Resource.Id.settings_btnMessages);
            _btnClearCache = FindViewById<Button> (Resource.Id.settings_btnClearCache);
			_btnShareApp = FindViewById<Button> (Resource.Id.settings_btnShareApp);
            _toolBar = FindViewById<global::Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
            
            
            // The toolbar has to become the support action bar before SupportActionBar is non-null
            // and can be titled.
            SetSupportActionBar (_toolBar);
            SupportActionBar.Title = "SETTINGS";
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);

			//LOCK ACTIVITY TO DEVICE ORIENTATION
			switch (AppCore.CurrentAppInfo.Orientation) {
			// Any orientation value other than these two leaves RequestedOrientation at its
			// default, so the screen follows the device.
			case "landscape":
				RequestedOrientation = ScreenOrientation.Landscape;
				break;
			case "portrait":
				RequestedOrientation = ScreenOrientation.Portrait;
				break;
			}

			// listen for button changes
			_tglBtnCache.Click += CacheTogglePressed;
			_tglBtnCache.CheckedChange += CacheToggleChanged;
			_btnUpdateCache.Click += AskUpdateCache;
			_btnUpdateApp.Click += AskUpdateAllCache;
			_btnClearCache.Click += ClearCachePressed;        

			// Preview Switcher
			Button btnChoose = FindViewById<Button>(Resource.Id.settings_btnChoosePreview);
			// The preview chooser exists only in the preview build; other apps remove it from the
			// layout entirely.
			if (!AppCore.IsPreviewApp) {
				btnChoose.Visibility = ViewStates.Gone;
			} else {
				btnChoose.Click += (a, c) => {
					AppCore.Analytics.SendEvent("Settings", "Choose Preview");
					Intent intent = new Intent (this, typeof(ChoosePreviewActivity));
					// ClearTop reuses an existing ChoosePreviewActivity in the back stack and
					// drops the activities above it, instead of stacking a second copy.
					intent.AddFlags (ActivityFlags.ClearTop);
					this.StartActivity (intent);
				};
			}

			Button btnFavorites = FindViewById<Button>(Resource.Id.settings_btnChooseFav);
			// A blank or whitespace label from the app info falls back to the default text, and
			// the same pattern repeats for the other configurable buttons.
			btnFavorites.Text = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.FavoritesLabel) ? "Favorites" : AppCore.CurrentAppInfo.FavoritesLabel;
			btnFavorites.Click += (a, c) => {
				AppCore.Analytics.SendEvent ("Settings", "Favorites");		
				Intent intent = new Intent (this, typeof(FavoriteListActivity));
				intent.AddFlags (ActivityFlags.ClearTop);
				this.StartActivity (intent);
			};

			if (AppCore.CurrentAppInfo.ShowFavorites) {
				btnFavorites.Visibility = global::Android.Views.ViewStates.Visible;
			} else {
				btnFavorites.Visibility = global::Android.Views.ViewStates.Gone;
			}			

			Button btnTenant = FindViewById<Button>(Resource.Id.settings_btnChooseTenant);
			// The tenant chooser needs both a multi-tenant build and the app info flag; otherwise
			// it is removed from the layout.
			if (AppCore.IsMulti && AppCore.CurrentAppInfo.ShowChooseTenant) {
				btnTenant.Text = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.ChooseTenantAlias) ? "Choose Tenant" : AppCore.CurrentAppInfo.ChooseTenantAlias;
				btnTenant.Click += (a, c) => {
					AppCore.Analytics.SendEvent ("Settings", "Choose Tenant");					
					Intent intent = new Intent(this, typeof(ChooseTenantActivity));
					StartActivity(intent);
				};
			} else {
				btnTenant.Visibility = global::Android.Views.ViewStates.Gone;
			}

			_btnMessages.Text = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.MessagesAlias) ? "Messages" : AppCore.CurrentAppInfo.MessagesAlias;
			_btnMessages.Click += (a, c) => {
				// The event is named with the button's current text, so a custom MessagesAlias
				// shows up under that alias in analytics.
				AppCore.Analytics.SendEvent ("Settings", _btnMessages.Text);
				Intent intent = new Intent (this, typeof(PushLogListActivity));
				this.StartActivity (intent);
			};

			_btnShareApp.Text = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.ShareMessageAlias) ? "Share" : AppCore.CurrentAppInfo.ShareMessageAlias;
			_btnShareApp.Click += (a, c) => {
				string shareContent = AppCore.ShareContent;
				// OnResume also hides this button while ShareContent is null. This check covers
				// ShareContent becoming null between resume and the tap.
				if (shareContent == null)
				{
					TraceLog.Warn(TAG, "Share button pressed but no content available to share");
					Toast.MakeText(this, "Feature is disabled", ToastLength.Short).Show();
				}  
				else  
				{                
					AppCore.Analytics.SendEvent ("Settings", "AppShare");						
					Intent txtIntent = new Intent(global::Android.Content.Intent.ActionSend);		
					txtIntent.SetType("text/plain");
					txtIntent.PutExtra(global::Android.Content.Intent.ExtraText, shareContent);
					// Wrapping the send intent in a chooser makes Android list every app that
					// accepts plain text, rather than using a saved default.
					StartActivity(global::Android.Content.Intent.CreateChooser(txtIntent, "Share App"));   
				}
			};

			Button btnWalkthrough = FindViewById<Button>(Resource.Id.settings_btnWalkthrough);
			if (AppCore.CurrentAppInfo.ShowWalkThrough) {
				btnWalkthrough.Text = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.WalkThroughAlias) ? "Walkthrough" : AppCore.CurrentAppInfo.WalkThroughAlias;
				btnWalkthrough.Click += (a, c) => {
					AppCore.Analytics.SendEvent ("Settings", "Walkthrough");					
					Intent intent = new Intent (this, typeof(SingleTour));
                    this.StartActivity (intent);
                };
			} else {
				btnWalkthrough.Visibility = global::Android.Views.ViewStates.Gone;
			}

			// Push Categories button only visible for apps that support it.
			Button btnPushCategories = FindViewById<Button>(Resource.Id.settings_btnPushCategories);
			// Preview builds always show push categories, whatever the build info says.
			if (AppCore.BuildInfoData.HasCategory || AppCore.IsPreviewApp) {
				btnPushCategories.Click += (a, c) => {
                    AppCore.Analytics.SendEvent ("Settings", btnPushCategories.Text);                    
                    Intent intent = new Intent (this, typeof(PushCategoryListActivity));
					this.StartActivity (intent);
				};
			} else {
				btnPushCategories.Visibility = global::Android.Views.ViewStates.Gone;
			}

            Button btnAbout = FindViewById<Button>(Resource.Id.settings_btnAbout);
            btnAbout.Click += (a, c) => {
                AppCore.Analytics.SendEvent ("Settings", "About");                
                Dialog dialog = new Dialog (this);
                dialog.Window.RequestFeature (WindowFeatures.NoTitle);
                dialog.Window.SetFlags (WindowManagerFlags.BlurBehind, WindowManagerFlags.BlurBehind);
                dialog.SetContentView (Resource.Layout.BuildInfoV2);
                TextView welcome = dialog.FindViewById<TextView> (Resource.Id.txtPreviewWelcome);
                welcome.Visibility = ViewStates.Gone;
                // A tenant is shown only in multi-tenant builds with a current tenant. Otherwise
                // the dialog describes the app itself, using its package label and the bundled
                // icon.
                if (AppCore.IsMulti && AppCore.TenantDB.CurrentTenant != null) {
                    AppCore.Analytics.SendScreenView ("About");
                    Tenant tenant = AppCore.TenantDB.CurrentTenant;
                    Bitmap image = OpenImage (tenant);

                    // OpenImage returns null when the tenant has no settings or icon path, and
                    // BitmapFactory.DecodeFile returns null when the file cannot be decoded. Both
                    // cases fall back to the packaged drawable.
                    if (image != null)
                    {
                        dialog.FindViewById<ImageView>(Resource.Id.build_icon).SetImageBitmap(image);
                        image.Dispose ();
                    }
                    else
                    {
                        dialog.FindViewById<ImageView>(Resource.Id.build_icon).SetImageResource(Resource.Drawable.ouch_150);
                    }
                    
                    string versionNumber = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
                
                    dialog.FindViewById<TextView>(Resource.Id.tenant_name).Text = tenant.Name;
                    dialog.FindViewById<TextView>(Resource.Id.version_number).Text = string.Format ("Version {0}", versionNumber);
                    // The line joins the bundle's AppId with the tenant Id, e.g. "AppInfo: X (7)",
                    // so both identifiers are visible to the user.
                    dialog.FindViewById<TextView>(Resource.Id.app_id).Text = string.Format ("AppInfo: {0} ({1})", AppCore.BundleAppInfo.AppId, tenant.Id); 
                    dialog.Show ();
                } else {
                    ApplicationInfo info = PackageManager.GetApplicationInfo (PackageName, 0);
                    string appName = PackageManager.GetApplicationLabel (info);
                    string versionNumber = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
                    
                    dialog.FindViewById<ImageView>(Resource.Id.build_icon).SetImageResource(Resource.Drawable.ouch_150);
                    dialog.FindViewById<TextView>(Resource.Id.tenant_name).Text = appName;
                    dialog.FindViewById<TextView>(Resource.Id.version_number).Text = string.Format ("Version {0}", versionNumber);
                    dialog.FindViewById<TextView>(Resource.Id.app_id).Text = string.Format ("App Info: {0}", AppCore.CurrentAppInfo.AppId); 
                    dialog.Show ();
                }
            };

			Button btnRate = FindViewById<Button>(Resource.Id.settings_btnRate);
			// The button is hidden for private builds or when rating is off, but its click handler
			// is still attached below.
			if (AppCore.BuildInfoData.IsPrivate || !AppCore.CurrentAppInfo.EnableRate) {
				btnRate.Visibility = ViewStates.Gone;
			}
			btnRate.Click += (a, c) => {
                AppCore.Analytics.SendEvent ("Settings", "Rate");                  
                global::Android.Net.Uri uri;
				// The preview build links to a fixed store listing, while other apps use the store
				// URL from their app info.
				if (AppCore.IsPreviewApp) {
                    uri = global::Android.Net.Uri.Parse ("https://play.google.com/store/apps/details?id=com.example.preview");
                } else {
                    uri = global::Android.Net.Uri.Parse (AppCore.CurrentAppInfo.AndroidStoreUrl);
				}

				Intent intent = new Intent (Intent.ActionView, uri);
                // NewDocument with MultipleTask opens the store page as its own task, and
                // NoHistory keeps it out of the back stack once the user leaves it.
                intent.AddFlags (ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);
                
				try {
					StartActivity (intent);
				} catch (ActivityNotFoundException e) {
					TraceLog.Unexpected (TAG, e, "rateApp");
				}
			};            

			Button btnLegacyHomePage = FindViewById<Button> (Resource.Id.settings_btnLegacyHomePage);
			btnLegacyHomePage.Visibility = ViewStates.Gone;            
			FindViewById<Button> (Resource.Id.settings_btnVideo).Click += (a, c) => StartActivity (typeof(VideoViewActivity));
		}

        private Bitmap OpenImage(Tenant tenant)
        {
            // Tenant settings are looked up by tenant Id, and the icon is read from the file path
            // they store.
            TenantSettings set = AppCore.TenantDB.FindSettings(tenant.Id);
            if (set == null || set.IconFileLoc == null)
                return null;

            return BitmapFactory.DecodeFile(set.IconFileLoc);
        }

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			// Nulling the view fields tells any size calculation still awaiting Cache.Instance to
			// stop before it touches the text view (see CalculateCacheSize).
			_txtCacheSize = null;
			_btnClearCache = null;
			_btnUpdateApp = null;
			_btnUpdateCache = null;
			_tglBtnCache = null;
			_btnShareApp = null;
			_btnMessages = null;

			// The lock keeps this reset from interleaving with RefreshCacheSize's
			// check-and-assign.
			lock (_lock)
                _calcCacheTask = null;
        }
        
        protected override void OnStart ()
		{
			base.OnStart ();
			AppCore.Analytics.SendScreenView ("Settings");

			// A disabled app is redirected and this activity finishes, so there is no point
			// measuring the cache.
			if (HandleDisabled ())
				return;

			RefreshCacheSize ();
		}

		protected override void OnResume ()
		{
            base.OnResume ();            
            // Skips setup when the activity is already finishing, for example after HandleDisabled
            // called Finish in OnStart.
            if (IsFinishing)
                return;              
						
			// The switch defaults to on when the preference has never been saved. Setting Checked
			// fires CheckedChange, which also enables or disables the cache buttons.
			bool cacheEnabled = PersistentLayer.Instance.GetBool ("cache.user.enabled", true);
			EnableCacheButtonUI(cacheEnabled);
			_tglBtnCache.Checked = cacheEnabled;

			if (AppCore.ShareContent == null)
				_btnShareApp.Visibility = ViewStates.Gone;
			else
				_btnShareApp.Visibility = ViewStates.Visible;
            
            bool show = true;
            // Preview builds always show the cache section, and other apps show it only when their
            // app info enables caching on Android.
            if (!AppCore.IsPreviewApp)
                show = AppCore.CurrentAppInfo.CacheEnabledAndroid;
            ShowCacheButtonUI (show);
        }

		protected override void OnPause ()
		{
			base.OnPause();
			// The switch state is saved on every pause, so the next OnResume restores what the
			// user last saw.
			PersistentLayer.Instance.Edit().PutBool("cache.user.enabled", _tglBtnCache.Checked).Commit();
		}

		void CacheTogglePressed (object sender, EventArgs args)
        {
            AppCore.Analytics.SendEvent ("Settings", "Cache Toggled");
            // Checked here is already the new state. Turning the switch on enables caching right
            // away, unless a non-preview app has caching off for Android; then it returns without
            // calling EnableCaching and the switch stays checked.
            if (_tglBtnCache.Checked) {
                if (!AppCore.IsPreviewApp && !AppCore.CurrentAppInfo.CacheEnabledAndroid)
                    return;

                Cache.Instance.EnableCaching ();
                return;
            }
            
            // Turning off is not applied yet: the switch is flipped back on, and only the Yes
            // button sets it off, disables caching and refreshes the size. No leaves it on.
            _tglBtnCache.Checked = true;
            new AlertDialog.Builder (this)
                    .SetMessage ("Disable offline viewing and clear associated files?")
                    .SetPositiveButton (global::Android.Resource.String.Yes, delegate (object s, DialogClickEventArgs e) {
				_tglBtnCache.Checked = false;
                Cache.Instance.DisableCaching ();
                RefreshCacheSize ();
            })
                    .SetNegativeButton (global::Android.Resource.String.No, delegate (object s, DialogClickEventArgs e) {
                // don't need to do anything.
            })
                    .Show ();            
        }

        void CacheToggleChanged (object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            EnableCacheButtonUI (e.IsChecked);
        }
        
		void AskUpdateCache (object sender, EventArgs args)
        {
            AppCore.Analytics.SendEvent ("Settings", "Update Cache");
            // Any() decides whether to prompt at all. The full list is then built on the thread
            // pool while the dialog is open, so Yes hands UpdateCache work that has already
            // started.
            IEnumerable<CacheUpdateRequest> updateEnumeration = Cache.Instance.GetNeededCacheUpdates (true);
            var hasUpdate = updateEnumeration.Any ();
            Task<List<CacheUpdateRequest>> updateRequests = 
				Task.Run<List<CacheUpdateRequest>>(() => updateEnumeration.ToList());
            if (hasUpdate) {
                new AlertDialog.Builder (this)
                    .SetMessage ("Update Cache now?")
                    .SetPositiveButton (global::Android.Resource.String.Yes, delegate (object s, DialogClickEventArgs e) {
                        UpdateCache (updateRequests, "Cache");
                    })
                    .SetNegativeButton (global::Android.Resource.String.No, delegate (object s, DialogClickEventArgs e) {
                })
                .Show ();
            } else {
                // With no needed updates, no dialog is shown and no task is awaited.
                Toast.MakeText (this, "Cache Is Up To Date.", ToastLength.Short).Show ();
            }
        }

        void AskUpdateAllCache (object sender, EventArgs args)
        {
            AppCore.Analytics.SendEvent ("Settings", "Update App");
			// This takes every cache update, not just the needed ones, and always asks for
			// confirmation even when the list turns out empty.
			IEnumerable<CacheUpdateRequest> updateEnumeration = Cache.Instance.GetAllCacheUpdates ();
			Task<List<CacheUpdateRequest>> updateRequests = 
				Task.Run<List<CacheUpdateRequest>>(() => updateEnumeration.ToList());
            new AlertDialog.Builder (this)
                    .SetMessage ("Refresh App now?")
                    .SetPositiveButton (global::Android.Resource.String.Yes, delegate (object s, DialogClickEventArgs e) {
				        DoUpdateApp(updateRequests);
                    })
                    .SetNegativeButton (global::Android.Resource.String.No, delegate (object s, DialogClickEventArgs e) {
                // don't need to do anything.
            })
                    .Show ();
        }

		async void DoUpdateApp (Task<List<CacheUpdateRequest>> updateRequests)
		{
            // update cache as well
            UpdateCache (updateRequests, "App");

            // update app info here.
            try {
				// The app info timeout is reset before the forced update is awaited. Any failure
				// in either call is logged rather than propagated, because nothing awaits this
				// async void method.
				AppInfoCache.ResetAppInfoTimeout();
                await AppInfoCache.UpdateAppInfo(true);
            } catch (Exception e) {
                TraceLog.Unexpected (TAG, e, "DoUpdateApp");
            }
        }

        void ClearCachePressed (object sender, EventArgs args)
        {
            AppCore.Analytics.SendEvent ("Settings", "Cache Cleared");

            new AlertDialog.Builder (this)
				.SetMessage ("Clear Cache now?")
                .SetPositiveButton (global::Android.Resource.String.Yes, delegate (object s, DialogClickEventArgs e) {
                // After Clear, the size shown drops and, outside the preview build, the bundled
                // assets are reloaded into the cache before the assets file is rewritten.
                Cache.Instance.Clear ();
                RefreshCacheSize ();
                // get any essential assets from cache.
				if (!AppCore.IsPreviewApp)
					Cache.Instance.LoadAssets(Cache.BundleAssets());
                Cache.Instance.UpdateAssetsFile ();

                ClearWebViewCache ();
            })
				.SetNegativeButton (global::Android.Resource.String.No, delegate (object s, DialogClickEventArgs e) {
				// don't need to do anything.
			})
				.Show ();
		}
        
        /// <summary>
        /// Updates the cache.
        /// </summary>
        /// <param name="update">Name of what is refreshed, shown in the progress message.</param>
		async void UpdateCache (Task<List<CacheUpdateRequest>> updateRequests, string update = null)
        {
			// A null task falls back to computing the needed updates in the background, matching
			// what AskUpdateCache would have produced.
			if (updateRequests == null) // safe fall back.
				updateRequests = Task.Run<List<CacheUpdateRequest>> (() => Cache.Instance.GetNeededCacheUpdates (true).ToList());

			string msg = String.Format ("Refreshing {0}...", update);
            ProgressDialog dialog = new ProgressDialog (this);
            dialog.SetProgressStyle (ProgressDialogStyle.Horizontal);
            dialog.SetMessage (msg);
            dialog.Progress = 0;

			// Cancelling or dismissing the dialog cancels the token, which stops ExecuteUpdates if
			// the list has already arrived, or skips it entirely if the user backs out while the
			// list is still loading.
			using (CancellationTokenSource cts = new CancellationTokenSource()) {
				dialog.SetCancelable(true);
				EventHandler cancelFunc = (o, e) => { cts.Cancel (); };
				dialog.CancelEvent += cancelFunc;
                dialog.DismissEvent += cancelFunc;

				dialog.Show ();

				List<CacheUpdateRequest> requestList = await updateRequests;
				// Max is known only once the list arrives, so the bar reads 0 of its default
				// maximum until then. An empty list sets Max to 0.
				dialog.Max = requestList.Count;

				if (!cts.IsCancellationRequested) {
                    // Progress<T> is created here, on the UI thread after the await, so its
                    // callback runs on that thread and can update the dialog directly.
                    Progress<ProgressStatus> progress = new Progress<ProgressStatus> ((s) => {
                        if (dialog != null)
                            dialog.Progress = s.Current;
                    });
                    try
                    {
                        await Cache.Instance.ExecuteUpdates(requestList, cts.Token, progress);                    
                    }
                    catch (OperationCanceledException)
                    {}
                    catch (Exception)
                    {
                        TraceLog.Error(TAG, "Exceptions updating cache");
                    }                    
				}

				// The handlers must be removed before the token source is disposed. The Dismiss
				// call below raises DismissEvent, and calling Cancel on a disposed
				// CancellationTokenSource throws ObjectDisposedException.
				dialog.CancelEvent -= cancelFunc;
                dialog.DismissEvent -= cancelFunc;
            }

			dialog.Dismiss ();
            // The stored flag is set after every update attempt, whether it finished, failed or
            // was cancelled, and the WebView cache is cleared as well.
            PersistentLayer.Instance.Edit ().PutBool ("KEY_WEBVIEW_REFRESH", true).Commit ();
            RefreshCacheSize ();
            ClearWebViewCache ();
        }			

        

		bool HandleDisabled ()
		{
			// On a disabled app this opens DisabledAppActivity, returns Canceled to the caller and
			// finishes this screen. Returning true tells OnStart to stop.
			if (AppCore.IsDisabled) {
				Intent intent = new Intent (this, typeof(DisabledAppActivity));
				// NoUserAction suppresses the user-leave-hint callback on this activity while the
				// new one is launched.
				intent.AddFlags (ActivityFlags.NoUserAction);
				StartActivity (intent);

				SetResult (Result.Canceled);
				Finish ();

				return true;
			}
			return false;
		}

		private void EnableCacheButtonUI (bool enable)
		{
			_btnUpdateCache.Enabled = enable;
			_btnUpdateApp.Enabled = enable;
			_btnClearCache.Enabled = enable;
			// The buttons are greyed out as well as disabled, so their state is visible.
			global::Android.Graphics.Color color = (enable) ? global::Android.Graphics.Color.Black : global::Android.Graphics.Color.Gray;
			_btnUpdateCache.SetTextColor(color);
			_btnUpdateApp.SetTextColor(color);
			_btnClearCache.SetTextColor(color);
		}

		private void ShowCacheButtonUI (bool show)
		{
			ViewStates viewState = (show) ? ViewStates.Visible : ViewStates.Gone;
			_tglBtnCache.Visibility = viewState;
			_btnUpdateCache.Visibility = viewState;
			_btnUpdateApp.Visibility = viewState;
			_btnClearCache.Visibility = viewState;
            _txtCacheSize.Visibility = viewState;
            // The two relative layouts are toggled with the controls so the cache section
            // disappears as a whole, not just its buttons.
            RelativeLayout rl1 = FindViewById<RelativeLayout> (Resource.Id.settings_relLay2);
            RelativeLayout rl2 = FindViewById<RelativeLayout> (Resource.Id.settings_relLay5);
            rl1.Visibility = viewState;
            rl2.Visibility = viewState;
        }
		
        private void ClearWebViewCache ()
        {
            AppCore.Analytics.SendEvent ("Settings", "Cache Cleared");
            // A temporary WebView is created only for ClearCache(true), which also clears disk
            // files. It is then destroyed and disposed so it does not outlive this call.
            WebView wv = new WebView (this);
            wv.ClearCache (true);
            wv.Destroy ();
            wv.Dispose ();
        }

        void RefreshCacheSize ()
        {
            // After OnDestroy the text view is null and there is nothing to update.
            if (_txtCacheSize == null)
                return;            

            lock (_lock) {
                // A new calculation starts only when none exists or the last one finished, so
                // repeated calls while one is running are ignored, not queued.
                if (_calcCacheTask == null || _calcCacheTask.IsCompleted)
                    _calcCacheTask = CalculateCacheSize ();
            }
        }
        
        async Task CalculateCacheSize ()
        {
            if (_txtCacheSize == null)
                return;   
        
            // "-" is shown as a placeholder while the size is being computed.
            _txtCacheSize.Text = "-";
            try {
                long cacheSizeBytes = await Cache.Instance.GetCacheSizeAsync ();
				// OnDestroy may have run during the await. A null field means the screen is gone,
				// so the result is dropped.
				if (_txtCacheSize == null)
					return;

                string cacheSize = "0KB";

                // Sizes are shown in KB, and from 1000 KB in MB, with two decimals. For example,
                // 512000 bytes is 500 KB and shows "500.00KB", and 1048576 bytes is 1024 KB, which
                // is at least 1000, and shows "1.00MB". The numbers use the current culture's
                // decimal separator.
                if (cacheSizeBytes != 0) {
                    double cacheInKB = cacheSizeBytes / 1024.0;
                    if (cacheInKB >= 1000) {
                        cacheSize = String.Format ("{0:F2}MB", cacheInKB / 1024.0);
                    } else {
                        cacheSize = String.Format ("{0:F2}KB", cacheInKB);
                    }
                }
                _txtCacheSize.Text = cacheSize;
            } catch (Exception e) {
                // Only the exception type name is logged, and the text stays at "-".
                TraceLog.Error (TAG, "Exception Calculating cache size: {0}", e.GetType().Name);
            }            
        }
    }
}
