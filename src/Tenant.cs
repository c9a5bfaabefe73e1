using SQLite;

namespace GaldaLin.TouchApp.Viewer
{
	// A tenant of a multi-tenant app, as the REST API v2 lists it; kept in tenants.db.
	public class Tenant
	{
		[PrimaryKey]
		public int Id { get; set; }

		public string Name { get; set; }

		public string Url { get; set; }

		public string SplashUrl { get; set; }

		public string IconUrl { get; set; }

		public string ShareContent { get; set; }

		public bool Hidden { get; set; }

		public int DisplayOrder { get; set; }
	}
}
