/*
 * Contract for the app's core services: preview, multi and disabled flags, saving and reloading
 * app info, file paths, push log, tenant and favorite databases, build info, analytics and a
 * single app-or-tenant id.
 */
using System.Threading.Tasks;
using GaldaLin.TouchApp.Viewer.Utils;

namespace GaldaLin.TouchApp.Viewer
{
	interface IAppCoreInstance
	{
		bool IsPreviewApp { get; }
		bool IsMulti { get; }
		bool IsDisabled { get; }

		Task SaveAppInfo(AppInfo info);
		void ReloadAppInfo();

		string ShareContent { get; }

		string GetUniqueFilePath(string dir);

		string GetUniqueFileName(string dir);

		string DataPath { get; }

		IFileSystemAdapter FileSys { get; }

		IPushLogDB PushLogDB { get; }

		ITenantDB TenantDB { get; }

		IFavoriteDB FavoriteDB { get; }
		BuildInfo BuildInfoData { get; }

		AppInfo BundleAppInfo { get; }
		AppInfo CurrentAppInfo { get; }

		string DefaultUserAgent { get; }

		IAnalytics Analytics { get; }

        string GetFixedFooterUrl(string fUrl);

        int AppOrTenantId { get; }
    }
}
