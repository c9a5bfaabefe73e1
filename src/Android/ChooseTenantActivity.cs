/*
 * Shows a paged, searchable list of tenants, downloads missing tenant icons in the background, and
 * on a tap stores the chosen tenant and opens the main screen. Paging runs through
 * loadMoreTenants, which asks the tenant store for the next page and appends it to the adapter
 * behind a footer button. A search replaces the list with query results, and collapsing the search
 * view restores paging from page zero. One cancellation source, guarded by _lock, ties these paths
 * together: each load or search takes a token from it, and RemoveCancelSource cancels it so late
 * results and icon work are dropped. Icon downloads are chained one after another on
 * _updateIconTask, and a finished icon refreshes the list on the UI thread only when its row is on
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GaldaLin.TouchApp.Viewer.Android.Adapters;
using GaldaLin.TouchApp.Viewer.Android.Push;
using GaldaLin.TouchApp.Viewer.MultiTenant;
using Android.Support.V4.View;
using Android.Support.V7.Widget;


namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// Declaring orientation in ConfigurationChanges keeps Android from recreating the activity on
    /// rotation, so the loaded pages and running tasks survive it.
    /// </summary>
    [Activity(ParentActivity = typeof(SettingsActivity), ConfigurationChanges = (global::Android.Content.PM.ConfigChanges.Orientation))]
    public class ChooseTenantActivity : global::Android.Support.V7.App.AppCompatActivity, MenuItemCompat.IOnActionExpandListener
    {
        const string TAG = "ChooseTenantActivity";
        readonly Object _lock = new Object();
        /// <summary>
        /// Tail of the chain of icon-update runs; each new run continues from it, so two runs never
        /// scan for missing icons at the same time.
        /// </summary>
        Task _updateIconTask = null;
        TenantAdapter adapter;
        ListView lstTenantList;
        FrameLayout loader;
        global::Android.Support.V7.Widget.Toolbar _toolBar;
        TextView searchText;
        global::Android.Support.V7.Widget.SearchView _searchview;
        Button loadMore;
        /// <summary>
        /// Index of the next page to fetch; it is incremented after each page is added and reset to
        /// 0 when the search view collapses.
        /// </summary>
        int pageNumber;
        /// <summary>
        /// True while search results are shown; loadMoreTenants throws away any page that arrives
        /// while it is set.
        /// </summary>
        bool searching;
        /// <summary>
        /// Shared by paging, searching and icon work; it is null after RemoveCancelSource and
        /// rebuilt on demand by SetupCancelSource.
        /// </summary>
        CancellationTokenSource _cancelSource;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ChooseTenantList);

            loader = FindViewById<FrameLayout>(Resource.Id.loader);
            loader.Visibility = ViewStates.Gone;

            lstTenantList = FindViewById<ListView>(Resource.Id.lstTenantList);
            searchText = FindViewById<TextView>(Resource.Id.tenantSearchText);

            _toolBar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolBar);
            // Falls back to "TENANT" when the alias is blank; either way the title is upper-cased
            // and also used as the analytics screen name.
            SupportActionBar.Title = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.TenantHeaderAppAlias) ? "Tenant".ToUpper() : AppCore.CurrentAppInfo.TenantHeaderAppAlias.ToUpper();
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            AppCore.Analytics.SendScreenView(SupportActionBar.Title);



            // Only the values "landscape" and "portrait" lock the orientation; any other value
            // leaves it to the system.
            switch (AppCore.CurrentAppInfo.Orientation)
            {
                case "landscape":
                    RequestedOrientation = ScreenOrientation.Landscape;
                    break;
                case "portrait":
                    RequestedOrientation = ScreenOrientation.Portrait;
                    break;
                default:
                    break;
            }
            // The footer starts disabled with "Loading..." and only becomes clickable once
            // loadMoreTenants has applied a page.
            loadMore = new Button(this);
            adapter = new TenantAdapter(this);

            loadMore.Text = "Loading...";
            loadMore.Enabled = false;

            //Add button to last of list
            lstTenantList.AddFooterView(loadMore);
            lstTenantList.Adapter = adapter; //Set Adapter
            lstTenantList.ItemClick += TenantSelect; // Tenant Selected
            // The next page is requested first and the footer is then reset, so it stays disabled
            // until that page has been added.
            loadMore.Click += (a, c) =>
            {
                loadMoreTenants();

                // Remove button to update the text
                lstTenantList.RemoveFooterView(loadMore);
                loadMore.Text = "Loading...";
                loadMore.Enabled = false;
                //add back the same button
                lstTenantList.AddFooterView(loadMore);
            };
        }

        /// <summary>
        /// Fetches page pageNumber and appends it, unless the token was cancelled or a search began
        /// while the fetch was pending. For example, with TotalPage 3, adding the third page raises
        /// pageNumber from 2 to 3, and the footer is removed.
        /// </summary>
        private async void loadMoreTenants()
        {
            CancellationToken ctoken;
            lock (_lock)
            {
                SetupCancelSource();
                ctoken = _cancelSource.Token;
            }

            TenantPage list = await AppCore.TenantDB.fetchPageList(pageNumber);
            if (ctoken.IsCancellationRequested)
                return;

            if (searching)
                return;

            adapter.AddTenants(list.List);
            pageNumber++;

            // Show button again with new update
            loadMore.Visibility = ViewStates.Visible;
            loadMore.Text = "Load More";
            loadMore.Enabled = true;

            if (pageNumber >= list.TotalPage)
            {
                // No More Results, Remove Button
                lstTenantList.RemoveFooterView(loadMore);
            }

            // Cancellation of the icon work is expected and swallowed; AggregateException.Handle
            // rethrows any inner exception that is not an OperationCanceledException.
            try
            {
                await ScheduleUpdateIcons();
            }
            catch (OperationCanceledException)
            {
                // ignore.. 
            }
            catch (AggregateException ae)
            {
                ae.Handle(ex => ex is OperationCanceledException);
            }
        }



        /// <summary>
        /// Returns a completed task when there is no live source. Otherwise it appends a run to the
        /// chain. A run scheduled with a token that is already cancelled ends as cancelled, and
        /// awaiting it throws TaskCanceledException, which the callers catch as
        /// OperationCanceledException.
        /// </summary>
        private Task ScheduleUpdateIcons()
        {
            lock (_lock)
            {
                if (_cancelSource == null || _cancelSource.IsCancellationRequested)
                    return Task.CompletedTask;

                CancellationToken ctoken = _cancelSource.Token;
                if (_updateIconTask == null)
                {
                    _updateIconTask = Task.Run(() => DoScheduleUpdateIcons(ctoken), ctoken);
                }
                else
                {
                    // ContinueWith with default options runs after the previous run whether that
                    // run succeeded, failed or was cancelled, so one bad run does not stop later
                    // ones.
                    _updateIconTask = _updateIconTask.ContinueWith(t => DoScheduleUpdateIcons(ctoken), ctoken);
                }
                return _updateIconTask;
            }
        }

        /// <summary>
        /// Asks the store for tenants that lack icons and downloads them in parallel with PLINQ;
        /// once the token is cancelled, ForAll throws OperationCanceledException.
        /// </summary>
        private void DoScheduleUpdateIcons(CancellationToken cToken)
        {
            cToken.ThrowIfCancellationRequested();

            TraceLog.Debug(TAG, "Getting list of Missing Icons");
            var list = AppCore.TenantDB.FindMissingIcons();
            list.AsParallel().WithCancellation(cToken).ForAll((t) => UpdateIcon(t, cToken));
        }


        /// <summary>
        /// Besides wiring up the search view, this sets up the submit handler, which switches to
        /// search mode, drops pending paging and icon work, empties the list and hides the footer
        /// before the query starts.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var inflater = this.MenuInflater;
            inflater.Inflate(Resource.Menu.tenant_select_menu, menu);
            IMenuItem searchItem = menu.FindItem(Resource.Id.actionSearch);
            var searchView = MenuItemCompat.GetActionView(searchItem);
            _searchview = searchView.JavaCast<global::Android.Support.V7.Widget.SearchView>();
            _searchview.QueryHint = String.Format("Search for {0}", AppCore.CurrentAppInfo.MultiTenantTitle);

            MenuItemCompat.SetOnActionExpandListener(searchItem, this);
            _searchview.QueryTextSubmit += (s, e) =>
            {
                searching = true;
                searchText.Visibility = ViewStates.Invisible;
                // Cancelling before the list is cleared means an in-flight page or icon run cannot
                // add rows to the emptied list.
                RemoveCancelSource();
                adapter.ClearAllTenants();
                loadMore.Visibility = ViewStates.Invisible;

                searchTenants(_searchview.Query);
                searchView.ClearFocus();
            };

            return base.OnCreateOptionsMenu(menu);
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.actionSearch)
            {
                // The list is dimmed and disabled while the search view is open; a non-empty
                // result or a collapse turns it back on.
                lstTenantList.Alpha = 0.5f;
                lstTenantList.Enabled = false;
            }

            return base.OnOptionsItemSelected(item);
        }

         /// <summary>
         /// Takes a fresh token, searches the store and appends the results to the list that was
         /// just emptied. With no matches it shows a centred message, and the list stays dimmed and
         /// disabled.
         /// </summary>
         async void searchTenants(string searchFilter)
        {
            AppCore.Analytics.SendEvent(SupportActionBar.Title, "Search Tenant", searchFilter);
            AppCore.Analytics.SendScreenView("Search Tenant");
            CancellationToken ctoken;
            lock (_lock)
            {
                SetupCancelSource();
                ctoken = _cancelSource.Token;
            }

            var list = await AppCore.TenantDB.searchTenantList(searchFilter);
            // Checked after the await, so results for a search that was abandoned in the meantime
            // are never shown.
            if (ctoken.IsCancellationRequested)
                return;

            adapter.AddTenants(list);

            if (list.Any() == false)
            {
                searchText.Visibility = ViewStates.Visible;
                searchText.Gravity = GravityFlags.Center;
                searchText.BringToFront();
                searchText.Text = String.Format("No records found matching {0}", searchFilter);
            }
            else
            {
                lstTenantList.Enabled = true;
                lstTenantList.Alpha = 1;
                try
                {
                    await ScheduleUpdateIcons();
                }
                catch (OperationCanceledException)
                {
                    // ignore.. 
                }
                catch (AggregateException ae)
                {
                    ae.Handle(ex => ex is OperationCanceledException);
                }
                
            }
        }


        /// <summary>
        /// Loads the first page, then schedules icon updates. The second SetupCancelSource call
        /// keeps the live source that loadMoreTenants already created, so both share one token.
        /// </summary>
        protected async override void OnStart()
        {
            base.OnStart();

            loadMoreTenants();

            SetupCancelSource();
            try
            {
                await ScheduleUpdateIcons();
            }
            catch (OperationCanceledException)
            {
                // ignore.. 
            }
            catch (AggregateException ae)
            {
                ae.Handle(ex => ex is OperationCanceledException);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Stopping cancels paging, search and icon work; OnStart builds a new source the next
            // time the activity is shown.
            RemoveCancelSource();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            RemoveCancelSource();
            lstTenantList = null;
            // UpdateIcon checks adapter for null both before and inside its UI-thread callback
            // because of this.
            adapter = null;
            _toolBar = null;
            loader = null;
        }

        /// <summary>
        /// Runs on a PLINQ worker thread and blocks on the download with Result. An id of 0 is
        /// skipped. A refresh happens only when the row is visible: with rows 5 to 12 on screen,
        /// position 8 triggers NotifyDataSetChanged and position 20 does not.
        /// </summary>
        void UpdateIcon(Tenant t, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            int id = AppCore.TenantDB.DownloadIcon(t, cancellationToken).Result;
            cancellationToken.ThrowIfCancellationRequested();
            if (id == 0)
                return;

            if (adapter != null)
            {
                RunOnUiThread(() =>
                {
                    if (adapter == null)
                        return;
                    int position = adapter.PositionForId(id);
                    if (lstTenantList.FirstVisiblePosition <= position && position <= lstTenantList.LastVisiblePosition)
                    {
                        adapter.NotifyDataSetChanged();
                    }
                });
            }
        }
        /// <summary>
        /// Checks the tapped tenant and its URL, shows the loader, cancels background work, fetches
        /// the splash, updates notification settings, stores the tenant, registers for push and
        /// replaces this screen with MainActivity.
        /// </summary>
        private async void TenantSelect(object sender, AdapterView.ItemClickEventArgs e)
        {
            var curTenant = adapter[e.Position];
            if (curTenant == null)
            {
                Toast.MakeText(this, "An error occured, try again later", ToastLength.Short).Show();
                return;
            }
            var id = curTenant.Id;


            // The tenant URL must be a well-formed absolute URI; otherwise the tap is logged,
            // reported to analytics and ignored.
            if (!Uri.IsWellFormedUriString(curTenant.Url, UriKind.Absolute))
            {
                Toast.MakeText(this, "Invalid link, please contact support", ToastLength.Long).Show();
                string msg = string.Format("Tenant:{0} ({1}) has invalid url:{2}", curTenant.Name, curTenant.Id, curTenant.Url);
                TraceLog.Error(TAG, "{0}", msg);
                AppCore.Analytics.SendError(msg, false);
                return;
            }

            loader.Visibility = ViewStates.Visible;
            lstTenantList.Enabled = false; // Disable and grey out the list while grabbing splash.
            RemoveCancelSource();           // no more updates needed.

            await GetSplash(curTenant); 

            var settings = AppCore.TenantDB.FindSettings(id);
            // Every tenant is unsubscribed first; the chosen tenant's Notify flag is then switched
            // on if it has settings and the flag was off.
            AppCore.TenantDB.UnsubscribeAllTenants();
            if (settings != null && settings.Notify == false)
            {
                settings.Notify = true;
                AppCore.TenantDB.UpdateSetting(settings);
            }
            
            // Commit writes the tenant id under "current_tenant" synchronously, before
            // MainActivity starts.
            PersistentLayer.Instance.Edit()
                .PutInt("current_tenant", id)
                .Commit();

            // RegisterForTenantPush is async void and is not awaited, so MainActivity can start
            // before registration finishes.
            RegisterForTenantPush();
            AppCore.Analytics.SetTenant(curTenant.Id);

            loader.Visibility = ViewStates.Gone; // hide loader
            var mainAct = new Intent(this, typeof(MainActivity));
            if (curTenant != null &&
                !string.IsNullOrEmpty(curTenant.Url))
            {
                mainAct.PutExtra("url", curTenant.Url);
            }
            mainAct.AddFlags(ActivityFlags.ClearTask);

            this.StartActivity(mainAct);
            Finish();
        }

        /// <summary>
        /// Downloads the splash only when the cached "current_splash_url" value is blank or differs
        /// from the tenant's SplashUrl; a null tenant returns at once.
        /// </summary>
        public async Task GetSplash(Tenant t)
        {
            if (t == null)
            {
                return;
            }

            string fname = PersistentLayer.Instance
                .GetString("current_splash_url", null);
            
            // Only grab the splash if it isn't cached or the url has changed
            if (string.IsNullOrWhiteSpace(fname) ||
                fname != t.SplashUrl)
            {
                TraceLog.Debug(TAG, "Downloading Splash {0}", t.SplashUrl);
                await AppCore.TenantDB.DownloadSplash(t);
            }
        }

        /// <summary>
        /// Resets the push refresh timeout, then runs FCM/Azure registration on the thread pool for
        /// the tenants in the notify list.
        /// </summary>
        public async void RegisterForTenantPush()
        {
            // Empty the receved count on tenant selected
            AppCore.PushLogDB.ResetRefreshTimeout();

            await Task.Run(() => FcmAzure.RegisterAzureAsync(this, AppCore.TenantDB.NotifyList()));
        }

        /// <summary>
        /// Replaces a cancelled source and keeps a live one. Monitor locks are re-entrant, so
        /// callers that already hold _lock can call this safely.
        /// </summary>
        private void SetupCancelSource()
        {
            lock (_lock)
            {
                if (_cancelSource != null && _cancelSource.IsCancellationRequested)
                    RemoveCancelSource();

                if (_cancelSource == null)
                    _cancelSource = new CancellationTokenSource();
            }
        }
        /// <summary>
        /// Cancels before disposing, so every token handed out sees the cancellation; it does
        /// nothing when no source exists.
        /// </summary>
        private void RemoveCancelSource()
        {
            lock (_lock)
            {
                if (_cancelSource == null)
                    return;

                _cancelSource.Cancel();
                _cancelSource.Dispose();
                _cancelSource = null;
            }
        }

        #region MenuItemCompat.IOnActionExpandListener implementation
        /// <summary>
        /// Leaves search mode and restarts paging from page 0. addMaster runs right after the list
        /// is cleared, so its entry comes before the first page; the footer is re-added to reset
        /// it.
        /// </summary>
        public bool OnMenuItemActionCollapse(global::Android.Views.IMenuItem item)
        {
            lstTenantList.Alpha = 1;
            lstTenantList.Enabled = true;
            pageNumber = 0;
            searchText.Visibility = ViewStates.Invisible;
            searching = false;
            RemoveCancelSource();
            adapter.ClearAllTenants();
            adapter.addMaster();
            lstTenantList.RemoveFooterView(loadMore);
            lstTenantList.AddFooterView(loadMore);

            loadMoreTenants();

            return true;
        }
        public bool OnMenuItemActionExpand(global::Android.Views.IMenuItem item)
        {
            // Returning true lets the search view expand.
            return true;
        }
        #endregion
    }
}
