/*
 * Switches the app to a given tenant and reports the outcome as a dictionary with Message and
 * Status keys. An invalid url ends with a Failed result; otherwise the splash is refreshed, the
 * tenant's Notify setting is turned on, its id is stored as current_tenant, and the
 * push-registration callback runs.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer
{
    public class TenantHelper
    {
        private const string TAG = nameof(TenantHelper);
        /// <summary>
        /// Supplied by the caller and invoked only after the new tenant id has been committed.
        /// </summary>
        private Action registerForTenantPush;
        public TenantHelper (Action RegisterForTenantPush)
        {
            registerForTenantPush = RegisterForTenantPush;
        }

        public async Task<Dictionary<string, string>> LoadTenant(Tenant curTenant)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            // Checked before any splash download or setting change, so a bad url leaves stored
            // state untouched.
            if (!Uri.IsWellFormedUriString(curTenant.Url, UriKind.Absolute))
            {
                var msg = string.Format("Tenant:{0} ({1}) has invalid url:{2}", curTenant.Name, curTenant.Id, curTenant.Url);
                TraceLog.Error(TAG, "{0}", msg);
                AppCore.Analytics.SendError(msg, false);
                ret.Add("Message", "Invalid link, please contact support");
                ret.Add("Status", "Failed");
                return ret;
            }
            await GetSplash(curTenant);

            var curSetting = AppCore.TenantDB.FindSettings(curTenant.Id);
            AppCore.TenantDB.UnsubscribeAllTenants();
            // Settings are only written when Notify was false; a missing settings record is
            // skipped.
            if (curSetting != null && !curSetting.Notify)
            {
                curSetting.Notify = true;
                AppCore.TenantDB.UpdateSetting(curSetting);
            }

            PersistentLayer.Instance.Edit().PutInt("current_tenant", curTenant.Id).Commit();
            registerForTenantPush.Invoke();

            AppCore.Analytics.SetTenant(curTenant.Id);

            ret.Add("Message", "Success");
            ret.Add("Status", "Success");
            return ret;
        }

        private async Task GetSplash(Tenant t)
        {
            if (t == null) return;
            var cur_splash = PersistentLayer.Instance.GetString("current_splash_url", null);
            // Downloads when no splash url is stored or it differs from the tenant's.
            if (string.IsNullOrWhiteSpace(cur_splash) || cur_splash != t.SplashUrl)
            {
                TraceLog.Debug(TAG, "Downloading Splash {0}", t.SplashUrl);
                await AppCore.TenantDB.DownloadSplash(t);
            }
        }
    }
}
