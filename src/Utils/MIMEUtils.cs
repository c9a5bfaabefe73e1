/*
 * Splits a Content-Type value on semicolons and returns the trimmed media type. Charset is matched
 * ignoring case and unquoted, and the last one wins.
 */
using System;

namespace GaldaLin.TouchApp.Utils
{
	public static class MIMEUtils
	{
		// "text/html; charset=utf-8" gives "text/html" and charset "utf-8"
		public static string TrimCharEncoding(string contentType, out string charset)
		{
			charset = null;
			if (contentType == null)
				return null;
			var parts = contentType.Split(';');
			for (int i = 1; i < parts.Length; i++)
			{
				var param = parts[i].Split(new[] { '=' }, 2);
				if (param.Length == 2 && param[0].Trim().Equals("charset", StringComparison.OrdinalIgnoreCase))
					charset = param[1].Trim().Trim('"');
			}
			return parts[0].Trim();
		}
	}
}
