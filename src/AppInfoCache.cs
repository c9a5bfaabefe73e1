/*
 * Fetches the app's settings from the server and merges them into the locally saved settings.
 * UpdateAppInfo is the main path. It limits itself to one check an hour through a timestamp in
 * PersistentLayer, refreshes the current tenant for multi-tenant apps, and awaits the shared fetch
 * task from GetAppInfoAsync. It then copies the server's fields onto a copy of the current AppInfo
 * and saves that through AppCore. A fetch error meaning the server gave no usable answer
 * propagates, while any other error becomes a null result, which UpdateAppInfo treats as a
 * disabled app.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using Newtonsoft.Json;

using GaldaLin.TouchApp.Viewer.API;
using GaldaLin.TouchApp.Viewer.Utils;
using static GaldaLin.TouchApp.Viewer.Utils.ANExtensions;


namespace GaldaLin.TouchApp.Viewer
{
	public static class AppInfoCache
	{
		const string TAG = nameof(AppInfoCache);

		/// <summary>
		/// The fetch shared by concurrent callers of the parameterless GetAppInfoAsync, guarded by
		/// _lock. It is replaced once it has completed.
		/// </summary>
		static Task<AppInfo> _getTask = null;

		static readonly object _lock = new object ();

		/// <summary>
		/// Tries to get AppInfo from the server
		/// </summary>
		/// <returns>Default AppInfo from the server.</returns>
		public static Task<AppInfo> GetAppInfoAsync (string email, string appId)
		{
			// Blank values are rejected with ArgumentNullException before any work is queued.
			if (string.IsNullOrWhiteSpace (email))
				throw new ArgumentNullException (nameof (email));
			if (string.IsNullOrWhiteSpace (appId))
				throw new ArgumentNullException (nameof (appId));

			return Task.Run (() => GetAppInfoInternal (email, appId));
		}

		public static Task<AppInfo> GetAppInfoAsync ()
		{
			lock (_lock)
			{
				// A caller arriving while a fetch runs gets that same task instead of a second
				// request. A completed, faulted or cancelled task is replaced by a fresh fetch.
				if (_getTask == null || _getTask.IsCompleted)
				{
					// The ids come from the bundled settings and are read on the calling thread,
					// before the task starts.
					var curInfo = AppCore.BundleAppInfo;
					_getTask = Task.Run (() => GetAppInfoInternal (curInfo.MemberId, curInfo.AppId));
				}

				return _getTask;
			}
		}

		static AppInfo GetAppInfoInternal (string email, string appId)
		{
			try
			{
				AppInfo info = null;

				// Preview apps fetch by the given appId; other apps fetch without an id.
				if (AppCore.IsPreviewApp)
				{
					info = ANApi.FetchAppInfoSync(appId);
				}
				else
				{
					info = ANApi.FetchAppInfoSync();
				}

				if (info == null)
				{
					AppCore.Analytics.SendEvent("Debug Branch", TAG, "GetAppInfoInternal2_info == null");
					return null;
				}

				return info;
			}
			catch (Exception ex)
			{
				AppCore.Analytics.SendEvent("Debug Branch", TAG, "GetAppInfoInternal2_Got " + ex.Message + " when trying to return info.");

				// No answer or a 5xx is rethrown, so UpdateAppInfo keeps the old settings. Any
				// other failure, such as a 4xx, returns null, which UpdateAppInfo reads as a
				// disabled app.
				if (IsNoAnswer (ex))
				{
					throw;
				}

				return null;
			}
		}

		static AppInfo GetAppInfoInternal (int memberId, int appId)
		{
			using (var data = new Android.Webservice.Data ())
			{
				data.Url = AppCore.BuildInfoData.WebServiceAddress;

				try
				{
					var info = ANApi.FetchAppInfoSync();

					if (info == null)
					{
						AppCore.Analytics.SendEvent("Debug Branch", TAG, "GetAppInfoInternal2_info == null");
						return null;
					}

					return info;
				}
				catch (Exception ex)
				{
					AppCore.Analytics.SendEvent("Debug Branch", TAG, "GetAppInfoInternal2_Got " + ex.Message + " when trying to return info.");

					// Same split as the other overload: no answer or a 5xx propagates, and any
					// other failure becomes null.
					if (IsNoAnswer (ex))
					{
						throw;
					}

					return null;
				}
			}
		}

		// No answer, or a server error (5xx), is no sign that the app is disabled: the caller keeps what it has
		static bool IsNoAnswer (Exception ex) => !((ex as WebException)?.Response is HttpWebResponse response) || (int)response.StatusCode >= 500;

		public static void ResetAppInfoTimeout()
		{
			// Removing the stored time lets the next UpdateAppInfo call fetch at once instead of
			// waiting out the hour.
			PersistentLayer.Instance.Edit().RemoveKey ("next_appinfo_check").Commit ();
		}

		/// <summary>
		/// Update AppInfo if enough time has elapsed.
		/// </summary>
		/// <returns>The app info.</returns>
		/// <param name="forceUpdate">If set to <c>true</c> force update.</param>
		public static async Task<bool> UpdateAppInfo (bool forceUpdate, System.Threading.CancellationToken cancelToken = new System.Threading.CancellationToken())
		{
			// Preview apps never update here and always get false.
			if (AppCore.IsPreviewApp)
			{
				return false;
			}

			cancelToken.ThrowIfCancellationRequested ();

			var next = PersistentLayer.Instance.GetDateTime ("next_appinfo_check");
			// Unless forced, the call is skipped until the stored time passes: a check at 10:00
			// stores 11:00, so calls before 11:00 return false.
			if (!forceUpdate && next > DateTime.UtcNow)
			{
				return false;
			}

			TraceLog.Verbose (TAG, "Updating AppInfo");
			
			// The next-check time is stored before fetching, so a failed or cancelled update still
			// waits an hour unless ResetAppInfoTimeout clears it.
			next = DateTime.UtcNow.AddHours (1);
			PersistentLayer.Instance.Edit ().PutDateTime ("next_appinfo_check", next).Commit ();
			try
			{
				if (AppCore.IsMulti)
				{
					await AppCore.TenantDB.UpdateCurrentTenant ();
				}
			}
			catch (Exception ex)
			{
				TraceLog.Unexpected (TAG, ex, "UpdateTenantList failed in AppInfoCache.UpdateAppInfo");

				throw;
			}

			cancelToken.ThrowIfCancellationRequested ();

			// Joins any fetch already in flight. An exception from it leaves the saved settings
			// untouched.
			var info = await GetAppInfoAsync().ConfigureAwait (false);

			cancelToken.ThrowIfCancellationRequested ();

			try
			{
				TraceLog.Verbose(TAG, "Received app info: {0}", info);
				TraceLog.Verbose(TAG, $"Show Tour On Start: {info?.ShowTourOnStart} Show Walkthrough: {info?.ShowWalkThrough}");

				// Works on StreamCopy of the current settings, so only the fields set below are
				// overwritten.
				var bInfo = AppCore.CurrentAppInfo.StreamCopy();
				if (info == null)
				{
					// Info came back null. That generally means this app has been disabled.
					TraceLog.Warn(TAG, "Webservice returned null for AppInfo, assuming App is no longer active");

					// Clearing IsActive makes AppCoreBase.IsDisabled true for non-preview builds.
					bInfo.IsActive = false;
					bInfo.CanPreview = false;
				}
				else
				{
					
					bInfo.IsActive = info.IsActive;
					bInfo.CanPreview = info.CanPreview;
					bInfo.DisabledUri = info.DisabledUri;
					bInfo.EnableZoom = info.EnableZoom;
					bInfo.EnableZoomUI = info.EnableZoomUI;
					bInfo.Orientation = info.Orientation;
					bInfo.UserAgent = info.UserAgent;
					bInfo.FooterBaseUri = info.FooterBaseUri;
					bInfo.MultiTenantTitle = info.MultiTenantTitle;
					bInfo.EnableGATrackingIDAndroid = info.EnableGATrackingIDAndroid;
					bInfo.EnableGATrackingIDiOS = info.EnableGATrackingIDiOS;
					bInfo.GATrackingIDAndroid = info.GATrackingIDAndroid;
					bInfo.GATrackingIDiOS = info.GATrackingIDiOS;
					bInfo.CacheEnabledAndroid = info.CacheEnabledAndroid;
					bInfo.CacheEnablediOS = info.CacheEnablediOS;
					bInfo.ShareContent = info.ShareContent;
					bInfo.TenantHeaderAppAlias = info.TenantHeaderAppAlias;
					bInfo.MasterAppAlias = info.MasterAppAlias;
					bInfo.MessagesAlias = info.MessagesAlias;
					bInfo.WalkThroughAlias = info.WalkThroughAlias;
					bInfo.ShowWalkThrough = info.ShowWalkThrough;
					bInfo.ShowTourOnStart = info.ShowTourOnStart;
					bInfo.ChooseTenantAlias = info.ChooseTenantAlias;
					bInfo.ShareMessageAlias = info.ShareMessageAlias;
					bInfo.OpenInSafariApp = info.OpenInSafariApp;
					bInfo.WindowBehaviorExceptions = info.WindowBehaviorExceptions;
					bInfo.ShowChooseTenant = info.ShowChooseTenant;
					bInfo.ShowFavorites = info.ShowFavorites;
					bInfo.PersistentHeader = info.PersistentHeader;
					bInfo.FavoritesLabel = info.FavoritesLabel;
					bInfo.FavoritesTitle = info.FavoritesTitle;
					bInfo.FooterType = info.FooterType;
					bInfo.WebVersion = info.WebVersion;
		            bInfo.PushCategoryInfoLabel = info.PushCategoryInfoLabel;
					bInfo.ContactPopupText = info.ContactPopupText;
					bInfo.EnableWebKitWebView = info.EnableWebKitWebView;
					bInfo.EnableRate = info.EnableRate;
					bInfo.AndroidStoreUrl = info.AndroidStoreUrl;
					bInfo.AppleStoreUrl = info.AppleStoreUrl;
					// The start URL is replaced only by a non-blank, well-formed absolute URL that
					// differs from the saved one; otherwise the old one is kept.
					if (string.IsNullOrWhiteSpace(info.WebUrl) || !Uri.IsWellFormedUriString(info.WebUrl, UriKind.Absolute))
					{
						TraceLog.Error(TAG, "WebUrl '{0}' is invalid, not updating starting url", info.WebUrl);
					}
					else if (bInfo.WebUrl != info.WebUrl)
					{
						TraceLog.Info(TAG, $"Setting start url to {info.WebUrl}");
						bInfo.WebUrl = info.WebUrl;
					}
				}

				// Returns true only after the save task completes. Save errors are logged and
				// rethrown.
				await AppCore.SaveAppInfo (bInfo).ConfigureAwait (false);

				return true;
			}
			catch (Exception ex)
			{
				TraceLog.Unexpected (TAG, ex, "UpdateAppInfo");
				throw;
			}
		}

		public static Task<Android.Webservice.ApplicationView> GetAppViewAsync(string email, string appId)
		{
			return GetAppViewAsync(email, appId, System.Threading.CancellationToken.None);
		}

		public static Task<Android.Webservice.ApplicationView> GetAppViewAsync(string email, string appId, System.Threading.CancellationToken cancellationToken)
		{
			// An already cancelled token gives a cancelled task without starting any work.
			if (cancellationToken.IsCancellationRequested)
			{
				return TaskUtil.FromCanceled<Android.Webservice.ApplicationView>(cancellationToken);
			}

			Task<Android.Webservice.ApplicationView> t = null;
			try
			{
				// The token also goes to Task.Run, so cancelling before the delegate starts
				// cancels the task. Inside the delegate it is checked once more, before the web
				// service call.
				t = Task.Run(() =>
				{
					using (var data = new Android.Webservice.Data())
					{
						data.Url = AppCore.BuildInfoData.WebServiceAddress;

						cancellationToken.ThrowIfCancellationRequested();

						return data.InfoObj(email, appId);
					}
				}, cancellationToken);
			}
			catch (Exception)
			{
				throw;
			}

			return t;
		}
	}
}
