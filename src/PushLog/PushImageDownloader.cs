/*
 * Declares PushImageDownloader, an internal class with no fields or methods.
 */
namespace GaldaLin.TouchApp.PushLog
{
	class PushImageDownloader
	{
	}
}
