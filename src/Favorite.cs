using SQLite;

namespace GaldaLin.TouchApp.Viewer
{
	// A page the user saved (IsSharedApp false) or a tenant kept in the shared apps list (IsSharedApp true); kept in favorites.db.
	public class Favorite
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		public int AppId { get; set; }

		public int? TenantId { get; set; }

		public bool IsSharedApp { get; set; }

		public string Name { get; set; }

		public string Url { get; set; }
	}
}
