/*
 * Holds the favourites screens and two small viewer activities. TabSharedApp and TabAppScreen are
 * fragments that list favourites through FavoriteAdapter, refresh the list in OnStart and show a
 * no-data message when it is empty. TabSharedApp switches tenant when a row is tapped and opens
 * MainActivity; TabAppScreen opens a favourite by id and offers edit and delete from a context
 * menu. VideoViewActivity waits for ANApi.DownloadVideoAsync and plays a fixed file in the temp
 * directory, and VideoErrorListener resumes playback from the elapsed time after an error.
 * WebBrowserActivity loads a URL from its intent into a WebView that it creates in code.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Java.Interop;
using App = Android.App.Application;
using Color = Android.Graphics.Color;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;
using GaldaLin.TouchApp.Viewer.API;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Webkit;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// Lists favourites with the adapter's true flag. Tapping a row makes that tenant current,
    /// loads it and restarts MainActivity.
    /// </summary>
    public class TabSharedApp : global::Android.Support.V4.App.Fragment
    {
        #region Variables
        private ListView lstView;
        private FavoriteAdapter adapter;
        private TextView txtNoMessage;
        private Intent mainIntent; 
        /// <summary>
        /// Set only by the constructor that takes an activity; the parameterless constructor leaves
        /// it null. The adapter, the toasts and the push registration all use it.
        /// </summary>
        private Activity _ctx;

        const string TAG = "TabSharedApp";
        #endregion

        public TabSharedApp() { }

        public TabSharedApp(Activity ctx) : base()
        {
            _ctx = ctx;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.TabSharedApp, container, false);
            lstView = view.FindViewById<ListView>(Resource.Id.lstView);
            txtNoMessage = view.FindViewById<TextView>(Resource.Id.txtNoMessage);

            //Setup ListView
            adapter = new FavoriteAdapter(_ctx, true);
            lstView.Adapter = adapter;
            lstView.ItemClick += OnItemClick;
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // adapter stays null until OnCreateView has run. Each start reloads the favourites, so
            // the list and the empty message match the stored favourites.
            if (adapter != null) 
            {
                adapter.ResetFavorites();
                // If Count ==0 txtNoMessage visible;
                txtNoMessage.Visibility = adapter.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public async void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Row id 0 stands for the master tenant. Any other id is mapped to a tenant id through
            // FavoriteDB, and a missing mapping is passed on as tenant 0.
            int tappedIndex = (int)e.Id;
            int? tenantId;
            Tenant curTenant;

            if (tappedIndex == 0) 
            {
                curTenant = AppCore.TenantDB.ConstructMasterTenant();
            }
            else
			{
                tenantId = AppCore.FavoriteDB.GetTenantId(tappedIndex);
                curTenant = AppCore.TenantDB.FindTenant(tenantId != null ? tenantId.Value : 0);
            }
            if (curTenant == null)
            {
                Toast.MakeText(_ctx, "An error occured, try again later", ToastLength.Short).Show();
                return;
            }

            // The chosen tenant id is saved as current_tenant before loading, so it stays stored
            // even if loading fails.
            PersistentLayer.Instance.Edit().PutInt("current_tenant", curTenant.Id).Commit();

            // The callback given to TenantHelper registers the device for push notifications
            // through RegisterForTenantPush.
            var helper = new TenantHelper(() =>
            {
                RegisterForTenantPush();
            });

            var result = await helper.LoadTenant(curTenant);
            string message, status;
            result.TryGetValue("Message", out message);
            result.TryGetValue("Status", out status);
            // The load counts as failed only when Status is exactly Failed and a message is
            // present. In that case the message is shown and MainActivity is not opened.
            if (!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(status) && status == "Failed")
            {
                Toast.MakeText(_ctx, message, ToastLength.Long).Show();
                return;
            }

            mainIntent = new Intent(this._ctx, typeof(MainActivity));
            if (curTenant != null && !string.IsNullOrEmpty(curTenant.Url))
            {
                mainIntent.PutExtra("url", curTenant.Url);
            }

            // NewTask with ClearTask clears the existing task, so MainActivity starts fresh for
            // the new tenant and Back does not return here.
            mainIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            StartActivity(mainIntent);
        }

        public async void RegisterForTenantPush()
        {
            // Resets the push log's refresh timeout, then runs the registration with the tenant
            // notify list on a thread-pool thread.
            AppCore.PushLogDB.ResetRefreshTimeout();
            await Task.Run(() => Push.FcmAzure.RegisterAzureAsync(_ctx, AppCore.TenantDB.NotifyList()));
        }
    }

    /// <summary>
    /// Lists favourites with the adapter's false flag. Tapping opens MainActivity for that
    /// favourite, and a long press offers edit and delete.
    /// </summary>
    public class TabAppScreen : global::Android.Support.V4.App.Fragment
    {
        private ListView lstView;
        private FavoriteAdapter adapter;
        private TextView txtNoMessage;
        private Intent mainIntent;
        private Intent favIntent;
        private TextView _txtView;

        private const int EDIT_FAVORITE = 0;
        private const int DELETE_FAVORITE = 1;

        public TabAppScreen() { }

        public TabAppScreen(Activity ctx) : base()
        {
            // The adapter and both intents are created only here; with the parameterless
            // constructor they stay null.
            adapter = new FavoriteAdapter(ctx, false);
            mainIntent = new Intent(ctx, typeof(MainActivity));
            favIntent = new Intent(ctx, typeof(FavoriteDetailsActivity));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.TabApplication, container, false);
            // RetainInstance keeps this fragment instance, and with it the adapter and intents,
            // across configuration changes.
            base.RetainInstance = true;
            lstView = view.FindViewById<ListView>(Resource.Id.lstView);
            txtNoMessage = view.FindViewById<TextView>(Resource.Id.txtNoMessage);

            //Setup ListVIew
            lstView.Adapter = adapter;
            lstView.ItemClick += OnItemClick;
            // Long presses on rows open the menu built in OnCreateContextMenu.
            RegisterForContextMenu(lstView);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            if (adapter != null)
            {
                adapter.ResetFavorites();
                //If Count ==0 txtNoMessage interface
                txtNoMessage.Visibility = adapter.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            int tappedIndex = (int)e.Id;

            // The same intent is reused on every tap, so FavId is overwritten with the latest row
            // id each time.
            mainIntent.PutExtra("FavId", tappedIndex);

            StartActivity(mainIntent);
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // Remembers the text2 view of the long-pressed row. OnContextItemSelected later reads
            // its text as the favourite's URL key.
            RelativeLayout relLayout = (RelativeLayout)((AdapterView.AdapterContextMenuInfo)menuInfo).TargetView;
            _txtView = relLayout.FindViewById<TextView>(Resource.Id.text2);
            menu.SetHeaderTitle("Favorites Menu");
            menu.Add(0, EDIT_FAVORITE, 0, "Edit");
            menu.Add(0, DELETE_FAVORITE, 0, "Delete");
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            string favKeyVal = _txtView.Text;
            if (item.ItemId.Equals(EDIT_FAVORITE))
            {
                favIntent.PutExtra("FavoriteUrl", favKeyVal);
                StartActivity(favIntent);
            }
            else if (item.ItemId.Equals(DELETE_FAVORITE))
            {
                // Looks up the favourite by that URL and deletes it, then reloads the list and
                // re-evaluates the empty message.
                AppCore.FavoriteDB.DeleteFavorite(AppCore.FavoriteDB.FindFavoriteByUrl(favKeyVal, false));
                adapter.ResetFavorites();
                lstView.Adapter = adapter;
                txtNoMessage.Visibility = adapter.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }
            // Reports the two menu ids as handled and leaves any other item to the base class.
            return item.ItemId.Equals(EDIT_FAVORITE) || item.ItemId.Equals(DELETE_FAVORITE) || base.OnContextItemSelected(item);
        }
    }


    /// <summary>
    /// A TextView that carries a Link string alongside its text.
    /// </summary>
    class TextViewLinked : TextView
    {
        public string Link { get; set; }

        public TextViewLinked(Context c, string link) : base(c)
        {
            this.Link = link;
        }
    }

    [Activity(Label = "VideoViewActivity", ParentActivity = typeof(SettingsActivity))]
    public class VideoViewActivity : AppCompatActivity
    {
        VideoView _player;
        string _filename;
        MediaController _mediaController;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Video);

            _player = FindViewById<VideoView>(Resource.Id.cell_video);
            _mediaController = new MediaController(this, true);
            _player.SetMediaController(_mediaController);
            // Playback always reads this fixed file name under the temp directory.
            var cacheDir = System.IO.Path.GetTempPath();
            _filename = System.IO.Path.Combine(cacheDir, "companyvideo_218673981370.mp4");
        }

        protected override void OnStart()
        {
            base.OnStart();
            AppCore.Analytics.SendScreenView("Video View");
            // The download starts on every OnStart, so returning to the activity begins it again.
            BeginDownload();
        }

        async void BeginDownload()
        {
            _mediaController.SetAnchorView(_player);
            // PlayVideo is handed to the download as a callback. ConfigureAwait(false) lets the
            // rest of this method run off the UI thread, so the toast and Finish are posted back
            // through RunOnUiThread.
            var videoExists = await ANApi.DownloadVideoAsync(PlayVideo).ConfigureAwait(false);       
            if (!videoExists)
                RunOnUiThread(() => {
                    Toast.MakeText(this, "No Video Available for this App.", ToastLength.Long).Show();
                    Finish();
                });
        }

        public void PlayVideo() 
        {
            // The stopwatch starts together with playback and serves as the playback position for
            // VideoErrorListener.
            var timer = new System.Diagnostics.Stopwatch();
            var videoErrorListener = new VideoErrorListener(timer, _filename);
            _player.SetOnErrorListener(videoErrorListener);
            RunOnUiThread(() => {
                _player.SetVideoPath(_filename);
                _player.Start();
                timer.Start();
            });
        }

    }

    public class VideoErrorListener : Java.Lang.Object, global::Android.Media.MediaPlayer.IOnErrorListener
    {
        System.Diagnostics.Stopwatch _timer;
        string _filename;
        public VideoErrorListener(System.Diagnostics.Stopwatch timer, string filename)
        {
            _timer = timer;
            _filename = filename;
        }

        public bool OnError(global::Android.Media.MediaPlayer mp, [GeneratedEnum] global::Android.Media.MediaError what, int extra)
        {
            // On an error, the listener stops the timer, resets the player, reopens the file by
            // its descriptor and prepares it synchronously. It then restarts, seeks to the elapsed
            // milliseconds and resumes timing. Because the timer is stopped, reload time is not
            // added; an error after 42000 ms of playback resumes at 42000 ms. Returning true marks
            // the error as handled.
            _timer.Stop();
            mp.Reset();
            var videoStream = new Java.IO.FileInputStream(_filename);
            mp.SetDataSource(videoStream.FD);
            mp.Prepare();
            mp.Start();
            mp.SeekTo((int)_timer.ElapsedMilliseconds);
            _timer.Start();
            return true;
        }
    }


    [Activity(Label = "WebBrowserActivity")]
    public class WebBrowserActivity : Activity
    {
        #region Variables

        private WebView webView;
        private LinearLayout layout;
        private bool isMap;
        #endregion
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.WebBrowser);

            // A missing url extra becomes the literal text Data not available, so only an explicit
            // empty string stops navigateToUrl from loading.
            string url = Intent.GetStringExtra("url") ?? "Data not available";

            try
            {
                // Any map value that begins with true selects map mode; a missing extra counts as
                // false.
                if ((Intent.GetStringExtra("map") ?? "false").StartsWith("true")) 
                {
                    isMap = true;
                }
                else 
                {
                    isMap = false;
                }
            }
            catch (System.Exception)
            {
                //we failed to load the key to see if it's a map, so carry on
            }

            // Both layout and isMap must be set before createUIWebView, which reads them to choose
            // the client and to attach the view.
            layout = FindViewById<LinearLayout>(Resource.Id.LinearLayout1);

            createUIWebView(); //create a webview

            navigateToUrl(url); //pass url to the webview
        }

    //Methods for Setting up a WebView
        void createUIWebView()
        {
            //User Interface
            webView = new WebView(this);
            // Map pages get only a WebChromeClient. Other pages get a WebViewClient, so links open
            // inside this WebView instead of being handed to another app.
            if (isMap) 
            {
                webView.SetWebChromeClient(new WebChromeClient());
            }
            else
            {
                webView.SetWebViewClient(new WebViewClient()); //creates client for displaying website
            }
            // JavaScript is enabled in both modes.
            webView.Settings.JavaScriptEnabled = true;
            if (layout != null) 
            {
                layout.AddView(webView);
            }
        }

        void navigateToUrl(string url)
        {
            // Any exception from LoadUrl is caught and ignored.
            if (webView == null || string.IsNullOrEmpty(url)) return;

            try
            {
                webView.LoadUrl(url);
            }
            catch (System.Exception)
            {

            }
        }

    }
}
