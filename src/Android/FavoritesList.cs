/*
 * Supplies the list adapters and small views for the favorites, push-category and push-log
 * screens. Each adapter fills a private list from an AppCore database in its reset method, then
 * calls NotifyDataSetChanged so the bound ListView redraws its rows through GetView. The favorites
 * and category adapters reuse recycled row views, so each keeps a dictionary from a child view to
 * the handler it last received and removes that handler before attaching a new one. Opening a
 * shared-app favorite loads its tenant, stores it as the current tenant and restarts MainActivity
 * on a cleared task. PushCategoryListActivity binds the category adapter in OnCreate and refills
 * it on each OnStart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views.Animations;
using Android.Animation;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GaldaLin.TouchApp.Viewer.Android;
using GaldaLin.TouchApp.PushLog;
using AlertDialog = Android.App.AlertDialog;
using Android.Util;
using Android.Graphics;
using Color = Android.Graphics.Color;


namespace GaldaLin.TouchApp.Viewer.Android
{

    /// <summary>
    /// In shared-app mode this lists tenants, with a master entry first, and its row icon deletes
    /// entries; otherwise it lists saved favorites and the row icon opens an edit screen.
    /// </summary>
    public class FavoriteAdapter : BaseAdapter<Favorite>
	{
        private global::Android.App.Activity _ctx;
        private bool _isSharedApp;
        private List<Favorite> _favorites = new List<Favorite>();
        /// <summary>
        /// Maps each recycled image view to the Click handler last attached to it, so GetView can
        /// detach it before binding a new item; without this a reused row would keep firing
        /// handlers for every item it had shown.
        /// </summary>
        private Dictionary<View, EventHandler> _clicks = new Dictionary<View, EventHandler>();
        /// <summary>
        /// Guards the clear-and-refill in ResetFavorites; the indexer and GetView read the list
        /// without taking it.
        /// </summary>
        private readonly object _lock = new object();
        private const string TAG = "Favorite Adapter";

        public FavoriteAdapter(Activity ctx, bool isSharedApp) : base()
		{
            _isSharedApp = isSharedApp;
            _ctx = ctx;
        }

        public override Favorite this[int index]
        {
            get { return _favorites[index]; }
        }

        public override int Count
        {
            get { return _favorites.Count; }
        }

        public override long GetItemId(int position)
        {
            return _favorites[position].Id;
        }

        /// <summary>
        /// Returning true relies on every Favorite.Id in the list being distinct, including the
        /// master tenant id added in shared-app mode.
        /// </summary>
        public override bool HasStableIds
        {
            get { return true; }
        }

        /// <summary>
        /// Rebuilds the list under _lock, then notifies the ListView outside the lock. The tenant
        /// filter ends up null for a single-tenant app, 0 for a multi-tenant app with no current
        /// tenant, and the current tenant's id otherwise. In shared-app mode it is forced back to
        /// null. For example, multi-tenant with current tenant 7 and not shared gives
        /// GetFavorites(false, 7, appId).
        /// </summary>
        public void ResetFavorites()
        {
            lock (_lock)
            {
                _favorites.Clear();                
                // Starts as a null int?, the value kept when the app is not multi-tenant.
                var tenantId = new int?();
                if (AppCore.IsMulti)
                {
                    tenantId = 0;
                }
                if (AppCore.IsMulti && AppCore.TenantDB.CurrentTenant != null)
                {
                    tenantId = AppCore.TenantDB.CurrentTenant.Id;
                }
                // Shared-app mode prepends a synthetic entry built from the master tenant, then
                // passes a null tenant filter to GetFavorites.
                if (_isSharedApp)
                {
                    var masterTenant = AppCore.TenantDB.ConstructMasterTenant();
                    _favorites.Add(new Favorite { Id = masterTenant.Id, IsSharedApp = true, Name = masterTenant.Name, Url = masterTenant.Url });
                    tenantId = null;
                }
                TraceLog.Debug(TAG, "Adding tenants/url to list");
                _favorites.AddRange(AppCore.FavoriteDB.GetFavorites(_isSharedApp, tenantId, AppCore.CurrentAppInfo.AppId));
            }
            // Called after the lock is released so the redraw, which calls back into GetView, runs
            // without holding it.
            NotifyDataSetChanged();
        }
        
        /// <summary>
        /// Binds one row and rewires its two icons. A new animator is created on each call and
        /// shared by both handlers of this row. If convertView is null and _ctx is also null,
        /// nothing is inflated and null is returned.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Runs from 100 to 40 over 150 ms; AnimateBtn divides by 100, so the icon fades from
            // alpha 1.0 to 0.4.
            var animator = ValueAnimator.OfInt(100, 40);
            animator.SetDuration(150);
            // Handed to TenantHelper so LoadTenant can trigger push registration for the newly
            // loaded tenant.
            Action push = () => { RegisterForTenantPush(); };
            if (convertView == null && _ctx != null)
                convertView = _ctx.LayoutInflater.Inflate(Resource.Layout.favorite_item, parent, false);
            if (convertView != null)
            {
                var textName = convertView.FindViewById<TextView>(Resource.Id.text1);
                textName.Text = this[position].Name;
                var textUrl = convertView.FindViewById<TextView>(Resource.Id.text2);
                textUrl.Text = this[position].Url;
                // Captured by both click closures, so each handler acts on the item bound in this
                // call until the row is rebound.
                var fav = this[position];
                var imageEdit = convertView.FindViewById<ImageView>(Resource.Id.edit_image);
                // Non-focusable icons keep the row itself able to receive list item clicks while
                // the icons still take their own clicks.
                imageEdit.Focusable = false;
                imageEdit.FocusableInTouchMode = false;
                imageEdit.Clickable = true;                
                // Detaches the handler left from the item this recycled view showed before; the
                // next line records and attaches the new one in one expression.
                if (_clicks.TryGetValue(imageEdit, out var editClick)) imageEdit.Click -= editClick;
                imageEdit.Click += _clicks[imageEdit] = (sender, e) =>
                {
                    AnimateBtn(animator, imageEdit);
                    // In shared-app mode the edit icon acts as delete: the favorite is removed
                    // from the database and the whole list is rebuilt.
                    if (_isSharedApp) 
                    {
                        AppCore.FavoriteDB.DeleteFavorite(fav);
                        ResetFavorites();
                    } 
                    else
                    {
                        AppCore.Analytics.SendEvent("Favorites", "Edit Favorite", null);
                        var intent = new Intent(_ctx, typeof(FavoriteDetailsActivity));
                        intent.PutExtra("FavoriteUrl", fav.Url);
                        _ctx.StartActivity(intent);
                    }                    
                };
                
                // Reset to Visible first because a recycled row may have been hidden for a master
                // entry it showed earlier.
                imageEdit.Visibility = ViewStates.Visible;
                // Since && binds tighter than ||, the icon is hidden for an entry named "Master"
                // only in shared-app mode, but for an entry matching MasterAppAlias in either
                // mode.
                if ((_isSharedApp && fav.Name == "Master" || fav.Name == AppCore.CurrentAppInfo.MasterAppAlias))
                {
                    imageEdit.Visibility = ViewStates.Gone;
                } 
                else if (_isSharedApp)
                {
                    imageEdit.SetImageResource(Resource.Drawable.delete);
                    imageEdit.SetPadding(3, 3, 3, 3);
                }

                var imageOpen = convertView.FindViewById<ImageView>(Resource.Id.star_image);
                imageOpen.Focusable = false;
                imageOpen.FocusableInTouchMode = false;
                imageOpen.Clickable = true;
                if (_clicks.TryGetValue(imageOpen, out var openClick)) imageOpen.Click -= openClick;
                // An async event handler, so code after the await resumes after LoadTenant
                // finishes, and the row may have been rebound to another item by then.
                imageOpen.Click += _clicks[imageOpen] = async (sender, e) =>
                {
                    var openIntent = new Intent(_ctx, typeof(MainActivity));
                    if (_isSharedApp)
                    {
                        AnimateBtn(animator, imageOpen);
                        Tenant fTenant;
                        // Master rows are rebuilt from ConstructMasterTenant; other rows are
                        // looked up by TenantId, with 0 used when it has no value.
                        if ((fav.Name == "Master" || fav.Name == AppCore.CurrentAppInfo.MasterAppAlias))
                        {
                            fTenant = AppCore.TenantDB.ConstructMasterTenant();
                        }
                        else
                        {
                            fTenant = AppCore.TenantDB.FindTenant(fav.TenantId.HasValue ? fav.TenantId.Value : 0);
                        }
                        // When no tenant is found, the user gets a short toast and nothing else
                        // changes.
                        if (fTenant == null)
                        {
                            Toast.MakeText(_ctx, "An error occured, try again later", ToastLength.Short).Show();
                            return;
                        }

                        // Stores the tenant id before loading so the current tenant is already set
                        // when LoadTenant and the restarted MainActivity run.
                        PersistentLayer.Instance.Edit().PutInt("current_tenant", fTenant.Id).Commit(); //make sure to set the current tenant
                        var helper = new TenantHelper(push);
                        var result = await helper.LoadTenant(fTenant);
                        string msg;
                        string status;
                        result.TryGetValue("Message", out msg);
                        result.TryGetValue("Status", out status);
                        // Loading counts as failed only when Status is "Failed" and Message is
                        // non-empty; a missing Message lets the flow go on to open MainActivity.
                        if (!String.IsNullOrEmpty(msg) && !String.IsNullOrEmpty(status) && status == "Failed")
                        {
                            Toast.MakeText(_ctx, msg, ToastLength.Long).Show();
                            return;
                        }
                        openIntent = new Intent(_ctx, typeof(MainActivity));
                        if(fTenant!= null && !String.IsNullOrEmpty(fTenant.Url))
                        {
                            openIntent.PutExtra("url", fTenant.Url);
                        }
                        // NewTask with ClearTask clears the back stack, so MainActivity starts
                        // fresh for the new tenant instead of returning to stale screens.
                        openIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                        _ctx.StartActivity(openIntent);
                        fTenant = null;
                    }
                    else
                    {
                        AppCore.Analytics.SendEvent("Favorites", "Open Favorite", null);
                        AnimateBtn(animator, imageOpen);
                        // Non-shared favorites are opened by passing their id under "FavId" rather
                        // than a URL.
                        openIntent.PutExtra("FavId", fav.Id);
                        _ctx.StartActivity(openIntent);
                    }
                };
                
            }
            return convertView;
        }

        /// <summary>
        /// An async void method run as the TenantHelper callback: it resets the push-log refresh
        /// timeout, then runs registration on a thread-pool task with the tenant notify list.
        /// </summary>
        public async void RegisterForTenantPush()
        {
            AppCore.PushLogDB.ResetRefreshTimeout();
            await Task.Run(() =>
            {
                return Push.FcmAzure.RegisterAzureAsync(_ctx, AppCore.TenantDB.NotifyList());
            });
        }

        /// <summary>
        /// Starts the animator and adds an Update handler that turns each animated value into
        /// alpha, for example 70 becomes 0.7.
        /// </summary>
        public void AnimateBtn(ValueAnimator animator, ImageView imageView)
        {
            animator.Start();
            animator.Update += (obj_sender, evt) =>
            {
                // update value
                var val = (int)evt.Animation.AnimatedValue;

                // update view
                imageView.Alpha = val / 100F;
            };
        }
    }
    
    /// <summary>
    /// Lists push categories with a toggle per row that writes the subscription flag to the
    /// push-log database and re-registers for push.
    /// </summary>
    public class PushCategoryAdapter : BaseAdapter<LocalPushCategory>
    {
        private global::Android.App.Activity _ctx;
        private List<LocalPushCategory> _categories = new List<LocalPushCategory>();
        private Dictionary<ToggleButton, EventHandler<CompoundButton.CheckedChangeEventArgs>> _toggleChanges = new Dictionary<ToggleButton, EventHandler<CompoundButton.CheckedChangeEventArgs>>();
        /// <summary>
        /// Captured when the adapter is constructed; later changes to AppCore.PushLogDB do not
        /// reach this adapter.
        /// </summary>
        private IPushLogDB db = AppCore.PushLogDB;
        public PushCategoryAdapter(global::Android.App.Activity ctx) : base()
        {
            _ctx = ctx;
        }

        public override LocalPushCategory this[int index]
        {
            get { return _categories[index]; }
        }

        public override int Count
        {
            get { return _categories.Count; }
        }

        public override long GetItemId(int position)
        {
            return _categories[position].Id;
        }

        public override bool HasStableIds
        {
            get { return true; }
        }

        /// <summary>
        /// Awaits the fetch before clearing, so the list keeps its old rows on screen while the
        /// database call is pending.
        /// </summary>
        public async Task ResetLogs()
        {
            var fetchedCategories = await db.FetchCategoriesAsync();
            _categories.Clear();
            _categories.AddRange(fetchedCategories);
            NotifyDataSetChanged();
        }



        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            
            if (view == null)
            {
                view = _ctx.LayoutInflater.Inflate(Resource.Layout.log_cat_item, parent, false);
            }

            var category = this[position];
            var toggle = view.FindViewById<ToggleButton>(Resource.Id.scatToggle);
            var textTitle = view.FindViewById<TextView>(Resource.Id.text1);
            textTitle.Text = category.Name;
            // Detaching before setting Checked keeps this programmatic change from firing the
            // previous item's handler and flipping its subscription.
            if (_toggleChanges.TryGetValue(toggle, out var toggleChange)) toggle.CheckedChange -= toggleChange;
            toggle.Checked = category.Subscribed;
            toggle.CheckedChange += _toggleChanges[toggle] = (sender, e) =>
            {
                // Flips the stored flag instead of reading the toggle state, so the two stay in
                // step only while every change goes through this handler.
                category.Subscribed = !category.Subscribed;
                db.Update(category);
                var appId = AppCore.AppOrTenantId;
                // Picks the analytics event name: for example, a subscribe while a multi-tenant
                // app has a current tenant sends "MT Category Sub", and otherwise sends "Category
                // Sub".
                var catSubSendString = AppCore.IsMulti && AppCore.TenantDB.CurrentTenant != null ? (category.Subscribed ? "MT Category Sub" : "MT Category Unsub") : (category.Subscribed ? "Category Sub" : "Category Unsub");
                AppCore.Analytics.SendEvent(catSubSendString, appId.ToString(), category.Name);
                // Re-registration is started without being awaited, passing null as the notify
                // list, so the toggle handler returns at once.
                Task.Run(() => { return Push.FcmAzure.RegisterAzureAsync(_ctx, null); });
            };
            return view;
        }
    }

    /// <summary>
    /// Shows push log rows in the order GetLatestDecending returns them; rows have no click
    /// handlers, so no handler bookkeeping is needed.
    /// </summary>
    public class PushLogAdapter : BaseAdapter<Logs>
    {
        private global::Android.App.Activity _ctx;
        private List<Logs> _logs = new List<Logs>();

        public PushLogAdapter(global::Android.App.Activity ctx) : base()
        {
            _ctx = ctx;
        }

        public override Logs this[int index]
        {
            get { return _logs[index]; }
        }

        public override int Count
        {
            get { return _logs.Count; }
        }

        public override long GetItemId(int position)
        {
            return _logs[position].Id;
        }

        public override bool HasStableIds
        {
            get { return true; }
        }

        public void ResetLogs()
        {
            _logs.Clear();
            _logs.AddRange(AppCore.PushLogDB.GetLatestDecending());
            NotifyDataSetChanged();
        }
        
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;

            if (view == null)
            {
                view = _ctx.LayoutInflater.Inflate(Resource.Layout.log_item, parent, false);
            }

            var log = this[position];
            var textTitle = view.FindViewById<TextView>(Resource.Id.text5);
            textTitle.Text = log.Title;
            var textMessage = view.FindViewById<TextView>(Resource.Id.text6);
            textMessage.Text = log.Message;
            var textDate = view.FindViewById<TextView>(Resource.Id.text7);
            textDate.Text = log.DateSent.ToShortDateString();
            var rowLayout = view.FindViewById<RelativeLayout>(Resource.Id.item_layout);
            // Read and unread logs get different background selectors, so unread rows stand out.
            var backgroundId = log.IsRead ? Resource.Drawable.listitemreadselector : Resource.Drawable.listitemunreadselector;
            rowLayout.SetBackgroundResource(backgroundId);
            return view;
        }        
    }

    /// <summary>
    /// A LinearLayout holding an icon text view, a spacer and a message text view; Icon is shown as
    /// plain text in txtIcon.
    /// </summary>
    public class IconButton : LinearLayout
    {
        public string Text { get; set; }
        public string Link { get; set; }
        public string Icon { get; set; }
        public IconButtonType Type { get; set; }
        public Context C { get; set; }
        public TextView txtIcon { get; set; }
        public TextView txtMessage { get; set; }

        public IconButton(Context c, string text, string link, string iconCode, IconButtonType type) : base(c)
        {
            C = c;
            Text = text;
            Link = link;
            Icon = iconCode;
            Type = type;
            buildButton();
        }

        /// <summary>
        /// Builds the children once, from the constructor. Vertical type stacks icon, 20-pixel
        /// spacer and message; the other type adds an 8-pixel leading space, then icon, 10-pixel
        /// spacer and message in a row.
        /// </summary>
        private void buildButton()
        {
            txtIcon = new TextView(C);
            txtMessage = new TextView(C);
            var space = new Space(C);

            if (Type == IconButtonType.Vertical)
            {
                this.Orientation = Orientation.Vertical;
                txtIcon.SetForegroundGravity(GravityFlags.Top);
                txtMessage.SetForegroundGravity(GravityFlags.Bottom);
                
                txtIcon.TextAlignment = TextAlignment.Center;
                txtMessage.TextAlignment = TextAlignment.Center;

                // These Center calls replace the Top and Bottom gravity set just above.
                txtIcon.SetForegroundGravity(GravityFlags.Center);
                txtMessage.SetForegroundGravity(GravityFlags.Center);
   
                space.SetMinimumHeight(20);
            }
            else
            {
                
                this.Orientation = Orientation.Horizontal;
                txtIcon.SetForegroundGravity(GravityFlags.Left);
                txtMessage.SetForegroundGravity(GravityFlags.Right);
                txtMessage.TextAlignment = TextAlignment.ViewEnd;

                var space2 = new Space(C);
                
                space2.SetMinimumWidth(8);
                this.AddView(space2);
                
                space.SetMinimumWidth(10);


            }

            txtIcon.Text = Icon;
            txtMessage.Text = Text;
            this.AddView(txtIcon);
            this.AddView(space);
            this.AddView(txtMessage);
         
        }
    }

    /// <summary>
    /// Declaring Orientation in ConfigurationChanges means rotation is handled by this activity
    /// without it being recreated.
    /// </summary>
    [Activity(ParentActivity = typeof(SettingsActivity), ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation)]
    public class PushCategoryListActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        private const string TAG = "CategoryListActivity";
        private global::Android.Widget.ListView lstView;
        private PushCategoryAdapter adapter;
        private IPushLogDB db = AppCore.PushLogDB;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.categorylist);
            var toolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Notification Categories".ToUpper();
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            AppCore.Analytics.SendScreenView(SupportActionBar.Title);
            lstView = FindViewById<ListView>(Resource.Id.listCategory);
            // Only "landscape" and "portrait" lock the screen; "unspecified" and any other value
            // keep the system default.
            switch (AppCore.CurrentAppInfo.Orientation)
            {
                case "landscape":
                    RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
                    break;
                case "portrait":
                    RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
                    break;
                case "unspecified":
                default:
                    break;
            }
            adapter = new PushCategoryAdapter(this);
            lstView.Adapter = adapter;
        

        }

        /// <summary>
        /// Async void override: it awaits the adapter refill, then decides the empty-state text
        /// from GetCurrentAppCategories rather than from the adapter's own list.
        /// </summary>
        protected async override void OnStart()
        {
            base.OnStart();
            await adapter.ResetLogs();
            var appCategories = db.GetCurrentAppCategories();
            var textNoResults = FindViewById<TextView>(Resource.Id.lblNoCategories);
            var textNotificationCategoryDescription = FindViewById<TextView>(Resource.Id.lblNotificationCategoryDesc);
            //show a message if there are no categories
            if (appCategories == null || appCategories.Count() == 0)
            {
                textNoResults.Text = "No Push Categories Available";
                textNoResults.SetTextColor(Color.ParseColor("#222222"));
                textNotificationCategoryDescription.Visibility = ViewStates.Gone;
            }
            else
            {
                // Looks up the same view as textNoResults again and hides it when categories
                // exist.
                var textNoCategories = this.FindViewById<TextView>(Resource.Id.lblNoCategories);
                textNoCategories.Visibility = ViewStates.Gone;
                // Falls back to a built-in description when the app info has no
                // PushCategoryInfoLabel.
                textNotificationCategoryDescription.Text = AppCore.CurrentAppInfo.PushCategoryInfoLabel ?? "Choose the categories you would like to recieve notifications about.";
            }            
        }
    }
}
