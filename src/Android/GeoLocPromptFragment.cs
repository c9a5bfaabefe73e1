/*
 * Asks the user whether a web origin may use location, reports the answer to the WebView's
 * geolocation callback, and then removes itself through the hosting MainActivity. NewInstance puts
 * the origin in the arguments bundle and the callback in a property. Each of the three buttons
 * invokes the callback with a different allow/retain pair before dismissing.
 */
namespace GaldaLin.TouchApp.Viewer.Android {

	using global::Android.App;
	using global::Android.OS;
	using global::Android.Views;
	using global::Android.Widget;
	using global::Android.Webkit;

	using System;

	public class GeoLocPromptFragment : Fragment {

		private const string TAG = "GeoLocPrompt";

		/// <summary>
		/// Unlike the origin, the callback is not stored in Arguments; it lives only in this
		/// property.
		/// </summary>
		public GeolocationPermissions.ICallback GeoCallback { get; set; }

		public string Origin {
			get { return Arguments.GetString("origin"); }
		}

		public static GeoLocPromptFragment NewInstance(string origin, GeolocationPermissions.ICallback callback) {

			var fragment = new GeoLocPromptFragment { Arguments = new Bundle() };

			fragment.Arguments.PutString("origin", origin);
			fragment.GeoCallback = callback;

			return fragment;
		}

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
		}

		public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {

			var view =  inflater.Inflate(Resource.Layout.geolocation_prompt, container, false);

			// The origin is passed as the format argument of the prompt string resource.
			view.FindViewById<TextView>(Resource.Id.txt_prompt).Text = GetString(Resource.String.str_location_prompt, new Java.Lang.Object[] { Origin });
			view.FindViewById<Button>(Resource.Id.btn_prompt_no).Click += buttonNoClick;
			view.FindViewById<Button>(Resource.Id.btn_prompt_once).Click += buttonOnceClick;
			view.FindViewById<Button>(Resource.Id.btn_prompt_always).Click += buttonAlwaysClick;

			return view;
		}


		protected void buttonNoClick(object sender, EventArgs e) {

			if (GeoCallback != null) {
				// Deny, and do not retain the decision.
				GeoCallback.Invoke(Origin, false, false);
			}

			this.Dismiss();
		}

		protected void buttonOnceClick(object sender, EventArgs e) {

			if (GeoCallback != null) {
				// Allow for this request only: retain is false, so the grant is not remembered.
				GeoCallback.Invoke(Origin, true, false);
			}

			this.Dismiss();
		}

		protected void buttonAlwaysClick(object sender, EventArgs e) {

			if (GeoCallback != null) {
				// Allow and retain, so the grant persists beyond this page.
				GeoCallback.Invoke(Origin, true, true);
			}

			this.Dismiss();
		}

		protected void Dismiss() {

			(this.Activity as MainActivity).RemoveFragment(this);
		}	
	}
}
