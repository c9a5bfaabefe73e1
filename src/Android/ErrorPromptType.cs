/*
 * Lists three kinds of error prompt; with no explicit values, they number 0 to 2 in declared
 * order.
 */
using Android.Content;
using Newtonsoft.Json;

namespace GaldaLin.TouchApp.Viewer.Android
{
	public enum ErrorPromptType
	{
		General,
		NoConnection,
		SSL,
	}
}
