/*
 * Launch entry point shown under the splash theme. On resume it logs the analytics and unread push
 * status in parallel, then opens ChoosePreviewActivity or MainActivity and finishes itself.
 */
namespace GaldaLin.TouchApp.Viewer.Android {
	using System.Threading.Tasks;

	using global::Android.App;
	using global::Android.Content;
	using global::Android.OS;
	using global::Android.Support.V7.App;
    using ME.Leolin.Shortcutbadger;

    /// <summary>
    /// NoHistory keeps this activity off the back stack, so pressing back on the next screen does
    /// not return here.
    /// </summary>
    [Activity(MainLauncher = true, Icon = "@drawable/icon", Theme = "@style/SplashTheme", NoHistory = true)]
	public class LauncherActivity : AppCompatActivity {

		const string TAG = "LauncherActivity";

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
		}

		protected async override void OnResume() {

			base.OnResume();

			var analyticsTask = Task.Run(() => {
				if (string.IsNullOrWhiteSpace(AppCore.Analytics.TrackerId)) {
					TraceLog.Info(TAG, "No TrackerId Set for Analytics");
				} else {
					TraceLog.Info(TAG, "TrackerId Set for Analytics");
				}
			});

			var pushDBTask = Task.Run(() => {
				TraceLog.Info(TAG, "{0} Unread push messages", AppCore.PushLogDB.GetNewLogCount());
			});

			// Both logging tasks run on the thread pool and are awaited, so the next screen starts
			// only after both finish.
			await Task.WhenAll(new[] { analyticsTask, pushDBTask });

			Intent intent = null;
			if (AppCore.IsPreviewApp) {

				intent = new Intent(this, typeof(ChoosePreviewActivity));
			} else {

				intent = new Intent(this, typeof(MainActivity));
			}
			intent.AddFlags(ActivityFlags.NoUserAction);

			// Start main activity and close this one
			this.StartActivity(intent);
			this.Finish();
		}
	}
}
