using SQLite;

namespace GaldaLin.TouchApp.PushLog
{
	// A push category of an app or tenant; Subscribed is this phone's choice.
	public class LocalPushCategory
	{
		[PrimaryKey]
		public int Id { get; set; }

		[Indexed]
		public int AppId { get; set; }

		public string Name { get; set; }

		public string TagId { get; set; }

		public bool Subscribed { get; set; }
	}
}
