/*
 * Backs an Android list of tenants, starting with only the master tenant built by the tenant
 * database. ResetTenants rebuilds the list as the master followed by every non-hidden tenant
 * sorted by DisplayOrder. AddTenants appends, ClearTenants shrinks the list back to the master
 * alone, ClearAllTenants empties it, and addMaster then puts a master back at the end. Each of
 * these mutators changes the list under _lock and calls NotifyDataSetChanged after releasing it.
 * GetView fills a recycled or freshly inflated card with the tenant's name and an icon decoded
 * from the path in that tenant's settings.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using SQLite;
using static Android.Widget.CompoundButton;

namespace GaldaLin.TouchApp.Viewer.Android.Adapters
{
    public class TenantAdapter : BaseAdapter<Tenant>
    {
        Activity _ctx;

        const string TAG = "TenantAdapter";

        readonly object _lock = new object();
        /// <summary>
        /// Adapter positions are indexes into this list; Count, the indexer, GetItemId and
        /// PositionForId read it without taking _lock.
        /// </summary>
        List<Tenant> _tenants = new List<Tenant>();

        public TenantAdapter(Activity ctx)
        {
            _ctx = ctx;
            _tenants.Add(AppCore.TenantDB.ConstructMasterTenant());
        }

        public override int Count { get { return _tenants.Count; } }

        public override Tenant this[int position] => _tenants[position];

        public override long GetItemId(int position)
        {
            return _tenants[position].Id;
        }

        /// <summary>
        /// Ids count as stable because GetItemId returns the tenant's own Id rather than its
        /// position.
        /// </summary>
        public override bool HasStableIds => true;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A non-null convertView is reused as is, so every field set below must be set on
            // every call to clear what a recycled card showed.
            var view = convertView;
            Tenant tenant = this[position];
            if (view == null)
            {
                view = _ctx.LayoutInflater.Inflate(Resource.Layout.tenant_list_card, parent, false);
            }
            view.FindViewById<TextView>(Resource.Id.text_name).Text = tenant.Name;
            // The check box in the shared card layout is always hidden in this list.
            view.FindViewById<CheckBox>(Resource.Id.check).Visibility = ViewStates.Gone;

            var bmp = OpenImage(tenant);

            if (bmp != null)
            {
                view.FindViewById<ImageView>(Resource.Id.image).SetImageBitmap(bmp);
                bmp.Dispose();
            }
            else
            {
                // A tenant with no settings, no icon path or a file that does not decode gets the
                // app's default icon.
                view.FindViewById<ImageView>(Resource.Id.image).SetImageResource(Resource.Drawable.icon);
            }

            return view;
        }

        global::Android.Graphics.Bitmap OpenImage(Tenant tenant)
        {
            var settings = AppCore.TenantDB.FindSettings(tenant.Id);
            if (settings == null || settings.IconFileLoc == null)
                return null;

            var uri = settings.IconFileLoc;

            return global::Android.Graphics.BitmapFactory.DecodeFile(uri);
        }

        public void AddTenants(IEnumerable<Tenant> tenants)
        {
            lock (_lock)
            {
                _tenants.AddRange(tenants);
            }
            NotifyDataSetChanged();
        }

        public void ResetTenants()
        {
            lock (_lock)
            {
                TraceLog.Info(TAG, "Resetting Tenants");
                _tenants.Clear();
                _tenants.Add(AppCore.TenantDB.ConstructMasterTenant());
                _tenants.AddRange(AppCore.TenantDB.Tenants
                    .Where(t => !t.Hidden)
                    .OrderBy(t => t.DisplayOrder));
            }
            NotifyDataSetChanged();
        }

        public void ClearTenants()
        {
            lock (_lock)
            {
                _tenants.Clear();
                _tenants.Add(AppCore.TenantDB.ConstructMasterTenant());
            }
            NotifyDataSetChanged();
        }

        public void ClearAllTenants()
        {

            lock (_lock)
            {
                _tenants.Clear();
            }
            NotifyDataSetChanged();

        }

        public void addMaster()
        {
            lock (_lock)
            {
                _tenants.Add(AppCore.TenantDB.ConstructMasterTenant());
            }
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns -1 when no tenant in the list has this id, as List.FindIndex does.
        /// </summary>
        public int PositionForId(int id)
        {
            return _tenants.FindIndex(t => t.Id == id);
        }
    }
}
