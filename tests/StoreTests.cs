/*
 * Tests the stores that back the screens by calling them directly instead of going through the
 * phone: tenant paging, search and the stored fallback, tenant icons, choosing a tenant, the push
 * log refresh timeout, category subscriptions across a refresh, and favorite filtering.
 * Backend.AsApp runs steps as a given app id, and Backend.Edit changes server data around a set of
 * steps. The AppCore stores are shared with the other test classes in the collection, so each test
 * puts back what it changes, either in finally or at its end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GaldaLin.TouchApp.Viewer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TouchApp.Tests
{
	[Collection ("app")]
	public class StoreTests
	{
		readonly TestEnv _env;

		public StoreTests (TestEnv env)
		{
			_env = env;
		}

		[Fact]
		public async Task TenantsComeInPagesAndSearchesAndFromTheStoredListWhenTheServerRefuses ()
		{
			var db = AppCore.TenantDB;
			await Backend.AsApp (404, async () =>
			{
				var first = await db.fetchPageList (0);
				var second = await db.fetchPageList (1);
				// 55 tenants come as a page of 50, then a page of 5, with 2 pages in total.
				Assert.Equal (new[] { 50, 5, 2 }, new[] { first.List.Count (), second.List.Count (), first.TotalPage });
				Assert.Equal ("Alder Bay", first.List.First ().Name);
				// Search ignores case, and returns the five Alder tenants in name order.
				Assert.Equal (new[] { "Alder Bay", "Alder Court", "Alder Hill", "Alder Park", "Alder Square" }, (await db.searchTenantList ("alder")).Select (t => t.Name));
				Assert.Empty (await db.searchTenantList ("Willow"));

				// Without the token, the server refuses, and both paging and search answer from
				// the tenants stored by the calls above.
				await Backend.Edit (_env, data => data.Remove ("apiToken"), async () =>
				{
					var stored = await db.fetchPageList (1);
					Assert.Equal (new[] { 5, 2 }, new[] { stored.List.Count (), stored.TotalPage });
					Assert.Equal (5, (await db.searchTenantList ("alder")).Count ());
				});
			});
		}

		[Fact]
		public async Task IconsAreDownloadedOnceAndZeroMeansNone ()
		{
			var db = AppCore.TenantDB;
			// Fills the tenant store so FindTenant can find 1001 and 1002.
			await Backend.AsApp (404, () => db.fetchPageList (0));
			var alder = db.FindTenant (1001);
			// A settings row without an icon file makes tenant 1001 count as missing its icon.
			db.UpdateSetting (new TenantSettings { Id = 1001 });
			Assert.Contains (db.FindMissingIcons (), t => t.Id == 1001);

			// A successful download returns the tenant's id, stores the file, and removes the
			// tenant from the missing list.
			Assert.Equal (1001, await db.DownloadIcon (alder));
			Assert.True (File.Exists (db.FindSettings (1001).IconFileLoc));
			Assert.DoesNotContain (db.FindMissingIcons (), t => t.Id == 1001);
			// Tenant 1002 gets no icon, and the result is 0.
			Assert.Equal (0, await db.DownloadIcon (db.FindTenant (1002)));
		}

		[Fact]
		public async Task ChoosingATenantNotifiesOnlyItAndKeepsItsSplash ()
		{
			var db = AppCore.TenantDB;
			var helper = new TenantHelper (() => { });
			try
			{
				await Backend.AsApp (404, () => db.fetchPageList (0));
				// A link with unfilled braces makes loading fail with Status "Failed".
				var invalid = await helper.LoadTenant (new Tenant { Id = 1099, Name = "Brace", Url = "http://brace.example/{x}" });
				Assert.Equal ("Failed", invalid["Status"]);
				await helper.LoadTenant (db.FindTenant (1001));
				// Only the chosen tenant's tag is set to receive pushes.
				Assert.Equal (new[] { "appId_1001" }, db.NotifyList ());
				Assert.Equal (_env.Server.BaseUrl + "images/splash-tenant.png", PersistentLayer.Instance.GetString ("current_splash_url", null));
				Assert.True (File.Exists (PersistentLayer.Instance.GetString ("tenant_splash_Location", null)));

				// Choosing tenant 1003 replaces 1001 in the list. 1003 has no splash, so the saved
				// splash link is cleared.
				await helper.LoadTenant (db.FindTenant (1003));
				Assert.Equal (new[] { "appId_1003" }, db.NotifyList ());
				Assert.Null (PersistentLayer.Instance.GetString ("current_splash_url", null));

				db.UnsubscribeTenant (1003);
				Assert.Empty (db.NotifyList ());
			}
			finally
			{
				// Leaves no current tenant for the tests that follow.
				db.ClearCurrentTenant ();
			}
		}

		[Fact]
		public async Task LogsAreFetchedAgainOnlyAfterTheTimeoutOrItsReset ()
		{
			var db = AppCore.PushLogDB;
			db.ResetRefreshTimeout ();
			// A fetch now starts a new timeout window.
			await db.RefreshDataAsync ();
			var late = JObject.FromObject (new { Id = 9, AppId = 101, Title = "Late", Message = "Sent after the last fetch", DateSent = "2024-06-01T09:00:00Z" });
			await Backend.Edit (_env, data => ((JArray)data["pushLogs"]).Add (late), async () =>
			{
				await db.RefreshDataAsync ();
				// Within the window a refresh does not fetch again, so the log added on the server
				// is not in the store.
				Assert.Null (db.Get (9));

				db.ResetRefreshTimeout ();
				await db.RefreshDataAsync ();
				// After the reset, the next refresh fetches and stores it.
				Assert.Equal ("Late", db.Get (9).Title);
			});
			db.DeleteAll ();
			// Empties the store and lets the next test fetch afresh.
			db.ResetRefreshTimeout ();
		}

		[Fact]
		public async Task CategoriesKeepTheUsersChoiceAcrossARefreshAndGiveTheSubscribedTags ()
		{
			var db = AppCore.PushLogDB;
			db.ResetRefreshTimeout ();
			var categories = await db.FetchCategoriesAsync ();
			Assert.Equal (new[] { true, true, true }, categories.Select (c => c.Subscribed));

			var events = categories.Single (c => c.Name == "Events");
			events.Subscribed = false;
			db.Update (events);
			// The reset makes the fetch below go to the server, which no longer has Offers.
			db.ResetRefreshTimeout ();
			await Backend.Edit (_env, data => data["pushCategories"].First (c => (string)c["Name"] == "Offers").Remove (), async () =>
			{
				var again = await db.FetchCategoriesAsync ();
				// The refresh drops the removed category and keeps Events unsubscribed as the user
				// set it.
				Assert.Equal (new[] { "News:True", "Events:False" }, again.Select (c => c.Name + ":" + c.Subscribed));
				// Tags come only from subscribed categories, so only News remains.
				Assert.Equal (new[] { "appId_101_cat_1" }, db.GetCategoryTagIds ());
			});

			events.Subscribed = true;
			db.Update (events);
			db.ResetRefreshTimeout ();
		}

		[Fact]
		public void FavoritesAreFilteredByAppTenantAndKind ()
		{
			var db = AppCore.FavoriteDB;
			// Favorites of app 901 without a tenant, with tenant 5, and as a shared-app entry for
			// tenant 5, plus one of app 902.
			var added = new[]
			{
				new Favorite { AppId = 901, Name = "Page", Url = "http://app.example/page" },
				new Favorite { AppId = 901, TenantId = 5, Name = "Tenant page", Url = "http://app.example/t5" },
				new Favorite { AppId = 901, TenantId = 5, IsSharedApp = true, Name = "Tenant five", Url = "http://app.example/five" },
				new Favorite { AppId = 902, Name = "Other app", Url = "http://other.example/page" },
			};
			foreach (var favorite in added)
			{
				Assert.True (db.AddFavorite (favorite));
			}
			try
			{
				// With no tenant given, both non-shared favorites of app 901 are listed, including
				// the tenant one. The shared entry and app 902 are left out.
				Assert.Equal (new[] { "Page", "Tenant page" }, db.GetFavorites (false, null, 901).Select (f => f.Name));
				Assert.Equal (new[] { "Tenant page" }, db.GetFavorites (false, 5, 901).Select (f => f.Name));
				// Asking for shared-app entries gives only the shared one.
				Assert.Equal (new[] { "Tenant five" }, db.GetFavorites (true, null, 901).Select (f => f.Name));
				// The id was set on the favorite by AddFavorite and maps back to tenant 5.
				Assert.Equal (5, db.GetTenantId (added[2].Id));
				Assert.True (db.IsExists ("http://app.example/five", true));
				// Without the shared flag, the shared entry's link is not found.
				Assert.False (db.IsExists ("http://app.example/five"));
			}
			finally
			{
				foreach (var favorite in added)
				{
					db.DeleteFavorite (favorite);
				}
			}
		}
	}
}
