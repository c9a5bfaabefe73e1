/*
 * A cached file entry whose headers are copied into a case-insensitive map, so a later duplicate
 * key in the input replaces an earlier one.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer
{
	public class FileData : IFileData
	{
		readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public FileData(string path, Uri responseUri, IEnumerable<KeyValuePair<string, string>> headers, DateTimeOffset dateRetrieved, bool alwaysUpdate)
		{
			Path = path;
			ResponseUri = responseUri;
			foreach (var h in headers)
				_headers[h.Key] = h.Value;
			DateRetrieved = dateRetrieved;
			AlwaysUpdate = alwaysUpdate;
		}

		public string Path { get; }

		public Uri ResponseUri { get; }

		public IEnumerable<KeyValuePair<string, string>> Headers => _headers;

		public DateTimeOffset DateRetrieved { get; }

		public bool AlwaysUpdate { get; }

		/// <summary>
		/// Null when no Content-Type header was stored.
		/// </summary>
		public string ContentType => _headers.TryGetValue("Content-Type", out var type) ? type : null;

		public override bool Equals(object obj)
		{
			// Equality ignores headers. The hash uses only Path and DateRetrieved, both of which
			// are part of equality.
			return obj is IFileData other && other.Path == Path && other.DateRetrieved == DateRetrieved
				&& other.AlwaysUpdate == AlwaysUpdate && UriComponentComparer.HttpRequestUrl.Equals(other.ResponseUri, ResponseUri);
		}

		public override int GetHashCode()
		{
			return Path.GetHashCode() ^ DateRetrieved.GetHashCode();
		}
	}
}
