namespace GaldaLin.TouchApp.PushLog
{
	// The extras of a push message, stored as JSON in Logs.Data.
	public class LogExtraProperties
	{
		public string MediaImage { get; set; }

		public bool IsExternal { get; set; }
	}
}
