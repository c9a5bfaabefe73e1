/*
 * Keeps push messages and categories for whichever app or tenant id AppCore reports at call time.
 * Each is fetched from the push-log service at most once per interval. The next-fetch times live
 * in the preferences and are written only after a successful fetch, so a failed fetch is retried
 * on the next call; ResetRefreshTimeout clears both times to force a fetch. Messages merge with
 * insert-or-ignore so the local read and deleted flags survive refreshes. Categories merge by id
 * and keep the user's subscription choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using SQLite;

using GaldaLin.TouchApp.PushLog;
using GaldaLin.TouchApp.Viewer.API;

namespace GaldaLin.TouchApp.Viewer
{
	// The push messages and push categories of the current app or tenant (AppCore.AppOrTenantId), fetched from the
	// push-log service and kept in PushLog.db with this phone's read, deleted and subscribed flags.
	class PushLogDB : IPushLogDB
	{
		const string TAG = nameof(PushLogDB);

		static readonly TimeSpan LogFetchInterval = TimeSpan.FromMinutes (15);
		static readonly TimeSpan CategoryFetchInterval = TimeSpan.FromHours (1);

		readonly SQLiteConnection _db;

		public PushLogDB (SQLiteConnection db)
		{
			_db = db;
			_db.CreateTable<Logs> ();
			_db.CreateTable<LocalPushCategory> ();
		}

		TableQuery<Logs> CurrentLogs
		{
			get
			{
				// The id is read on each access, so queries follow a switch of tenant.
				int appId = AppCore.AppOrTenantId;
				return _db.Table<Logs> ().Where (l => l.AppId == appId);
			}
		}

		public async Task RefreshDataAsync (int timeout = 30)
		{
			// Limits fetching to once per LogFetchInterval. A missing time reads as MinValue, so
			// the fetch goes ahead.
			if (PersistentLayer.Instance.GetDateTime (Constant.PREF_PUSHLOG_NEXT_FETCH) > DateTime.UtcNow)
			{
				return;
			}

			var logs = await ANApi.GetJsonAsync<List<Logs>> (ANApi.PushLogUri ("logs?appId=" + AppCore.AppOrTenantId), timeout).ConfigureAwait (false);
			// Ids already stored are ignored, so a refresh never overwrites local IsRead or
			// IsDeleted values.
			InsertOrIgnoreAll (logs);
			PersistentLayer.Instance.Edit ().PutDateTime (Constant.PREF_PUSHLOG_NEXT_FETCH, DateTime.UtcNow + LogFetchInterval).Commit ();
		}

		public void ResetRefreshTimeout ()
		{
			PersistentLayer.Instance.Edit ()
				.RemoveKey (Constant.PREF_PUSHLOG_NEXT_FETCH)
				.RemoveKey (Constant.PREF_PUSHCAT_NEXT_FETCH)
				.Commit ();
		}

		// The message a push names, stored; null when the service has no such message.
		public async Task<Logs> FetchLogAsync (int logId, int timeout = 30)
		{
			var log = await ANApi.GetJsonAsync<Logs> (ANApi.PushLogUri ("logs/" + logId), timeout).ConfigureAwait (false);
			if (log == null)
			{
				return null;
			}

			InsertOrIgnore (log);
			// Reads the message back from the database, so an already stored message comes with
			// its local flags rather than the fetched values.
			return Get (logId);
		}

		public Logs Get (int logId) => _db.Find<Logs> (logId);

		public IEnumerable<Logs> GetLogs (bool includeDeleted = false)
		{
			return includeDeleted ? CurrentLogs.ToList () : CurrentLogs.Where (l => !l.IsDeleted).ToList ();
		}

		public IEnumerable<Logs> GetLatestDecending () => CurrentLogs.Where (l => !l.IsDeleted).OrderByDescending (l => l.DateSent).ToList ();

		public int GetNewLogCount () => CurrentLogs.Where (l => !l.IsRead && !l.IsDeleted).Count ();

		public int Insert (Logs log) => _db.Insert (log);

		public int InsertAll (IEnumerable<Logs> logs) => _db.InsertAll (logs);

		public int InsertOrIgnore (Logs log) => _db.Insert (log, "OR IGNORE");

		public int InsertOrIgnoreAll (IEnumerable<Logs> logs) => _db.InsertAll (logs, "OR IGNORE");

		public int InsertOrReplace (Logs log) => _db.InsertOrReplace (log);

		public int InsertOrReplaceAll (IEnumerable<Logs> logs) => _db.InsertAll (logs, "OR REPLACE");

		public int Update (Logs log) => _db.Update (log);

		public int UpdateAll (IEnumerable<Logs> logs) => _db.UpdateAll (logs);

		public void MarkDeleted (Logs log)
		{
			log.IsDeleted = true;
			Update (log);
		}

		/// <summary>
		/// Updates by id without loading the row. Unlike Delete, the row stays, so a later refresh
		/// cannot bring the message back.
		/// </summary>
		public void MarkDeleted (int logId)
		{
			_db.Execute ("UPDATE Logs SET IsDeleted = 1 WHERE Id = ?", logId);
		}

		public int Delete (int logId) => _db.Delete<Logs> (logId);

		public int DeleteAll () => _db.DeleteAll<Logs> ();

		// The service's categories of the current app or tenant, keeping the user's choices; new ones start subscribed.
		public async Task<List<LocalPushCategory>> FetchCategoriesAsync ()
		{
			int appId = AppCore.AppOrTenantId;
			// Within the interval, the stored categories are returned without asking the service.
			if (PersistentLayer.Instance.GetDateTime (Constant.PREF_PUSHCAT_NEXT_FETCH) <= DateTime.UtcNow)
			{
				try
				{
					var fetched = await ANApi.GetJsonAsync<List<LocalPushCategory>> (ANApi.PushLogUri ("categories?appId=" + appId)).ConfigureAwait (false);
					// The merge runs in one transaction, so a failure leaves the stored categories
					// unchanged.
					_db.RunInTransaction (() =>
					{
						var stored = GetCurrentAppCategories ().ToDictionary (c => c.Id);
						foreach (var category in fetched)
						{
							category.AppId = appId;
							// For example, stored {1 unsubscribed, 2 subscribed} and fetched {1,
							// 3} give 1 unsubscribed, 3 subscribed as new, and 2 deleted because
							// the service no longer lists it.
							category.Subscribed = !stored.TryGetValue (category.Id, out var old) || old.Subscribed;
							_db.InsertOrReplace (category);
							stored.Remove (category.Id);
						}
						foreach (var gone in stored.Values)
						{
							_db.Delete (gone);
						}
					});
					PersistentLayer.Instance.Edit ().PutDateTime (Constant.PREF_PUSHCAT_NEXT_FETCH, DateTime.UtcNow + CategoryFetchInterval).Commit ();
				}
				catch (WebException ex)
				{
					// Only a WebException is absorbed here, and the fetch time is not advanced, so
					// the next call tries again. Other exceptions reach the caller.
					TraceLog.Warn (TAG, "Push categories unavailable ({0}), using the stored ones", ex.Message);
				}
			}

			return GetCurrentAppCategories ().ToList ();
		}

		public IEnumerable<LocalPushCategory> GetCurrentAppCategories ()
		{
			int appId = AppCore.AppOrTenantId;
			return _db.Table<LocalPushCategory> ().Where (c => c.AppId == appId).ToList ();
		}

		public IEnumerable<LocalPushCategory> GetSubscribedCategories () => GetCurrentAppCategories ().Where (c => c.Subscribed).ToList ();

		/// <summary>
		/// Returns the tag ids of the subscribed categories only.
		/// </summary>
		public List<string> GetCategoryTagIds () => GetSubscribedCategories ().Select (c => c.TagId).ToList ();

		public int Update (LocalPushCategory category) => _db.Update (category);
	}
}
