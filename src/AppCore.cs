/*
 * Static facade that forwards every property and method to one IAppCoreInstance, a DroidCore
 * created when the class is first used. Callers reach paths, flags, databases, analytics and app
 * info through these static members and never touch the instance. All state therefore lives in
 * that one shared instance.
 */
namespace GaldaLin.TouchApp.Viewer
{
	static class AppCore
	{
		public static Utils.IFileSystemAdapter FileSys { get => Instance.FileSys; }

		public static bool IsPreviewApp { get => Instance.IsPreviewApp; }

		public static bool IsMulti { get => Instance.IsMulti; }

		public static bool IsDisabled { get => Instance.IsDisabled; }

		public static string ShareContent { get => Instance.ShareContent; }

		public static string DataPath { get => Instance.DataPath; }

		public static IPushLogDB PushLogDB { get => Instance.PushLogDB; }
		public static IFavoriteDB FavoriteDB { get => Instance.FavoriteDB; }

		public static ITenantDB TenantDB { get => Instance.TenantDB; }
		public static IAnalytics Analytics { get => Instance.Analytics; }

		public static BuildInfo BuildInfoData { get => Instance.BuildInfoData; }

		public static AppInfo BundleAppInfo { get => Instance.BundleAppInfo; }

		public static AppInfo CurrentAppInfo { get => Instance.CurrentAppInfo; }

		public static string DefaultUserAgent => Instance.DefaultUserAgent;

		/// <summary>
		/// Returns the instance's task without awaiting it, so callers must await it to see
		/// completion or failures.
		/// </summary>
		public static System.Threading.Tasks.Task SaveAppInfo(AppInfo info) => Instance.SaveAppInfo(info);

		/// <summary>
		/// Set once by the initializer; every other member reads through this value.
		/// </summary>
		public static IAppCoreInstance Instance { get; } = new DroidCore();
		public static int AppOrTenantId => Instance.AppOrTenantId;
		public static void ReloadAppInfo() => Instance.ReloadAppInfo();

		public static string GetUniqueFilePath(string dir) =>
			Instance.GetUniqueFilePath(dir);

		public static string GetUniqueFileName(string dir) =>
			Instance.GetUniqueFileName(dir);
	}
}
