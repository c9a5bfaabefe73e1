/*
 * Declares the contract for tenant storage and handling: SQLite table queries over tenants and
 * their settings, lookup by id, icon and splash downloads, unsubscribing, paged and filtered
 * tenant lists, and a current tenant that can be updated or cleared.
 */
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

		TableQuery<Tenant> Tenants { get; }

		TableQuery<TenantSettings> TenantSettings { get; }

		Uri AddTenantFromBranchLink(IDictionary<string, object> data);

		/// <summary>
		/// Only this download accepts a cancellation token, which defaults to none.
		/// </summary>
		Task<int> DownloadIcon(Tenant t, CancellationToken cancellationToken = default(CancellationToken));

		Task DownloadSplash(Tenant t);

		IEnumerable<Tenant> FindMissingIcons();

		TenantSettings FindSettings(int id);

		Tenant FindTenant(int id);

		IEnumerable<string> NotifyList();

		void ScheduleDownloadSplash(Tenant t);

		void UnsubscribeAllTenants();

		void UnsubscribeTenant(Tenant tenant);

		/// <summary>
		/// Overload keyed by tenant id rather than the tenant object.
		/// </summary>
		void UnsubscribeTenant(int tenantId);

		int UpdateSetting(TenantSettings setting);

		/// <summary>
		/// Batch form of the single-setting update.
		/// </summary>
		int UpdateSetting(IEnumerable<TenantSettings> settings);

		Task<TenantPage> fetchPageList(int page);

		Task<IEnumerable<Tenant>> searchTenantList(string searchFilter);

		Task UpdateCurrentTenant();

		void rollUpSettings(Tenant tenant);

		void ClearCurrentTenant();
	}
}
