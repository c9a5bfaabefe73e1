/*
 * Lets the user rename or delete one saved favorite, found by the page URL passed in the
 * "FavoriteUrl" intent extra. OnCreate sets up the toolbar, applies the app-wide orientation and
 * loads the favorite into the name field. The menu handlers then act on that loaded _favorite
 * through AppCore.FavoriteDB. After a delete or a valid save they navigate up to
 * FavoriteListActivity.
 */
namespace GaldaLin.TouchApp.Viewer.Android {
	using System;

	using global::Android.Content;
	using global::Android.OS;
	using global::Android.Support.Design.Widget;
	using global::Android.Support.V4.App;
	using global::Android.Support.V7.App;
	using global::Android.Support.V7.Widget;
	using global::Android.Views;
	using global::Android.Widget;

	using AlertDialog = global::Android.Support.V7.App.AlertDialog;
	using Toolbar = global::Android.Support.V7.Widget.Toolbar;

	/// <summary>
	/// Orientation is listed in ConfigurationChanges, so rotating does not recreate the activity;
	/// the switch in OnCreate may still lock the orientation.
	/// </summary>
	[global::Android.App.Activity(Label = "FavoriteDetailsActivity", ParentActivity = typeof(FavoriteListActivity), ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation)]
	public class FavoriteDetailsActivity : AppCompatActivity {

		private Toolbar _toolBar;
		private AppCompatEditText _txtName;
		private TextInputLayout _txtNameWrapper;
		private TextInputLayout _txtURLWrapper;
		private string _pageUrl;

		private const string TAG = "FavoriteDetailsActivity";
		/// <summary>
		/// Loaded once in OnCreate and shared by both menu actions; the save branch edits it in
		/// place before writing it back.
		/// </summary>
		private Favorite _favorite;

		protected override void OnCreate(Bundle savedInstanceState) {

			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.favorites_details);

			this._toolBar = FindViewById<Toolbar>(Resource.Id.toolbar);
			this._txtName = FindViewById<AppCompatEditText>(Resource.Id.txt_favorites_name);
			this._txtNameWrapper = FindViewById<TextInputLayout>(Resource.Id.input_layout_favorites_name);
			this._txtNameWrapper.SetHintTextAppearance(Resource.Style.Fonts_SubTextLarge);
			this._txtURLWrapper = FindViewById<TextInputLayout>(Resource.Id.input_favorites_url);
			this._txtURLWrapper.SetHintTextAppearance(Resource.Style.Fonts_SubTextLarge);

			this.SetSupportActionBar(this._toolBar);
			this.SupportActionBar.Title = "EDIT FAVORITE";
			this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			AppCore.Analytics.SendScreenView("Edit Favorite");

			// Any orientation value other than "landscape" or "portrait" leaves
			// RequestedOrientation unchanged, so the system default applies.
			switch(AppCore.CurrentAppInfo.Orientation) {

				case "landscape":
					this.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
					break;
				case "portrait":
					this.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
					break;
			}

			// The ?? turns an absent extra into an empty string, so one IsNullOrEmpty check covers
			// both cases.
			this._pageUrl = this.Intent.GetStringExtra("FavoriteUrl") ?? string.Empty;
			if(string.IsNullOrEmpty(this._pageUrl)) {

				TraceLog.Error(TAG, "Favorite Page Url not passed to the activity");
				return;
			}

			this._favorite = AppCore.FavoriteDB.FindFavoriteByUrl(this._pageUrl);
			_txtName.Text = this._favorite.Name;
        }

		public override bool OnCreateOptionsMenu(IMenu menu) {

			this.MenuInflater.Inflate(Resource.Menu.favorite_details, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {

			if(item?.ItemId == Resource.Id.menuitem_delete) {

                AppCore.Analytics.SendEvent("Favorites", "Delete Favorite");

				// Built from the text field before the delete, so the toast names what is on
				// screen, which can differ from the stored name if it was edited without saving.
				var msg = string.Format("{0} removed from favorites", _txtName.Text);

				AppCore.FavoriteDB.DeleteFavorite(this._favorite);

				var t = Toast.MakeText(this, msg, ToastLength.Short);
				// Offsetting by the toolbar height places the toast at the top right, just below
				// the toolbar.
				t.SetGravity(GravityFlags.Top | GravityFlags.Right, 0, _toolBar.Height);
				t.Show();
				NavUtils.NavigateUpFromSameTask(this);
			} else if(item?.ItemId == Resource.Id.menuitem_save) {

				// Built before _favorite.Name is overwritten below, so {0} is still the old name;
				// renaming "Home" to "Start" yields "Home changed to Start.".
				var msg = string.Format("{0} changed to {1}.", this._favorite.Name, this._txtName.Text);

				// An empty name shows a non-cancelable alert and stays on this screen; nothing is
				// saved and no navigation happens.
				if (_txtName.Text == "") {
					AlertDialog.Builder alert = new AlertDialog.Builder(this);
					alert.SetMessage("Name cannot be empty.")
						.SetTitle("")
						.SetPositiveButton(global::Android.Resource.String.Ok, (s, e) => { alert.Dispose(); })
						.SetCancelable(false)
						.Show();
				} else {
                    AppCore.Analytics.SendEvent("Favorites", "Edit Favorite");

                    this._favorite.Name = this._txtName.Text;

					var t = Toast.MakeText(this, msg, ToastLength.Short);
					t.SetGravity(GravityFlags.Top | GravityFlags.Right, 0, _toolBar.Height);
					t.Show();

					AppCore.FavoriteDB.UpdateFavorite(this._favorite);

					NavUtils.NavigateUpFromSameTask(this);
				}
			}
			// Handled items also return the base handler's result rather than true.
			return base.OnOptionsItemSelected(item);
		}

	}
}
