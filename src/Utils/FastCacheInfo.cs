/*
 * Reads a stored file's headers once into case-insensitive maps, splitting Cache-Control into
 * directives. Freshness compares a lifetime, taken from max-age, then Expires, then a tenth of the
 * Last-Modified age, with the current age counted from DateRetrieved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GaldaLin.TouchApp.Viewer.Utils
{
	// Freshness of a stored response from its headers, as HTTP caching (RFC 7234, private cache) defines it.
	public class FastCacheInfo
	{
		static readonly string[] HttpDateFormats = { "r", "dddd, dd-MMM-yy HH:mm:ss 'GMT'", "ddd MMM d HH:mm:ss yyyy" };

		readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> _cacheControl = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly DateTimeOffset _responseTime;
		readonly DateTimeOffset _date;

		public FastCacheInfo(IFileData file)
		{
			foreach (var h in file.Headers)
				_headers[h.Key] = h.Value;
			foreach (var directive in Header("Cache-Control")?.Split(',') ?? new string[0])
			{
				var d = directive.Split(new[] { '=' }, 2);
				// Directives without a value map to null and quoted values lose their quotes:
				// "max-age=60, no-cache" gives max-age "60" and no-cache null.
				_cacheControl[d[0].Trim()] = d.Length > 1 ? d[1].Trim().Trim('"') : null;
			}
			_responseTime = file.DateRetrieved;
			// Without a parsable Date the retrieval time is used, making the apparent age zero.
			_date = ParseDate(Header("Date")) ?? _responseTime;
			LastModified = ParseDate(Header("Last-Modified"));
			ETag = Header("ETag");
		}

		public DateTimeOffset? LastModified { get; }

		public string ETag { get; }

		public bool HasCacheHeaders => _cacheControl.Count > 0 || Header("Expires") != null || LastModified.HasValue || ETag != null;

		public bool IsCacheable => !_cacheControl.ContainsKey("no-store");

		public bool IsFresh => IsFreshAtDateTime(DateTimeOffset.UtcNow);

		public bool IsFreshAtDateTime(DateTimeOffset time)
		{
			// no-cache with no field names: the stored response must be revalidated before each use
			if (!IsCacheable || (_cacheControl.TryGetValue("no-cache", out var fields) && fields == null))
				return false;
			// The comparison is strictly greater, so a zero lifetime is never fresh.
			return FreshnessLifetime() > CurrentAge(time);
		}

		TimeSpan FreshnessLifetime()
		{
			if (_cacheControl.TryGetValue("max-age", out var maxAge))
				return TimeSpan.FromSeconds(long.TryParse(maxAge, out var seconds) ? Math.Min(seconds, int.MaxValue) : 0);
			var expires = Header("Expires");
			if (expires != null)
				return (ParseDate(expires) ?? _date) - _date;
			// heuristic: 10% of the time since the last modification
			if (LastModified.HasValue)
				return TimeSpan.FromTicks((_date - LastModified.Value).Ticks / 10);
			return TimeSpan.Zero;
		}

		TimeSpan CurrentAge(DateTimeOffset now)
		{
			var apparentAge = _responseTime - _date;
			var ageValue = TimeSpan.FromSeconds(long.TryParse(Header("Age"), out var age) ? Math.Min(age, int.MaxValue) : 0);
			var initialAge = apparentAge > ageValue ? apparentAge : ageValue;
			// With Age 30 s, no delay, retrieved 60 s ago: 30 + 60 = 90 s.
			return (initialAge > TimeSpan.Zero ? initialAge : TimeSpan.Zero) + (now - _responseTime);
		}

		string Header(string name)
		{
			return _headers.TryGetValue(name, out var value) ? value : null;
		}

		static DateTimeOffset? ParseDate(string value)
		{
			if (value != null && DateTimeOffset.TryParseExact(value.Trim(), HttpDateFormats, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowInnerWhite, out var date))
				return date;
			return null;
		}
	}
}
