/*
 * Recognises footer links with the native: scheme and splits them into an action and unescaped
 * name-value pairs.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Footer
{
	// A footer link to a native action: native:<action>[?<name>=<value>&...], its data in the "data" value.
	public class FooterNativeUri
	{
		const string SCHEME = "native:";

		public string Action { get; private set; }

		public string Data => QueryValues.GetValue("data");

		public QueryValueCollection QueryValues { get; } = new QueryValueCollection();

		public static bool IsNativeUri(string url)
		{
			return url != null && url.StartsWith(SCHEME, StringComparison.OrdinalIgnoreCase);
		}

		public static FooterNativeUri Parse(string url)
		{
			// Expects a URL that passed IsNativeUri. For example, native:share?data=a%20b&x gives
			// Action share, Data "a b" and x with an empty value. The action itself is not
			// unescaped, and a repeated name keeps its last value.
			var parts = url.Substring(SCHEME.Length).Split(new[] { '?' }, 2);
			var result = new FooterNativeUri { Action = parts[0] };
			if (parts.Length > 1)
			{
				foreach (var pair in parts[1].Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					var nameValue = pair.Split(new[] { '=' }, 2);
					result.QueryValues[Uri.UnescapeDataString(nameValue[0])] = nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1]) : "";
				}
			}

			return result;
		}

		public class QueryValueCollection : Dictionary<string, string>
		{
			public string GetValue(string key)
			{
				return TryGetValue(key, out var value) ? value : null;
			}
		}
	}
}
