/*
 * One page of tenants and how many pages there are.
 */
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer.MultiTenant
{
	class TenantPage
	{
		public IEnumerable<Tenant> List { get; set; }

		public int TotalPage { get; set; }
	}
}
