/*
 * Compares URIs by scheme, host, port, path and query only, leaving out fragment and user info.
 * Hash codes come from the same components, so equal URIs also hash alike as dictionary keys.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer
{
	public class UriComponentComparer : IEqualityComparer<Uri>
	{
		readonly UriComponents _components;

		UriComponentComparer(UriComponents components)
		{
			_components = components;
		}

		public static IEqualityComparer<Uri> HttpRequestUrl { get; } = new UriComponentComparer(UriComponents.HttpRequestUrl);

		public bool Equals(Uri x, Uri y)
		{
			if (x == null || y == null)
				return x == y;
			return Uri.Compare(x, y, _components, UriFormat.SafeUnescaped, StringComparison.Ordinal) == 0;
		}

		public int GetHashCode(Uri obj)
		{
			return obj.GetComponents(_components, UriFormat.SafeUnescaped).GetHashCode();
		}
	}
}
