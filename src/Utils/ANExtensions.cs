/*
 * Copies an AppInfo by serializing it into memory and reading a fresh instance back.
 */
using System.IO;

namespace GaldaLin.TouchApp.Viewer.Utils
{
	public static class ANExtensions
	{
		public static AppInfo StreamCopy (this AppInfo info)
		{
			using (var stream = new MemoryStream ())
			{
				info.WriteToStream (stream);
				stream.Seek (0, SeekOrigin.Begin);
				return AppInfo.FromStream (stream);
			}
		}
	}
}
