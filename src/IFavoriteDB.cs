/*
 * Contract for stored favorites: lookup by id or URL, adding, updating, deleting, existence checks
 * and listings, where URL lookups, existence checks and listings also take an isApp flag.
 */
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer
{
	interface IFavoriteDB
	{
		Favorite FindFavorite(int id);
		Favorite FindFavoriteByUrl(string Url, bool isApp = false);
		bool AddFavorite(Favorite Favorite);
		bool UpdateFavorite(Favorite Favorite);
		bool DeleteFavorite(Favorite Favorite);
		bool IsExists(string url, bool isApp = false);

		IEnumerable<Favorite> GetAllFavorites(bool isApp);

		IEnumerable<Favorite> GetFavorites(bool isApp, int? tenantId, int appId);
		int? GetTenantId(int id);
	}
}
