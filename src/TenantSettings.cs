using SQLite;

namespace GaldaLin.TouchApp.Viewer
{
	// What this phone keeps about a tenant: whether its messages are wanted and where its icon was saved.
	public class TenantSettings
	{
		[PrimaryKey]
		public int Id { get; set; }

		public bool Notify { get; set; }

		public string IconFileLoc { get; set; }
	}
}
