/*
 * Displays a bundled HTML demo page in a WebView below a toolbar whose up button returns to
 * ChoosePreviewActivity.
 */
namespace GaldaLin.TouchApp.Viewer.Android {
	using global::Android.App;
	using global::Android.OS;
	using global::Android.Support.V7.App;
	using global::Android.Support.V7.Widget;
	using global::Android.Webkit;


	[Activity(Label = "Features", ParentActivity = typeof(ChoosePreviewActivity))]
	public class FeaturesActivity : AppCompatActivity {

		private const string TAG = "FeaturesActivity";

		protected override void OnCreate(Bundle savedInstanceState) {

			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_features);

			var toolbar = this.FindViewById<Toolbar>(Resource.Id.toolbar);
			this.SetSupportActionBar(toolbar);
			this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			var wvDemo = this.FindViewById<WebView>(Resource.Id.wvDemo);
			wvDemo.LoadUrl("file:///android_asset/Demo/home.html");
		}
	}
}
