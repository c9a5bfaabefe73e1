/*
 * Android implementation of the app core. It keeps files in the app's private "data" directory and
 * opens one SQLite database per store there on first use. It reads the bundled appinfo.xml and
 * buildinfo.xml from assets and works out the WebView user agent. On older Android versions the
 * user agent needs a WebView built on the main thread, so background callers post that work to the
 * main looper and wait for it.
 */
using System.IO;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;

using SQLite;

namespace GaldaLin.TouchApp.Viewer
{
	class DroidCore : AppCoreBase
	{
		const string TAG = nameof(DroidCore);

		string _dataPath;
		
		string _defaultUserAgent;

		PushLogDB _pushDB;
		TenantDB _tenantDB;
		FavoriteDB _favoriteDB;

		public override string DataPath
		{
			get
			{
				if (_dataPath == null)
				{
					// Taken once from the context's private directory and then reused; the
					// databases and appinfo.xml live under it.
					_dataPath = Application.Context.GetDir("data", FileCreationMode.Private).AbsolutePath;
				}

				return _dataPath;
			}
		}

		public override Utils.IFileSystemAdapter FileSys => Utils.DefaultFileSystemAdapter.Instance;

		public override IPushLogDB PushLogDB
		{
			get
			{
				if (_pushDB == null)
				{
					string dbPath = Path.Combine (DataPath, "PushLog.db");
					// Each store gets its own connection, opened on first access and then reused.
					_pushDB = new PushLogDB (new SQLiteConnection (dbPath, false));
				}

				return _pushDB;
			}
		}

		public override ITenantDB TenantDB
		{
			get
			{
				if (_tenantDB == null)
				{
					string dbPath = Path.Combine (DataPath, "tenants.db");
					_tenantDB = new TenantDB (new SQLiteConnection (dbPath, false));
				}

				return _tenantDB;
			}
		}

		public override IFavoriteDB FavoriteDB
		{
			get
			{
				if (_favoriteDB == null)
				{
					string dbPath = Path.Combine (DataPath, "favorites.db");
					_favoriteDB = new FavoriteDB (new SQLiteConnection (dbPath, false));
				}

				return _favoriteDB;
			}
		}	
		protected override AppInfo LoadBundleAppInfo()
		{
			using (Stream assetStream = global::Android.App.Application.Context.Assets.Open ("appinfo.xml"))
			{
				return AppInfo.FromStream (assetStream);
			}
		}

		protected override BuildInfo LoadBuildInfo()
		{
			using (Stream assetStream = global::Android.App.Application.Context.Assets.Open ("buildinfo.xml"))
			{
				return BuildInfo.FromStream (assetStream);
			}
		}

		readonly object _uaLock = new object ();
		public override string DefaultUserAgent
		{
			get
			{
				if (_defaultUserAgent == null)
				{
					// From API 17 (Jelly Bean MR1) on, the default can be read without building a
					// WebView.
					if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
					{
						_defaultUserAgent = global::Android.Webkit.WebSettings.GetDefaultUserAgent(global::Android.App.Application.Context);
					}
					else if (global::Android.OS.Looper.MyLooper() == global::Android.OS.Looper.MainLooper)
					{
						// The main thread makes it itself, without the lock that a background thread holds while it waits on the main thread
						SetDefaultUserAgent ();
					}
					else
					{
						lock (_uaLock)
						{
							// Background callers queue on the lock and check again, so only the
							// first one waits on the main thread to build the value.
							if (_defaultUserAgent != null)
							{
								return _defaultUserAgent;
							}

							SetDefaultUserAgent ();
						}
					}
				}

				return _defaultUserAgent;
			}
		}

		void SetDefaultUserAgent ()
		{
			if (global::Android.OS.Looper.MyLooper() == global::Android.OS.Looper.MainLooper)
			{
				MakeWebviewAndGetDefaultUA (null);
				return;
			}

			// Posts the WebView creation to the main looper and blocks until it signals, because a
			// WebView must be made on the main thread.
			global::Android.OS.Handler h = new global::Android.OS.Handler (global::Android.OS.Looper.MainLooper);
			using (ManualResetEventSlim mre = new ManualResetEventSlim ())
			{
				h.Post (() => MakeWebviewAndGetDefaultUA (mre));
				mre.Wait ();
			}
		}

		void MakeWebviewAndGetDefaultUA (ManualResetEventSlim mre)
		{
			var wv = new global::Android.Webkit.WebView (global::Android.App.Application.Context);
			// The temporary WebView exists only to read its user-agent string and is destroyed
			// right after.
			_defaultUserAgent = wv.Settings.UserAgentString;
			wv.Destroy ();
			wv.Dispose ();
			wv = null;

			if (mre != null)
			{
				// Wakes the background thread blocked in SetDefaultUserAgent; mre is null when
				// this runs directly on the main thread.
				mre.Set ();
			}
		}

		public override IAnalytics Analytics { get; } = new Android.DroidAnalytics();
	}
}
