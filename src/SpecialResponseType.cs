/*
 * Names two special response kinds: Redirect and Delete.
 */
namespace GaldaLin.TouchApp.Viewer
{
	public enum SpecialResponseType
	{
		Redirect,
		Delete
	}
}
