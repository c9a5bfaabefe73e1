/*
 * Id, Name and Url holder; Preserve keeps all members from Android linker stripping.
 */
namespace GaldaLin.TouchApp.Viewer
{
	[global::Android.Runtime.Preserve (AllMembers = true)]
	public class ApplicatInfo
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public string Url { get; set; }
	}
}
