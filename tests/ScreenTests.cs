/*
 * Drives each screen through the simulated phone as a user would: settings and the offline cache,
 * sharing and rating, favorites, disabled apps, preview and multi-tenant builds, photo capture,
 * the walkthrough, an offline start and the video. Launch restarts the app from the launcher with
 * the app info check due, so every start reads the current server data. Changes to server data or
 * to the build are made through Backend.Edit and Backend.AsBuild, which take the change and the
 * steps to run under it, and the tests nest them to combine changes. Dispose relaunches after
 * every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using GaldaLin.TouchApp.Viewer;
using GaldaLin.TouchApp.Viewer.Android;
using GaldaLin.TouchApp.Viewer.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TouchApp.Tests
{
	// Each screen's jobs as a user does them on the phone; every test leaves the normal build on its main screen.
	[Collection ("app")]
	public class ScreenTests : IDisposable
	{
		readonly TestEnv env;

		public ScreenTests (TestEnv env)
		{
			this.env = env;
		}

		/// <summary>
		/// xUnit builds a new instance for each test and disposes it afterwards, so this relaunch
		/// runs after every test, failed ones included.
		/// </summary>
		public void Dispose () => Launch ();

		string Do (string command) => env.Phone.Do (command);

		/// <summary>
		/// For example, Site ("normal/about.html") gives BaseUrl + "sites/normal/about.html".
		/// </summary>
		string Site (string page) => env.Server.BaseUrl + "sites/" + page;

		/// <summary>
		/// First throws if no app in the data has the id, so a wrong id fails the edit instead of
		/// changing nothing.
		/// </summary>
		static JObject App (JObject data, int id) => (JObject)data["apps"].First (a => (int)a["id"] == id);

		// The app started afresh from the launcher (tour already seen) when its hourly app info check is due.
		string Launch ()
		{
			AppInfoCache.ResetAppInfoTimeout ();
			PersistentLayer.Instance.Edit ().PutBool ("tour_shown", true).Commit ();
			env.Phone.Launch (typeof (MainActivity).Assembly);
			// ClearTask starts the launcher over an empty back stack, so earlier screens cannot
			// reappear on Back.
			env.Phone.RunOnUi (() => Application.Context.StartActivity (new Intent (Application.Context, typeof (LauncherActivity)).AddFlags (ActivityFlags.NewTask | ActivityFlags.ClearTask)));
			return Do ("");
		}

		string Settings ()
		{
			Launch ();
			return Do ("menu Settings");
		}

		[Fact]
		public async Task SettingsShowTheCacheSizeAndUpdateClearOrTurnOffTheCache ()
		{
			// Emptied first, so the size shown must come from what this launch cached.
			Cache.Instance.Clear ();
			// The pattern requires a non-zero leading digit, so "0KB" fails.
			Assert.Matches ("settings_txtCacheSize TextView \"[1-9][0-9.]*KB\"", Settings ());
			Assert.Contains ("toast: Cache Is Up To Date.", Do ("tap settings_btnUpdateCache"));

			Assert.Contains ("dialog: Disable offline viewing and clear associated files?", Do ("tap settings_tglBtnCache"));
			var screen = Do ("dialog Yes");
			Assert.Contains ("settings_tglBtnCache SwitchCompat [ ] \"Offline Viewing\"", screen);
			Assert.Contains ("settings_txtCacheSize TextView \"0KB\"", screen);
			Assert.Contains ("settings_btnClearCache Button \"Clear Cache\" (disabled)", screen);
			Assert.Empty (Cache.Instance.ResponseFileMap);
			// Turning the cache off removes every cached response and leaves only assets.xml in
			// the cache folder.
			Assert.Equal (new[] { "assets.xml" }, Directory.GetFiles (Cache.CachePath, "*", SearchOption.AllDirectories).Select (Path.GetFileName));
			Assert.Contains ("settings_tglBtnCache SwitchCompat [x]", Do ("tap settings_tglBtnCache"));

			var news = new Uri (Site ("normal/news.html"));
			// With a maximum age of zero, cached pages count as stale, so Update Cache asks for
			// confirmation instead of reporting the cache up to date.
			await Backend.Edit (env, data => data["cacheMaxAge"] = 0, () =>
			{
				Do ("back");
				Do ("link main_webView " + news);
				// The retrieval time recorded before the update, compared below to show that the
				// page was fetched again.
				var seen = Cache.Instance.ResponseFileMap[news].DateRetrieved;
				Do ("menu Settings");
				Assert.Contains ("dialog: Update Cache now?", Do ("tap settings_btnUpdateCache"));
				Do ("dialog Yes");
				Assert.True (Cache.Instance.ResponseFileMap[news].DateRetrieved > seen);
				return Task.CompletedTask;
			});

			Assert.Contains ("dialog: Clear Cache now?", Do ("tap settings_btnClearCache"));
			Do ("dialog Yes");
			Assert.Empty (Cache.Instance.ResponseFileMap);
		}

		[Fact]
		public async Task SettingsShareTheAppShowItsInfoRateItAndOpenTheOtherScreens ()
		{
			Settings ();
			// Sharing opens a chooser around a plain-text SEND intent that carries the app's home
			// page link.
			Assert.Contains ("(chooser): Intent { act=android.intent.action.CHOOSER INTENT=Intent { act=android.intent.action.SEND typ=text/plain TEXT=Get the Normal Demo app at " + Site ("normal/index.html") + " } TITLE=Share App }", Do ("tap settings_btnShareApp"));
			Do ("back");
			Assert.Contains ("tenant_name TextView \"TouchApp Viewer\"\n  version_number TextView \"Version 1.0\"\n  app_id TextView \"App Info: 101\"", Do ("tap settings_btnAbout"));
			Do ("back");
			Assert.Contains ("(browser): Intent { act=android.intent.action.VIEW dat=https://play.google.com/store/apps/details?id=com.example.normaldemo ", Do ("tap settings_btnRate"));
			Do ("back");
			Assert.StartsWith ("== PushLogListActivity", Do ("tap settings_btnMessages"));
			Do ("back");
			Assert.StartsWith ("== PushCategoryListActivity", Do ("tap settings_btnPushCategories"));
			Do ("back");

			// With rating turned off in the app info, a confirmed refresh removes the Rate button
			// from a newly opened Settings.
			await Backend.Edit (env, data => App (data, 101)["info"]["EnableRate"] = false, () =>
			{
				Assert.Contains ("dialog: Refresh App now?", Do ("tap settings_btnUpdateApp"));
				Do ("dialog Yes");
				Do ("back");
				Assert.DoesNotContain ("settings_btnRate", Do ("menu Settings"));
				return Task.CompletedTask;
			});
		}

		[Fact]
		public void FavoritesListTheAppsPagesWhichOpenAreRenamedAndDeleted ()
		{
			// Removes the favorites left by earlier runs, so the list counts below are exact.
			foreach (var f in AppCore.FavoriteDB.GetAllFavorites (false))
				AppCore.FavoriteDB.DeleteFavorite (f);
			// A favorite of another app id, which must not appear in this app's list and must
			// survive the deletes below.
			var other = new Favorite { AppId = 999, Name = "Other app", Url = "http://other.example/" };
			AppCore.FavoriteDB.AddFavorite (other);
			Settings ();
			Assert.Contains ("txtNoMessage TextView \"No favorites saved yet.\"", Do ("tap settings_btnChooseFav"));
			Do ("back");
			Do ("back");
			Do ("menu Add Favorite");
			Do ("link main_webView " + Site ("normal/about.html"));
			Do ("menu Add Favorite");
			Do ("menu Settings");
			// Each favorite is listed by its page title and link, in the order they were added.
			Assert.Contains ("lstView ListView (2 rows)\n  [0] Normal Demo | " + Site ("normal/index.html") + "\n  [1] About us | " + Site ("normal/about.html") + "\n", Do ("tap settings_btnChooseFav"));
			Assert.Contains ("main_webView WebView " + Site ("normal/index.html"), Do ("tap lstView 0"));

			// Back on the list, a row's buttons act once: one editor opens, and the page opens once over the one before.
			Do ("menu Settings");
			Do ("tap settings_btnChooseFav");
			// Opening the editor, leaving it, and opening it again must each land back on the
			// list. A single Back here returning to the list shows that each tap opened only one
			// editor.
			Do ("tap edit_image 1");
			Do ("back");
			Do ("tap edit_image 1");
			Assert.StartsWith ("== FavoriteListActivity", Do ("back"));
			Assert.Contains ("main_webView WebView " + Site ("normal/about.html"), Do ("tap star_image 1"));
			// Back returns to the page that was open before the star was tapped.
			Assert.Contains ("main_webView WebView " + Site ("normal/index.html"), Do ("back"));

			Do ("menu Settings");
			Do ("tap settings_btnChooseFav");
			Assert.Contains ("txt_favorites_name AppCompatEditText \"About us\"", Do ("tap edit_image 1"));
			// Typing nothing clears the name, and Save then refuses with a message.
			Do ("type txt_favorites_name");
			Assert.Contains ("Name cannot be empty.", Do ("menu Save"));
			Do ("dialog OK");
			Do ("type txt_favorites_name Our story");
			Assert.Contains ("[1] Our story | ", Do ("menu Save"));
			Do ("tap edit_image 1");
			var screen = Do ("menu Delete");
			Assert.Contains ("toast: Our story removed from favorites", screen);
			Assert.Contains ("lstView ListView (1 rows)", screen);
			// A long press offers the same Edit and Delete actions as a menu.
			Assert.Contains ("context menu \"Favorites Menu\": Edit | Delete", Do ("longpress lstView 0"));
			Assert.Contains ("txtNoMessage TextView \"No favorites saved yet.\"", Do ("menu Delete"));
			// Only the other app's favorite remains in the store, so deleting this app's rows
			// never reached it.
			Assert.Equal ("Other app", AppCore.FavoriteDB.GetAllFavorites (false).Single ().Name);
			AppCore.FavoriteDB.DeleteFavorite (other);
		}

		[Fact]
		public async Task ADisabledAppShowsItsPageTheBundledOneOrAnInlineOneUntilItIsActiveAgain ()
		{
			string asset = Path.Combine (env.AssetsDir, "baseFiles", "disabled.html");
			string own = "disabled_webView WebView " + Site ("disabled/index.html") + " \"Retired Demo has closed\"";
			// The app is marked inactive and given its own closed page. "~/" is resolved against
			// the test server.
			await Backend.Edit (env, data => { App (data, 101)["active"] = false; App (data, 101)["info"]["DisabledUri"] = "~/sites/disabled/index.html"; }, async () =>
			{
				Assert.Contains (own, Launch ());
				// No page, and a page on an unreachable port, both fall back to the bundled
				// disabled.html.
				foreach (var uri in new[] { null, "http://127.0.0.1:1/gone.html" })
					await Backend.Edit (env, data => App (data, 101)["info"]["DisabledUri"] = uri, () =>
					{
						Assert.Contains ("disabled_webView WebView file:///android_asset/baseFiles/disabled.html \"App unavailable\"", Launch ());
						return Task.CompletedTask;
					});
				// With the bundled page also gone, the app shows an inline data: page instead.
				File.Move (asset, asset + ".off");
				try
				{
					await Backend.Edit (env, data => App (data, 101)["info"]["DisabledUri"] = "http://127.0.0.1:1/gone.html",
						() => { Assert.Contains ("disabled_webView WebView data:text/html, \"ERROR\"", Launch ()); return Task.CompletedTask; });
				}
				finally
				{
					// Restored in finally so a failed assert does not leave later tests without
					// the bundled page.
					File.Move (asset + ".off", asset);
				}
				Assert.Contains (own, Launch ());
				// Link 1 in the closed page opens the mail app.
				Assert.StartsWith ("== another app (mail)", Do ("link disabled_webView 1"));
			});
			// Once the edit ends the app is active again. The reset lets the next check fetch that
			// state instead of keeping the disabled one.
			AppInfoCache.ResetAppInfoTimeout ();
			Assert.StartsWith ("== MainActivity", Do ("back"));
		}

		[Fact]
		public async Task APreviewBuildRefusesMissingUnknownOrDisabledAppsAndPreviewsAValidOne ()
		{
			// In a preview build, the app starts on the screen for choosing which app to preview.
			await Backend.AsBuild (info => info.Build = AppInfo.BuildType.Preview, () =>
			{
				Assert.StartsWith ("== ChoosePreviewActivity", Launch ());
				Do ("type txtEmail");
				Do ("type txtAppId");
				// Only the email error is set while both fields are empty.
				Assert.Contains ("txtEmail EditText \"\" hint=\"Email\" error=\"Email is required\"", Do ("tap btnPreview"));
				Do ("type txtEmail preview@touchapp.example");
				var screen = Do ("tap btnPreview");
				Assert.Contains ("txtEmail EditText \"preview@touchapp.example\"\n", screen);
				Assert.Contains ("txtAppId EditText \"\" hint=\"App Id\" error=\"AppId is required\"", screen);
				Do ("type txtAppId 999");
				// An app id the server does not know is reported as a mismatch of email and id.
				Assert.Contains ("txtAppId EditText \"999\" error=\"Invalid Email and/or App Id\"", Do ("tap btnPreview"));
				Do ("type txtAppId 303");
				// App 303 exists but is disabled, so the status label explains that instead of
				// opening it.
				Assert.Contains ("lblStatus TextView \"This app has been disabled. Please contact support for further information.\"", Do ("tap btnPreview"));
				Assert.Contains ("wvDemo WebView file:///android_asset/Demo/home.html \"TouchApp features\"", Do ("tap btnDemo"));
				Do ("back");

				Do ("type txtAppId 202");
				Assert.Contains ("main_webView WebView " + Site ("preview/index.html") + " \"Preview Demo\"", Do ("tap btnPreview"));
				Assert.Equal ((202, AppInfo.BuildType.Preview), (AppCore.CurrentAppInfo.AppId, AppCore.CurrentAppInfo.Build));
				// The preview's splash image is downloaded and stored byte for byte.
				Assert.Equal (File.ReadAllBytes (Path.Combine (env.ServerDataDir, "images", "splash-preview.png")), File.ReadAllBytes (AppCore.CurrentAppInfo.SplashImgName));
				Do ("menu Settings");
				Assert.Contains ("txtAppId EditText \"202\"", Do ("tap settings_btnChoosePreview"));
				// The Edit task is returned so AsBuild waits for it. A splash link that cannot be
				// fetched leaves no splash file, but the app still opens.
				return Backend.Edit (env, data => App (data, 202)["splash"] = "~/images/missing.png", () =>
				{
					Assert.Contains ("main_webView WebView " + Site ("preview/index.html"), Do ("tap btnPreview"));
					Assert.Null (AppCore.CurrentAppInfo.SplashImgName);
					return Task.CompletedTask;
				});
			});
		}

		[Fact]
		public async Task AMultiTenantBuildListsSearchesAndOpensTheChosenTenant ()
		{
			await Backend.AsBuild (info => { info.AppId = 404; info.IsMultiTenant = true; }, () =>
			{
				Launch ();
				Do ("menu Settings");
				var screen = Do ("tap Choose a branch");
				// 51 rows: "All Branches" followed by the first page of 50 tenants.
				Assert.Contains ("lstTenantList ListView (51 rows)\n  [0] All Branches\n  [1] Alder Bay\n", screen);
				Assert.Contains ("[+] Load More", screen);
				screen = Do ("tap Load More");
				// Loading the second page adds its 5 tenants, and the Load More row goes away
				// because there are no more pages.
				Assert.Contains ("lstTenantList ListView (56 rows)", screen);
				Assert.DoesNotContain ("Load More", screen);
				// Search results list matching tenants only, without the "All Branches" row.
				Assert.Contains ("lstTenantList ListView (11 rows)\n  [0] Alder Court\n", Do ("search Court"));
				screen = Do ("back");
				// Back from a search restores the first page with Load More.
				Assert.Contains ("lstTenantList ListView (51 rows)", screen);
				Assert.Contains ("[+] Load More", screen);
				Assert.Contains ("tenantSearchText TextView \"No records found matching zzz\"", Do ("search zzz"));
				Do ("back");

				// Row 1 is the first tenant. Its link carries the tenant id 1001.
				Assert.Contains ("main_webView WebView " + Site ("multi/tenant.html?t=1001"), Do ("tap lstTenantList 1"));
				Assert.Equal (1001, AppCore.TenantDB.CurrentTenant.Id);
				Assert.Equal (File.ReadAllBytes (Path.Combine (env.ServerDataDir, "images", "splash-tenant.png")), File.ReadAllBytes (PersistentLayer.Instance.GetString ("tenant_splash_Location", null)));
				// The hub registration for the tenant runs in the background. This polls up to
				// about five seconds for tags that begin with the tenant's tag.
				for (int i = 0; i < 200 && !env.Phone.Screen ().Contains (" [appId_1001,"); i++)
					Thread.Sleep (25);
				Assert.Contains (" [appId_1001,", env.Phone.Screen ());
				Do ("menu Settings");
				// The About screen shows the tenant's name and both the app id and the tenant id.
				Assert.Contains ("tenant_name TextView \"Alder Bay\"\n  version_number TextView \"Version 1.0\"\n  app_id TextView \"AppInfo: 404 (1001)\"", Do ("tap settings_btnAbout"));
				return Task.CompletedTask;
			});
		}

		[Fact]
		public void APhotoFromTheCameraOrTheGalleryIsShownThenMailedOrShared ()
		{
			// The link's query gives the mail address, the prompt (with %20 as a space), and the
			// subject and body of the mail.
			string camera = "link footer_webView native:camera?email=photos@normal.example&prompt=Send%20a%20photo&subject=Hi&message=Look";
			string photo = Path.Combine (env.ServerDataDir, "images", "push-photo.png");
			Launch ();
			Assert.Contains ("tvPreviewPrompt TextView \"Send a photo\"", Do (camera));
			Assert.Contains ("toast: Please select an image", Do ("menu Send"));
			// The camera first asks to explain why storage permission is needed. OK then makes the
			// system permission request.
			Assert.Contains ("dialog \"File Permission\": Camera functionality requires permission to write to external storage.", Do ("tap camera"));
			Assert.Contains ("permission request: android.permission.WRITE_EXTERNAL_STORAGE", Do ("dialog OK"));
			Assert.StartsWith ("== another app (camera)", Do ("grant WriteExternalStorage"));
			// Returning the photo from the camera shows it in the preview.
			Assert.Contains ("photo_preview_image ImageView stream 2x2", Do ("result ok " + photo));
			// Mailing attaches the photo as a file stream, addressed and filled from the link's
			// query.
			Assert.Contains ("INTENT=Intent { act=android.intent.action.SEND typ=message/rfc822 EMAIL=[photos@normal.example] SUBJECT=Hi TEXT=Look STREAM=file://", Do ("menu Send"));
			Do ("back");
			Assert.Contains ("INTENT=Intent { act=android.intent.action.SEND typ=image/* STREAM=file://", Do ("menu Share"));
			Do ("back");
			Do ("back");

			Do (camera);
			Assert.Contains ("INTENT=Intent { act=android.intent.action.GET_CONTENT typ=image/* }", Do ("tap gallery"));
			Assert.Contains ("photo_preview_image ImageView stream 2x2", Do ("result ok " + photo));
			// A photo picked from the gallery is shared as the chosen file itself.
			Assert.Contains ("STREAM=file://" + photo + " }", Do ("menu Share"));
			Do ("back");
		}

		[Fact]
		public void TheWalkthroughSwipesThroughItsPagesAndItsButtonGoesToTheMainScreen ()
		{
			Settings ();
			var screen = Do ("tap settings_btnWalkthrough");
			Assert.Contains ("appName TextView \"Welcome to TouchApp Viewer\"\nImageSwitch ImageSwitcher @drawable/intro1_f", screen);
			Assert.Contains ("indicator1 ImageButton @drawable/black_oval\nindicator2 ImageButton @drawable/oval", screen);
			// Pages 2 to 8: each swipe left fills the next indicator and empties the one before
			// it.
			for (int page = 2; page <= 8; page++)
			{
				screen = Do ("swipe left");
				Assert.Contains ("indicator" + page + " ImageButton @drawable/black_oval", screen);
				Assert.Contains ("indicator" + (page - 1) + " ImageButton @drawable/oval", screen);
			}
			Assert.Contains ("appName TextView \"Enjoy TouchApp Viewer\"\nImageSwitch ImageSwitcher @drawable/intro7_f", screen);
			// A swipe left on the last page stays on it.
			Assert.Contains ("@drawable/intro7_f", Do ("swipe left"));
			screen = Do ("swipe right");
			Assert.Contains ("ImageSwitch ImageSwitcher @drawable/intro6", screen);
			// Going back a page shows the previous image without the title text.
			Assert.DoesNotContain ("appName", screen);
			Assert.StartsWith ("== MainActivity", Do ("tap btnClick"));
		}

		[Fact]
		public async Task StartingOfflineKeepsTheAppOnItsMainScreen ()
		{
			// A refused token makes the server turn down the app's requests, and the network is
			// off as well.
			await Backend.Edit (env, data => data["apiToken"] = "refused", () =>
			{
				Do ("network off");
				try
				{
					Assert.StartsWith ("== MainActivity", Launch ());
				}
				finally
				{
					// Turned back on even if the launch fails, because Dispose relaunches online.
					Do ("network on");
				}
				return Task.CompletedTask;
			});
		}

		[Fact]
		public async Task TheVideoIsDownloadedAndPlayedOrSaidToBeMissing ()
		{
			Settings ();
			// The name of the file the video is downloaded to, in the temp folder.
			var video = Path.Combine (Path.GetTempPath (), "companyvideo_218673981370.mp4");
			Assert.Contains ("cell_video VideoView playing " + video, Do ("tap settings_btnVideo"));
			Assert.Equal (File.ReadAllBytes (Path.Combine (env.ServerDataDir, "media", "company.mp4")), File.ReadAllBytes (video));
			Do ("back");
			// When the server refuses, the button reports that no video is available.
			await Backend.Edit (env, data => data["apiToken"] = "refused", () =>
			{
				Assert.Contains ("toast: No Video Available for this App.", Do ("tap settings_btnVideo"));
				return Task.CompletedTask;
			});
			// Without a video in the app data, the button stays on Settings and shows the same
			// toast.
			await Backend.Edit (env, data => App (data, 101).Remove ("video"), () =>
			{
				var screen = Do ("tap settings_btnVideo");
				Assert.StartsWith ("== SettingsActivity", screen);
				Assert.Contains ("toast: No Video Available for this App.", screen);
				return Task.CompletedTask;
			});
		}
		[Fact]
		public async Task PreviewingAMultiTenantAppOpensItsMasterAppOnly ()
		{
			await Backend.AsBuild (info => info.Build = AppInfo.BuildType.Preview, () =>
			{
				Launch ();
				Do ("type txtEmail owner@branches.example");
				Do ("type txtAppId 404");
				// App 404 is multi-tenant, so a preview warns first and then opens only the master
				// app's home page.
				Assert.Contains ("dialog \"Master App Only\": Full Multitenant support is not yet available, Contact Support", Do ("tap btnPreview"));
				Assert.Contains ("main_webView WebView " + Site ("multi/index.html"), Do ("dialog OK"));
				return Task.CompletedTask;
			});
		}

		[Fact]
		public async Task ATenantWithoutAValidLinkIsNotOpened ()
		{
			// A link with braces is not a valid tenant link.
			await Backend.AsBuild (info => { info.AppId = 404; info.IsMultiTenant = true; }, () =>
				Backend.Edit (env, data => data["tenants"].First (t => (int)t["Id"] == 1001)["Url"] = "tenant {1001}", () =>
				{
					Launch ();
					Do ("menu Settings");
					Do ("tap Choose a branch");
					var screen = Do ("tap lstTenantList 1");
					Assert.StartsWith ("== ChooseTenantActivity", screen);
					Assert.Contains ("toast: Invalid link, please contact support", screen);
					// The screen text marks a crash with "! crash". None may appear, and no tenant
					// becomes current.
					Assert.DoesNotContain ("! crash", screen);
					Assert.Null (AppCore.TenantDB.CurrentTenant);
					return Task.CompletedTask;
				}));
		}

		[Fact]
		public async Task TheCacheAndItsControlsGoWhileTheServerTurnsTheCacheOff ()
		{
			// When the server turns the cache off, the app disables it and Settings drops its
			// switch and size.
			await Backend.Edit (env, data => App (data, 101)["info"]["CacheEnabledAndroid"] = false, () =>
			{
				var screen = Settings ();
				Assert.False (Cache.Instance.Enabled);
				Assert.DoesNotContain ("settings_tglBtnCache", screen);
				Assert.DoesNotContain ("settings_txtCacheSize", screen);
				return Task.CompletedTask;
			});
			// Outside the edit, the next launch turns the cache and its switch back on.
			Assert.Contains ("settings_tglBtnCache SwitchCompat [x]", Settings ());
			Assert.True (Cache.Instance.Enabled);
		}
	}
}
