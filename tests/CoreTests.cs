/*
 * Tests DroidCore through BuildCore, which gives each core its own temporary data folder and
 * applies a build change to the bundled AppInfo as it loads. Tenants are written into that
 * folder's tenants.db and made current through the current_tenant preference. ShareContent,
 * AppOrTenantId and reloading a saved AppInfo are then checked against them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GaldaLin.TouchApp.Viewer;
using GaldaLin.TouchApp.Viewer.Utils;
using SQLite;
using Xunit;

namespace TouchApp.Tests
{
	[Collection ("app")]
	public class CoreTests
	{
		/// <summary>The app's own core over a data folder of its own, with the bundled AppInfo changed into another build.</summary>
		class BuildCore : DroidCore
		{
			readonly Action<AppInfo> _build;
			/// <summary>
			/// Field initializers run before the base constructor, so DataPath already names the
			/// new folder if the base constructor reads it; the N format gives a GUID without
			/// hyphens.
			/// </summary>
			readonly string _dataPath = Directory.CreateDirectory (Path.Combine (Path.GetTempPath (), "core-" + Guid.NewGuid ().ToString ("N"))).FullName;

			public BuildCore (Action<AppInfo> build)
			{
				_build = build;
			}

			public override string DataPath => _dataPath;

			protected override AppInfo LoadBundleAppInfo ()
			{
				var info = base.LoadBundleAppInfo ();
				_build (info);
				return info;
			}
		}

		public CoreTests (TestEnv env)
		{
		}

		static void WithCurrentTenant (BuildCore core, Tenant tenant, Action test)
		{
			using (var db = new SQLiteConnection (Path.Combine (core.DataPath, "tenants.db")))
			{
				db.CreateTable<Tenant> ();
				// InsertOrReplace lets repeated calls with tenant id 7 overwrite the row instead
				// of failing on the duplicate id.
				db.InsertOrReplace (tenant);
			}
			PersistentLayer.Instance.Edit ().PutInt ("current_tenant", tenant.Id).Commit ();
			try
			{
				test ();
			}
			finally
			{
				// The preference is global, so it is removed even when the test fails.
				PersistentLayer.Instance.Edit ().RemoveKey ("current_tenant").Commit ();
			}
		}

		[Fact]
		public void ShareContentTakesTheCurrentTenantsLinkInAMultiTenantBuild ()
		{
			var core = new BuildCore (info =>
			{
				info.IsMultiTenant = true;
				info.ShareContent = "Get our app at http://app.example/get";
			});
			// Without a current tenant the build's own text is shared. With North current, the
			// test expects the build's link to be swapped for the link in North's share content.
			Assert.Equal ("Get our app at http://app.example/get", core.ShareContent);

			WithCurrentTenant (core, new Tenant { Id = 7, Name = "North", Url = "http://north.example/", ShareContent = "North http://north.example/get" },
				() => Assert.Equal ("Get our app at http://north.example/get", core.ShareContent));
			// A tenant without share content, or a build without it, has nothing to share.
			WithCurrentTenant (core, new Tenant { Id = 8, Name = "South", Url = "http://south.example/" },
				() => Assert.Null (core.ShareContent));
			var unshared = new BuildCore (info => { info.IsMultiTenant = true; info.ShareContent = null; });
			WithCurrentTenant (unshared, new Tenant { Id = 7, Name = "North", Url = "http://north.example/", ShareContent = "North http://north.example/get" },
				() => Assert.Null (unshared.ShareContent));

			// Whitespace-only share content counts as none.
			var empty = new BuildCore (info => info.ShareContent = " ");
			Assert.Null (empty.ShareContent);
		}

		[Fact]
		public async Task AppOrTenantIdFollowsTheBuild ()
		{
			var single = new BuildCore (info => info.AppId = 101);
			Assert.Equal (101, single.AppOrTenantId);

			var multi = new BuildCore (info => { info.AppId = 300; info.IsMultiTenant = true; });
			// In a multi-tenant build the current tenant's id 31 is expected, not the AppId 300.
			WithCurrentTenant (multi, new Tenant { Id = 31, Name = "South", Url = "http://south.example/" },
				() => Assert.Equal (31, multi.AppOrTenantId));

			var preview = new BuildCore (info => info.Build = AppInfo.BuildType.Preview);
			var previewed = preview.CurrentAppInfo.StreamCopy ();
			previewed.AppId = 202;
			// A preview build answers with the id 202 of the AppInfo saved as current, rather than
			// the bundle's id.
			await preview.SaveAppInfo (previewed);
			Assert.True (preview.IsPreviewApp);
			Assert.Equal (202, preview.AppOrTenantId);
		}

		[Fact]
		public async Task SavedAppInfoIsTheCurrentOneAfterAReload ()
		{
			var core = new BuildCore (info => { });
			var info = core.CurrentAppInfo.StreamCopy ();
			info.WebUrl = "http://saved.example/";
			info.IsActive = false;
			await core.SaveAppInfo (info);

			// After the reload the current AppInfo is a new object with the saved values. IsActive
			// false shows as IsDisabled, and the bundle keeps its own WebUrl.
			core.ReloadAppInfo ();

			Assert.NotSame (info, core.CurrentAppInfo);
			Assert.Equal ("http://saved.example/", core.CurrentAppInfo.WebUrl);
			Assert.True (core.IsDisabled);
			Assert.NotEqual ("http://saved.example/", core.BundleAppInfo.WebUrl);
		}
	}
}
