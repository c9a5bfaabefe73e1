using GaldaLin.TouchApp.Viewer.MultiTenant;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer
{
	internal interface ITenantDB
	{
		Tenant CurrentTenant { get; }

		Tenant ConstructMasterTenant();

		TableQuery<GaldaLin.TouchApp.Viewer.Tenant> Tenants { get; }

		TableQuery<GaldaLin.TouchApp.Viewer.TenantSettings> TenantSettings { get; }

		Uri AddTenantFromBranchLink(IDictionary<string, object> data);

		Task<int> DownloadIcon(GaldaLin.TouchApp.Viewer.Tenant t, CancellationToken cancellationToken = default(CancellationToken));

		Task DownloadSplash(GaldaLin.TouchApp.Viewer.Tenant t);

		IEnumerable<GaldaLin.TouchApp.Viewer.Tenant> FindMissingIcons();

		TenantSettings FindSettings(int id);

		Tenant FindTenant(int id);

		IEnumerable<string> NotifyList();

		void ScheduleDownloadSplash(GaldaLin.TouchApp.Viewer.Tenant t);

		void UnsubscribeAllTenants();

		void UnsubscribeTenant(Tenant tenant);

		void UnsubscribeTenant(int tenantId);

		int UpdateSetting(GaldaLin.TouchApp.Viewer.TenantSettings setting);

		int UpdateSetting(IEnumerable<GaldaLin.TouchApp.Viewer.TenantSettings> settings);

		Task<TenantPage> fetchPageList(int page);

		Task<IEnumerable<Tenant>> searchTenantList(string searchFilter);

		Task UpdateCurrentTenant();

		void rollUpSettings(Tenant tenant);

		void ClearCurrentTenant();
	}
}
