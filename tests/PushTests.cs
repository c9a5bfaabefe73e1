/*
 * Exercises the push-message features end to end on the simulated phone: the message list and its
 * details, deleting, sharing, incoming pushes and their notifications, the badge, geo pushes,
 * category subscriptions and the tags sent to the hub. Each step is a text command to env.Phone,
 * and the test asserts on substrings of the screen text it returns. Main and Messages rebuild a
 * known start by clearing the stored logs and resetting the refresh timeout, so the list is
 * fetched from the test server again. Registered waits for the background hub registration by
 * polling a counter shown on the screen. Server data is changed only inside Backend.Edit, which
 * gets the change and the steps to run under it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using GaldaLin.TouchApp.Viewer;
using GaldaLin.TouchApp.Viewer.Android;
using GaldaLin.TouchApp.Viewer.Android.Push;
using GaldaLin.TouchApp.Viewer.Android.Util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TouchApp.Tests
{
	/// <summary>
	/// xUnit runs tests in the same collection one at a time, so the phone, server and AppCore
	/// stores in TestEnv are never driven by two tests at once.
	/// </summary>
	[Collection ("app")]
	public class PushTests
	{
		readonly TestEnv env;

		public PushTests (TestEnv env)
		{
			this.env = env;
		}

		// The main screen started afresh over an empty message store, once the hub registration it makes is done.
		string Main ()
		{
			AppCore.PushLogDB.DeleteAll ();
			// Without this reset, a fetch made by an earlier test within the timeout would be
			// reused and the emptied store would stay empty.
			AppCore.PushLogDB.ResetRefreshTimeout ();
			env.Phone.Launch (typeof (MainActivity).Assembly);
			PersistentLayer.Instance.Edit ().PutBool ("tour_shown", true).Commit ();
			// Starting from the application context needs NewTask. ClearTask drops any screens
			// left by the previous test, so Back from here leaves the app.
			Registered (() => env.Phone.RunOnUi (() => Application.Context.StartActivity (new Intent (Application.Context, typeof (MainActivity)).AddFlags (ActivityFlags.NewTask | ActivityFlags.ClearTask))));
			// An empty command changes nothing and returns the current screen text.
			return env.Phone.Do ("");
		}

		// The message list opened from the main screen's footer.
		string Messages ()
		{
			Main ();
			return env.Phone.Do ("link footer_webView native:pushlog");
		}

		/// <summary>
		/// Returns the index n of the list row that reads "[n] title |", or -1 when no row has that
		/// title. For example, a line "[2] Welcome | ..." with title "Welcome" gives 2. Escaping
		/// the title makes characters such as "." match literally.
		/// </summary>
		static int Row (string screen, string title)
		{
			var row = Regex.Match (screen, @"\[(\d+)\] " + Regex.Escape (title) + " \\|");
			return row.Success ? int.Parse (row.Groups[1].Value) : -1;
		}

		/// <summary>
		/// Prefixing "0" turns a missing match (empty group) into 0, and leaves a real count
		/// unchanged: "0" + "12" parses as 12.
		/// </summary>
		int Registrations () => int.Parse ("0" + Regex.Match (env.Phone.Screen (), @"hub registrations (\d+):").Groups[1].Value);

		// Runs a step and waits for the hub registration it leads to (made off the UI thread); gives the registered tags.
		string Registered (Action step)
		{
			int before = Registrations ();
			step ();
			// Polls up to 200 times, 25 ms apart, which is about five seconds. If the count never
			// changes, the loop ends without failing and the tags of the last registration shown
			// are returned.
			for (int i = 0; i < 200 && Registrations () == before; i++)
				Thread.Sleep (25);
			// Group 1 is the comma-separated tag list inside the brackets, for example
			// "appId_101_cat_1,appId_101_cat_3".
			return Regex.Match (env.Phone.Screen (), @"hub registrations \d+: normal-demo \[(.*)\]").Groups[1].Value;
		}

		[Fact]
		public void MessagesListTheLogsNewestFirstAndOpenTheirDetails ()
		{
			var screen = Messages ();
			Assert.StartsWith ("== PushLogListActivity \"News\"", screen);
			// The unread row uses the unread selector.
			Assert.Contains ("[" + Row (screen, "Photo contest") + "] Photo contest | See the winning photo. | 05/20/2024 (listitemunreadselector)", screen);
			// The upper bound is one less than the Spring news row, so Photo contest must be
			// listed above it, which is newest first. A missing row (-1) also fails.
			Assert.InRange (Row (screen, "Photo contest"), 0, Row (screen, "Spring news") - 1);

			screen = env.Phone.Do ("tap lstPushLog " + Row (screen, "Spring news"));
			Assert.StartsWith ("== PushLogDetailsActivity", screen);
			Assert.Contains ("txtTitle TextView \"Spring news\"", screen);
			screen = env.Phone.Do ("back");
			Assert.StartsWith ("== PushLogListActivity", screen);
			// After its details have been opened, the same row is drawn with the read selector.
			Assert.Contains ("Spring news | Read what is new this spring. | 04/10/2024 (listitemreadselector)", screen);
		}

		[Fact]
		public void ADeletedMessageLeavesTheList ()
		{
			var screen = Messages ();
			// The count is taken from the store, so the list check below compares against the real
			// number of rows and not against a fixed value.
			int before = AppCore.PushLogDB.GetLatestDecending ().Count ();
			env.Phone.Do ("tap lstPushLog " + Row (screen, "Welcome"));
			env.Phone.Do ("menu Delete");
			screen = env.Phone.Do ("dialog Yes");
			Assert.StartsWith ("== PushLogListActivity", screen);
			Assert.Equal (-1, Row (screen, "Welcome"));
			Assert.Contains ("lstPushLog ListView (" + (before - 1) + " rows)", screen);
			// Rows remain, so the empty-list text must not appear.
			Assert.DoesNotContain ("txtNoMessages", screen);

			// The reset forces the reopened list to fetch from the server again, so the test
			// checks that the deletion still holds after a refetch and not only in the rows
			// already loaded.
			AppCore.PushLogDB.ResetRefreshTimeout ();
			env.Phone.Do ("back");
			Assert.Equal (-1, Row (env.Phone.Do ("link footer_webView native:pushlog"), "Welcome"));
		}

		[Fact]
		public async Task DetailsShareTheMessageAndOpenTheirLinkInTheAppOrOutside ()
		{
			var screen = Messages ();
			env.Phone.Do ("tap lstPushLog " + Row (screen, "Spring news"));
			// The shared text is the title, the message shortened with "...", and the message link
			// on the next line.
			Assert.Contains ("typ=text/plain TEXT=Spring news - Read what is new thi...\n" + env.Server.BaseUrl + "sites/normal/news.html", env.Phone.Do ("menu Share"));
			env.Phone.Do ("back");
			// A link on the app's own server opens in the main web view. The external link tapped
			// below goes to the browser instead.
			Assert.Contains ("main_webView WebView " + env.Server.BaseUrl + "sites/normal/news.html", env.Phone.Do ("tap txtUrl"));

			screen = env.Phone.Do ("link footer_webView native:pushlog");
			Assert.Contains ("message_image ImageView bytes", env.Phone.Do ("tap lstPushLog " + Row (screen, "Photo contest")));
			Assert.StartsWith ("== another app (browser): Intent { act=android.intent.action.VIEW dat=https://www.example.org/contest }", env.Phone.Do ("tap txtUrl"));

			// A message with an image and no link still shows its image.
			await Backend.Edit (env, data => ((JObject)data["pushLogs"].First (l => (int)l["Id"] == 3)).Remove ("Url"), () =>
			{
				// Messages() restarts the app so the list is built from the edited server data,
				// where log 3 has no Url.
				Assert.Contains ("message_image ImageView bytes", env.Phone.Do ("tap lstPushLog " + Row (Messages (), "Photo contest")));
				return Task.CompletedTask;
			});
		}

		[Fact]
		public void TheFirstStartSavesTheFirebaseToken ()
		{
			env.Phone.Launch (typeof (MainActivity).Assembly);
			// After the first start, the persisted token equals the token the test environment
			// writes to its data directory.
			Assert.Equal (File.ReadAllText (Path.Combine (env.DataDir, "firebase_token")), DataPersist.GetPersistedString (StaticValues.FCMToken));
		}

		[Fact]
		public void APushWithAnIdIsNotifiedAndOpensItsMessageOverItsBackStack ()
		{
			Main ();
			// Id 2 matches a stored message, so the push is notified as "title: message" and the
			// badge counts it.
			Assert.Contains ("| badge 1 | notifications 1: \"Spring: Read it\"", env.Phone.Do ("push id=2 title=Spring msg=\"Read it\""));
			var screen = env.Phone.Do ("notification");
			Assert.StartsWith ("== PushLogDetailsActivity", screen);
			Assert.Contains ("txtTitle TextView \"Spring news\"", screen);
			// Back steps from the details to the list, and then to the main screen beneath it.
			Assert.StartsWith ("== PushLogListActivity", env.Phone.Do ("back"));
			Assert.StartsWith ("== MainActivity", env.Phone.Do ("back"));

			// Id 99 matches no stored message, so no notification is shown.
			Assert.Contains ("| no notifications", env.Phone.Do ("push id=99 msg=Unknown"));
		}

		[Fact]
		public void APushWithAUrlOpensItOnTheMainScreen ()
		{
			Main ();
			var url = env.Server.BaseUrl + "sites/normal/about.html";
			// A push without a title is notified under the app's name, "TouchApp Viewer".
			Assert.Contains ("notifications 1: \"TouchApp Viewer: About\"", env.Phone.Do ("push msg=About url=" + url));
			var screen = env.Phone.Do ("notification");
			Assert.StartsWith ("== MainActivity", screen);
			Assert.Contains ("main_webView WebView " + url, screen);
		}

		[Fact]
		public void AGeoPushIsShownOnlyWithTheLocationPermissionInsideItsRadius ()
		{
			Main ();
			// The payload holds the message (m), the radius (r) and the center (lt, ln). {0} is
			// filled with string.Replace, because string.Format would reject the JSON's own
			// braces.
			const string geo = "push geo=\"{'m':'{0}','r':5,'lt':59.33,'ln':18.06}\"";
			env.Phone.Do ("location 59.34 18.07");
			// The phone is close to the center, but location permission has not been granted yet,
			// so this push is not shown.
			Assert.DoesNotContain ("Denied\"", env.Phone.Do (geo.Replace ("{0}", "Denied")));
			env.Phone.Do ("grant AccessFineLocation");
			Assert.Contains (": Near\"", env.Phone.Do (geo.Replace ("{0}", "Near")));
			// The phone moves 0.07 degrees north of the center, outside the radius, so the push is
			// not shown even with the permission.
			env.Phone.Do ("location 59.40 18.06");
			Assert.DoesNotContain ("Far\"", env.Phone.Do (geo.Replace ("{0}", "Far")));
		}

		[Fact]
		public void TheBadgeCountsUnreadMessagesLeftAfterReadingAndDeleting ()
		{
			var screen = Messages ();
			// Each push makes the badge show the count of unread messages at that moment.
			Assert.Contains ("| badge 3 |", env.Phone.Do ("push msg=One"));
			env.Phone.Do ("tap lstPushLog " + Row (screen, "Welcome"));
			Assert.Contains ("| badge 0 |", env.Phone.Do ("back"));
			// Reading Welcome leaves 2, one fewer than the 3 shown before it.
			Assert.Contains ("| badge 2 |", env.Phone.Do ("push msg=Two"));
			env.Phone.Do ("tap lstPushLog " + Row (screen, "Photo contest"));
			env.Phone.Do ("menu Delete");
			env.Phone.Do ("dialog Yes");
			// Deleting the unread Photo contest message drops the count to 1.
			Assert.Contains ("| badge 1 |", env.Phone.Do ("push msg=Three"));
		}

		[Fact]
		public async Task CategoriesToggleTheirSubscriptionAndTagsAndSayWhenThereAreNone ()
		{
			Main ();
			var screen = env.Phone.Do ("link footer_webView native:pushcat");
			// All three server categories start subscribed.
			Assert.Contains ("listCategory ListView (3 rows)\n  [0] News | [x]\n  [1] Events | [x]\n  [2] Offers | [x]", screen);
			// Turning off row 1 (Events) re-registers with the hub without cat_2. Registered waits
			// for that registration and returns its tags.
			Assert.Equal ("appId_101_cat_1,appId_101_cat_3", Registered (() => Assert.Contains ("[1] Events | [ ]", env.Phone.Do ("tap scatToggle 1"))));
			// Turning it back on restores cat_2 in the next registration.
			Assert.Equal ("appId_101_cat_1,appId_101_cat_2,appId_101_cat_3", Registered (() => env.Phone.Do ("tap scatToggle 1")));

			// Coming back to the list after the server dropped News: the rows move up and each keeps its own subscription.
			env.Phone.Do ("tap scatToggle 1");
			// Forces the reopened category list to fetch again, so it reflects the server without
			// News.
			AppCore.PushLogDB.ResetRefreshTimeout ();
			await Backend.Edit (env, data => ((JArray)data["pushCategories"])[0].Remove (), () =>
			{
				// Settings opens over the category list, and Back returns to it, which rebuilds
				// the list from the edited data.
				env.Phone.RunOnUi (() => Application.Context.StartActivity (new Intent (Application.Context, typeof (SettingsActivity)).AddFlags (ActivityFlags.NewTask)));
				Assert.Contains ("listCategory ListView (2 rows)\n  [0] Events | [ ]\n  [1] Offers | [x]", env.Phone.Do ("back"));
				// The stored Events row keeps the choice made before News was removed, even though
				// its row index changed.
				Assert.False (AppCore.PushLogDB.GetCurrentAppCategories ().Single (c => c.Name == "Events").Subscribed);
				return Task.CompletedTask;
			});

			AppCore.PushLogDB.ResetRefreshTimeout ();
			await Backend.Edit (env, data => ((JArray)data["pushCategories"]).Clear (), () =>
			{
				// Back to the main screen, then Settings opens the category list again, now with
				// nothing to show.
				env.Phone.Do ("back");
				env.Phone.Do ("menu Settings");
				Assert.Contains ("lblNoCategories TextView \"No Push Categories Available\"", env.Phone.Do ("tap settings_btnPushCategories"));
				return Task.CompletedTask;
			});
			// Makes the next fetch see the server's full category list again.
			AppCore.PushLogDB.ResetRefreshTimeout ();
		}

		[Fact]
		public void TheHubGetsTheGivenOrSavedTagsWithTheSubscribedCategories ()
		{
			Main ();
			// Kept so the finally block can resubscribe Events whatever the asserts do.
			var events = AppCore.PushLogDB.GetCurrentAppCategories ().Single (c => c.Name == "Events");
			try
			{
				// Given tags come first, with the repeated "appId_1001" sent once, followed by
				// every subscribed category tag.
				Assert.Equal ("appId_1001,appId_101_cat_1,appId_101_cat_2,appId_101_cat_3", Registered (() => FcmAzure.RegisterAzureAsync (Application.Context, new[] { "appId_1001", "appId_1001" })));
				events.Subscribed = false;
				AppCore.PushLogDB.Update (events);
				// Without tags, the call reuses the tags saved under "tags" by the previous call.
				// Events is now left out because it is unsubscribed.
				Assert.Equal ("appId_1001,appId_101_cat_1,appId_101_cat_3", Registered (() => FcmAzure.RegisterAzureAsync (Application.Context)));

				// Awaiting the registration waits for it, categories fetch included.
				int before = Registrations ();
				// The reset makes the registration fetch categories first, so Wait covers that
				// fetch as well.
				AppCore.PushLogDB.ResetRefreshTimeout ();
				FcmAzure.RegisterAzureAsync (Application.Context).Wait ();
				// Because Wait returned only after the registration, the counter is already one
				// higher and no polling is needed.
				Assert.Equal (before + 1, Registrations ());
			}
			finally
			{
				events.Subscribed = true;
				AppCore.PushLogDB.Update (events);
				// Removes the saved tags so later registrations fall back to categories only.
				PersistentLayer.Instance.Edit ().RemoveKey ("tags").Commit ();
			}
		}
	}
}
