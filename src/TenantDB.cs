/*
 * Fetches tenant pages, searches and single tenants from the server and writes each result into
 * the local Tenant table through Store; when a list request throws a WebException, the stored
 * table is read instead. Store also gives each tenant a TenantSettings row, created only if
 * missing, so the Notify flag and icon path kept for it survive refreshes. The current tenant id
 * is kept in PersistentLayer preferences. FindTenant maps id 0 to a master tenant built from
 * AppCore.CurrentAppInfo rather than to a stored row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using SQLite;

using GaldaLin.TouchApp.Viewer.API;
using GaldaLin.TouchApp.Viewer.MultiTenant;

namespace GaldaLin.TouchApp.Viewer
{
	// The tenants of a multi-tenant app: listed by the REST API v2, kept in tenants.db with this phone's settings.
	class TenantDB : ITenantDB
	{
		const string TAG = nameof(TenantDB);

		readonly SQLiteConnection _db;

		public TenantDB (SQLiteConnection db)
		{
			_db = db;
			_db.CreateTable<Tenant> ();
			_db.CreateTable<TenantSettings> ();
		}

		public TableQuery<Tenant> Tenants => _db.Table<Tenant> ();

		public TableQuery<TenantSettings> TenantSettings => _db.Table<TenantSettings> ();

		// The tenant the user chose; null while none is, or when the master (id 0) is.
		public Tenant CurrentTenant
		{
			get
			{
				int id = PersistentLayer.Instance.GetInt (Constant.PREF_CURRENT_TENANT, 0);
				return id == 0 ? null : FindTenant (id);
			}
		}

		public Tenant ConstructMasterTenant ()
		{
			var info = AppCore.CurrentAppInfo;
			return new Tenant
			{
				Id = 0,
				Name = string.IsNullOrWhiteSpace (info.MasterAppAlias) ? Constant.MASTER_NAME : info.MasterAppAlias,
				Url = info.WebUrl,
				ShareContent = info.ShareContent,
			};
		}

		public Tenant FindTenant (int id) => id == 0 ? ConstructMasterTenant () : _db.Find<Tenant> (id);

		public TenantSettings FindSettings (int id) => _db.Find<TenantSettings> (id);

		public async Task<TenantPage> fetchPageList (int page)
		{
			try
			{
				var result = await ANApi.GetJsonAsync<TenantPage> (TenantsUri ($"?page={page}&size={Constant.PAGE_SIZE}")).ConfigureAwait (false);
				// Each fetched page overwrites the stored rows of its tenants, so the offline
				// fallback below shows the last data seen.
				Store (result.List);
				return result;
			}
			catch (WebException ex)
			{
				TraceLog.Warn (TAG, "Tenant list unavailable ({0}), showing the stored one", ex.Message);
				// The fallback pages from zero over visible tenants in DisplayOrder, and TotalPage
				// rounds up: with a PAGE_SIZE of 20 and 45 tenants, page 2 holds tenants 40 to 44
				// and TotalPage is (45 + 19) / 20 = 3.
				var listed = Tenants.Where (t => !t.Hidden).OrderBy (t => t.DisplayOrder);
				return new TenantPage
				{
					List = listed.Skip (page * Constant.PAGE_SIZE).Take (Constant.PAGE_SIZE).ToList (),
					TotalPage = (listed.Count () + Constant.PAGE_SIZE - 1) / Constant.PAGE_SIZE,
				};
			}
		}

		public async Task<IEnumerable<Tenant>> searchTenantList (string searchFilter)
		{
			try
			{
				// Escaping keeps spaces, & or = in the filter from breaking the query string; a
				// single request of PAGE_SIZE results is made, with no page number.
				var result = await ANApi.GetJsonAsync<TenantPage> (TenantsUri ($"?search={Uri.EscapeDataString (searchFilter)}&size={Constant.PAGE_SIZE}")).ConfigureAwait (false);
				Store (result.List);
				return result.List;
			}
			catch (WebException ex)
			{
				TraceLog.Warn (TAG, "Tenant search unavailable ({0}), searching the stored list", ex.Message);
				// The first ToList runs the SQL part. The name match then runs in memory, ignoring
				// case, over every visible tenant, so this list has no PAGE_SIZE limit.
				return Tenants.Where (t => !t.Hidden).OrderBy (t => t.DisplayOrder).ToList ()
					.Where (t => t.Name.IndexOf (searchFilter, StringComparison.OrdinalIgnoreCase) >= 0).ToList ();
			}
		}

		// Refreshes the chosen tenant from the server; one the server no longer has stops being the current one.
		public async Task UpdateCurrentTenant ()
		{
			var current = CurrentTenant;
			if (current == null)
			{
				return;
			}

			// A WebException here is not caught and reaches the caller. Only a null result clears
			// the choice, and a returned tenant overwrites its stored row.
			var tenant = await ANApi.GetJsonAsync<Tenant> (TenantsUri ("/" + current.Id)).ConfigureAwait (false);
			if (tenant == null)
			{
				TraceLog.Warn (TAG, "Tenant {0} is gone from the server", current.Id);
				ClearCurrentTenant ();
				return;
			}

			Store (new[] { tenant });
		}

		public Uri AddTenantFromBranchLink (IDictionary<string, object> data)
		{
			// Keys in data fill Tenant properties by Newtonsoft's name matching; the row is saved
			// before new Uri parses Url, so a malformed Url throws afterwards.
			var tenant = JObject.FromObject (data).ToObject<Tenant> ();
			Store (new[] { tenant });
			return new Uri (tenant.Url);
		}

		// Saves the tenant's icon and returns its id, or 0 when nothing was downloaded.
		public async Task<int> DownloadIcon (Tenant t, CancellationToken cancellationToken = default (CancellationToken))
		{
			if (string.IsNullOrWhiteSpace (t.IconUrl))
			{
				return 0;
			}

			var uri = new Uri (t.IconUrl);
			// The file is named by tenant id, with the extension of the URL path: tenant 7 with an
			// icon at /img/logo.png goes to tenant_icons/7.png under DataPath.
			string file = Path.Combine (AppCore.DataPath, "tenant_icons", t.Id + Path.GetExtension (uri.AbsolutePath));
			try
			{
				if (!await ANApi.DownloadAsync (uri, file, cancellationToken).ConfigureAwait (false))
				{
					TraceLog.Warn (TAG, "Tenant {0} has no icon at {1}", t.Id, uri);
					return 0;
				}
			}
			catch (WebException ex)
			{
				TraceLog.Warn (TAG, "Icon of tenant {0} not downloaded: {1}", t.Id, ex.Message);
				return 0;
			}

			// The settings row is created when missing, so the path can be kept for a tenant that
			// Store never saw.
			var settings = FindSettings (t.Id) ?? new TenantSettings { Id = t.Id };
			settings.IconFileLoc = file;
			_db.InsertOrReplace (settings);
			return t.Id;
		}

		public IEnumerable<Tenant> FindMissingIcons ()
		{
			// A settings row counts only while its file exists, so a deleted icon file puts the
			// tenant back in the result for another download.
			var saved = TenantSettings.Where (s => s.IconFileLoc != null).ToList ()
				.Where (s => AppCore.FileSys.FileExists (s.IconFileLoc)).Select (s => s.Id).ToList ();
			return Tenants.Where (t => t.IconUrl != null).ToList ().Where (t => !saved.Contains (t.Id)).ToList ();
		}

		// Saves the tenant's splash image and records it in "current_splash_url" / "tenant_splash_Location".
		public async Task DownloadSplash (Tenant t)
		{
			var editor = PersistentLayer.Instance.Edit ();
			try
			{
				if (!string.IsNullOrWhiteSpace (t.SplashUrl))
				{
					var uri = new Uri (t.SplashUrl);
					string file = Path.Combine (AppCore.DataPath, "tenant_splash" + Path.GetExtension (uri.AbsolutePath));
					if (await ANApi.DownloadAsync (uri, file).ConfigureAwait (false))
					{
						editor.PutString (Constant.PREF_CURRENT_TENANT_SPLASH_URL, t.SplashUrl)
							.PutString (Constant.PREF_TENANT_SPLASH_LOCATION, file)
							.Commit ();
						return;
					}
				}

				// Reached when there is no splash URL or the download returns false, since every
				// tenant shares the tenant_splash file name. On a WebException the keys stay as
				// they were.
				editor.RemoveKey (Constant.PREF_CURRENT_TENANT_SPLASH_URL)
					.RemoveKey (Constant.PREF_TENANT_SPLASH_LOCATION)
					.Commit ();
			}
			catch (WebException ex)
			{
				TraceLog.Warn (TAG, "Splash of tenant {0} not downloaded: {1}", t.Id, ex.Message);
			}
		}

		public void ScheduleDownloadSplash (Tenant t)
		{
			// Not awaited: a fault is logged by the OnlyOnFaulted continuation instead of being
			// lost with the task.
			Task.Run (() => DownloadSplash (t))
				.ContinueWith (task => TraceLog.Unexpected (TAG, task.Exception.GetBaseException (), nameof (ScheduleDownloadSplash)),
					TaskContinuationOptions.OnlyOnFaulted);
		}

		// The push tags of the tenants whose messages are wanted.
		public IEnumerable<string> NotifyList ()
		{
			return TenantSettings.Where (s => s.Notify).ToList ().Select (s => "appId_" + s.Id).ToList ();
		}

		public void UnsubscribeAllTenants ()
		{
			_db.Execute ("UPDATE TenantSettings SET Notify = 0");
		}

		public void UnsubscribeTenant (Tenant tenant)
		{
			UnsubscribeTenant (tenant.Id);
		}

		public void UnsubscribeTenant (int tenantId)
		{
			_db.Execute ("UPDATE TenantSettings SET Notify = 0 WHERE Id = ?", tenantId);
		}

		/// <summary>
		/// Update changes only existing rows and returns how many it changed, so a tenant without a
		/// settings row gives 0.
		/// </summary>
		public int UpdateSetting (TenantSettings setting) => _db.Update (setting);

		public int UpdateSetting (IEnumerable<TenantSettings> settings) => _db.UpdateAll (settings);

		// Gives a stored tenant its settings row, so that choosing it can turn its messages on.
		public void rollUpSettings (Tenant tenant)
		{
			_db.Insert (new TenantSettings { Id = tenant.Id }, "OR IGNORE");
		}

		public void ClearCurrentTenant ()
		{
			PersistentLayer.Instance.Edit ().RemoveKey (Constant.PREF_CURRENT_TENANT).Commit ();
		}

		void Store (IEnumerable<Tenant> tenants)
		{
			// One transaction per batch, so an exception midway rolls back the whole batch.
			_db.RunInTransaction (() =>
			{
				foreach (var tenant in tenants)
				{
					_db.InsertOrReplace (tenant);
					rollUpSettings (tenant);
				}
			});
		}

		static Uri TenantsUri (string rest) => ANApi.ApiUri ($"apps/{AppCore.CurrentAppInfo.AppId}/tenants{rest}");
	}
}
