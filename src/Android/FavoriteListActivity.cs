/*
 * Shows the favorites screen: a toolbar titled from the app info, one hidden tab, and a ViewPager
 * whose pages come from FavoritePagerAdapter. The tab layout and the pager are kept in step in
 * both directions. Pager swipes update the selected tab through the stock page-change listener,
 * and tab selections move the pager. The tab count passed to the adapter is taken after the single
 * tab is added, so it is 1.
 */
namespace GaldaLin.TouchApp.Viewer.Android {

	using global::Android.App;
	using global::Android.Content;
	using global::Android.Views;
	using global::Android.Support.Design.Widget;
	using global::Android.Support.V4.View;
	using global::Android.Support.V7.App;
	using global::Android.Support.V7.Widget;
	using global::Android.OS;

	using SupportFragment = global::Android.Support.V4.App.Fragment;
	using global::Android.Support.V4.App;
	using GaldaLin.TouchApp.Viewer.Android.Adapters;
    using SupportToolBar = global::Android.Support.V7.Widget.Toolbar;

    /// <summary>
    /// Orientation changes are declared as handled, so rotating the device does not recreate the
    /// activity and rerun OnCreate.
    /// </summary>
    [Activity(Label = "FavoriteListActivity", ParentActivity = typeof(SettingsActivity), ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation)]
	public class FavoriteListActivity : AppCompatActivity {

        SupportToolBar _toolBar;

        private ViewPager viewPager;
        private TabLayout tabLayout;
		private FavoritePagerAdapter pageAdapter;

        protected override void OnCreate(Bundle savedInstanceState) {

            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.favorites_list);

            this._toolBar = this.FindViewById<SupportToolBar>(Resource.Id.toolbar);
            SetSupportActionBar(this._toolBar);
            // A blank or whitespace-only configured title falls back to the fixed word. Either way
            // the title is upper-cased, so a configured title of "My Picks" shows as "MY PICKS".
            SupportActionBar.Title = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.FavoritesTitle)
                ? "Favorites".ToUpper()
                : AppCore.CurrentAppInfo.FavoritesTitle.ToUpper();
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            tabLayout = FindViewById<TabLayout>(Resource.Id.favorites_tabs);

            // Only the two exact lowercase values lock the orientation. Any other value, including
            // null, leaves the requested orientation unchanged.
            switch (AppCore.CurrentAppInfo.Orientation) {
                case "landscape":
                    this.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
                    break;
                case "portrait":
                    this.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
                    break;
            }

			// The screen view is reported with the final upper-cased title, so this call must come
			// after the title is set.
			AppCore.Analytics.SendScreenView(SupportActionBar.Title);

			// hiding tab bar as per requirement.
			this.tabLayout.AddTab(this.tabLayout.NewTab().SetText("My App Screens"));
			this.tabLayout.SetForegroundGravity(GravityFlags.Fill);
			// The tab is added before hiding, so TabCount is 1 when the adapter is built. Hiding
			// only removes it from view.
			this.tabLayout.Visibility = ViewStates.Gone;
			
			viewPager = FindViewById<ViewPager>(Resource.Id.favoritesViewPager);
            pageAdapter = new FavoritePagerAdapter(SupportFragmentManager, tabLayout.TabCount, this);


            viewPager.Adapter = pageAdapter;

            viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabLayout));
            // Selecting a tab scrolls the pager smoothly to the same index. With the page listener
            // above, this keeps both views on the same position.
            tabLayout.TabSelected += (sender, e) => {

                viewPager.SetCurrentItem(e.Tab.Position, true);
            };
        }

		protected override void OnStart() {
			base.OnStart();
		}

		protected override void OnDestroy() {
            
			base.OnDestroy();

			// Clearing the fields after base.OnDestroy drops the activity's references to the
			// views and the adapter.
			this.viewPager = null;
			this.tabLayout = null;
			this.pageAdapter = null;
		}
	}
}
