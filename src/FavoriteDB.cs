/*
 * Stores favorites in one SQLite table, created if needed when the store is built. Add, update and
 * delete report success only when exactly one row changed.
 */
using System.Collections.Generic;
using System.Linq;

using SQLite;

namespace GaldaLin.TouchApp.Viewer
{
	// Saved pages and shared apps (tenants), per app and tenant, kept in favorites.db.
	class FavoriteDB : IFavoriteDB
	{
		readonly SQLiteConnection _db;

		public FavoriteDB (SQLiteConnection db)
		{
			_db = db;
			_db.CreateTable<Favorite> ();
		}

		public Favorite FindFavorite (int id) => _db.Find<Favorite> (id);

		public Favorite FindFavoriteByUrl (string Url, bool isApp = false)
		{
			// Matches the URL exactly, and only within the requested kind.
			return _db.Table<Favorite> ().Where (f => f.Url == Url && f.IsSharedApp == isApp).FirstOrDefault ();
		}

		public bool AddFavorite (Favorite Favorite) => _db.Insert (Favorite) == 1;

		public bool UpdateFavorite (Favorite Favorite) => _db.Update (Favorite) == 1;

		public bool DeleteFavorite (Favorite Favorite) => _db.Delete (Favorite) == 1;

		public bool IsExists (string url, bool isApp = false) => FindFavoriteByUrl (url, isApp) != null;

		public IEnumerable<Favorite> GetAllFavorites (bool isApp)
		{
			return _db.Table<Favorite> ().Where (f => f.IsSharedApp == isApp).ToList ();
		}

		// The app's favorites of one kind; tenantId null means those of every tenant.
		public IEnumerable<Favorite> GetFavorites (bool isApp, int? tenantId, int appId)
		{
			// Filters by kind and app in SQL, then by tenant in memory; tenantId 5 keeps only rows
			// with TenantId 5.
			return _db.Table<Favorite> ().Where (f => f.IsSharedApp == isApp && f.AppId == appId).ToList ()
				.Where (f => tenantId == null || f.TenantId == tenantId).ToList ();
		}

		/// <summary>
		/// Returns null both for a missing favorite and for one stored without a tenant.
		/// </summary>
		public int? GetTenantId (int id) => FindFavorite (id)?.TenantId;
	}
}
