using System;
using SQLite;

namespace GaldaLin.TouchApp.PushLog
{
	// A push message of an app or tenant as the push-log service sends it; IsRead and IsDeleted are this phone's.
	public class Logs
	{
		[PrimaryKey]
		public int Id { get; set; }

		[Indexed]
		public int AppId { get; set; }

		public string Title { get; set; }

		public string Message { get; set; }

		public string Url { get; set; }

		public string Data { get; set; }

		public DateTime DateSent { get; set; }

		public bool IsRead { get; set; }

		public bool IsDeleted { get; set; }
	}
}
