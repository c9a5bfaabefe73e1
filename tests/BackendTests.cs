/*
 * Tests AppInfoCache against the test server, whose answers come from backend.json in the server
 * data folder. The Backend helpers change that file, the bundled AppInfo or the current AppInfo
 * for one test body, then restore the old state in a finally block. This means every class in the
 * "app" collection starts from the same data.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using GaldaLin.TouchApp.Viewer;
using GaldaLin.TouchApp.Viewer.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TouchApp.Tests
{
	/// <summary>
	/// The "app" collection stops these tests from running in parallel with other classes that
	/// change the same AppCore state and server files. It also supplies the shared TestEnv through
	/// the constructor.
	/// </summary>
	[Collection ("app")]
	public class BackendTests
	{
		readonly TestEnv _env;

		public BackendTests (TestEnv env)
		{
			_env = env;
		}

		[Fact]
		public async Task UpdateAppInfoCopiesTheServersValuesAndDisablesAnAppTheServerNoLongerHas ()
		{
			try
			{
				// The first update must report success and copy the server's MessagesAlias and
				// WebUrl; the WebUrl is expected to be resolved against the server's BaseUrl.
				Assert.True (await AppInfoCache.UpdateAppInfo (true));
				Assert.Equal ("News", AppCore.CurrentAppInfo.MessagesAlias);
				Assert.Equal (_env.Server.BaseUrl + "sites/normal/index.html", AppCore.CurrentAppInfo.WebUrl);
				Assert.False (AppCore.IsDisabled);

				// An invalid start url is logged and left out; the update still goes through.
				await Backend.Edit (_env, data => data["apps"].First (a => (int)a["id"] == 101)["info"]["WebUrl"] = "~/sites/{page}.html",
					async () => Assert.True (await AppInfoCache.UpdateAppInfo (true)));
				Assert.Equal (_env.Server.BaseUrl + "sites/normal/index.html", AppCore.CurrentAppInfo.WebUrl);

				// A server error is no answer: the app stays as it was.
				await Backend.Edit (_env, data => data["apps"].First (a => (int)a["id"] == 101)["info"] = null,
					() => Assert.ThrowsAsync<WebException> (() => AppInfoCache.UpdateAppInfo (true)));
				Assert.False (AppCore.IsDisabled);

				// With app 101 gone from the apps list, the update still reports success but
				// disables the app and clears CanPreview, while the MessagesAlias stays as it was.
				await Backend.Edit (_env, data => data["apps"].First (a => (int)a["id"] == 101).Remove (),
					async () => Assert.True (await AppInfoCache.UpdateAppInfo (true)));
				Assert.True (AppCore.IsDisabled);
				Assert.False (AppCore.CurrentAppInfo.CanPreview);
				Assert.Equal ("News", AppCore.CurrentAppInfo.MessagesAlias);
			}
			finally
			{
				// Whatever failed, the timeout is reset and the bundled AppInfo is saved as
				// current again, so the next test does not start from a disabled or edited app.
				AppInfoCache.ResetAppInfoTimeout ();
				await AppCore.SaveAppInfo (AppCore.BundleAppInfo.StreamCopy ());
			}
		}

		[Fact]
		public async Task PreviewFindsTheAppByEmailAndId ()
		{
			// In a preview build the lookup takes an email and an app id; an unknown pair gives
			// null rather than an exception.
			await Backend.AsBuild (info => info.Build = AppInfo.BuildType.Preview, async () =>
			{
				Assert.Null (await AppInfoCache.GetAppInfoAsync ("nobody@example.com", "999"));
				Assert.Equal (_env.Server.BaseUrl + "sites/preview/index.html", (await AppInfoCache.GetAppInfoAsync ("preview@touchapp.example", "202")).WebUrl);
			});

			// The view lookup is called with the email in different letter case from the one above
			// and is still expected to find the app. An unknown email should raise a SoapException
			// or a subtype of it.
			var view = await AppInfoCache.GetAppViewAsync ("Preview@TouchApp.example", "202");
			Assert.Equal (_env.Server.BaseUrl + "images/splash-preview.png", view.Properties.AndroidProperties.ImageSplash);
			await Assert.ThrowsAnyAsync<SoapException> (() => AppInfoCache.GetAppViewAsync ("nobody@example.com", "202"));
		}
	}

	static class Backend
	{
		// Runs test while the backend stand-in answers from an edited copy of its data.
		public static async Task Edit (TestEnv env, Action<JObject> edit, Func<Task> test)
		{
			string file = Path.Combine (env.ServerDataDir, "backend.json");
			// The text is kept exactly as read, so the finally block restores the file as it was
			// rather than a reserialized form.
			string original = File.ReadAllText (file);
			var data = JObject.Parse (original);
			edit (data);
			File.WriteAllText (file, data.ToString ());
			try
			{
				await test ();
			}
			finally
			{
				File.WriteAllText (file, original);
			}
		}

		// Runs test in another build: the bundled AppInfo changed as that build's appinfo.xml changes it, with no other saved yet.
		public static async Task AsBuild (Action<AppInfo> change, Func<Task> test)
		{
			// The bundle is swapped through the private mBundleAppInfo field; if that field is
			// renamed, GetField returns null and SetValue throws.
			var field = typeof (AppCoreBase).GetField ("mBundleAppInfo", BindingFlags.NonPublic | BindingFlags.Instance);
			var bundle = AppCore.BundleAppInfo;
			var build = bundle.StreamCopy ();
			change (build);
			field.SetValue (AppCore.Instance, build);
			await AppCore.SaveAppInfo (build.StreamCopy ());
			try
			{
				await test ();
			}
			finally
			{
				field.SetValue (AppCore.Instance, bundle);
				await AppCore.SaveAppInfo (bundle.StreamCopy ());
				// Clears the tenant and tag preferences so that a choice made inside the other
				// build does not carry over into later tests.
				PersistentLayer.Instance.Edit ().RemoveKey ("current_tenant").RemoveKey ("tags").Commit ();
			}
		}

		// Runs test with the current AppInfo being that of another app.
		public static async Task AsApp (int appId, Func<Task> test)
		{
			var saved = AppCore.CurrentAppInfo;
			var info = saved.StreamCopy ();
			info.AppId = appId;
			await AppCore.SaveAppInfo (info);
			try
			{
				await test ();
			}
			finally
			{
				await AppCore.SaveAppInfo (saved);
			}
		}
	}
}
