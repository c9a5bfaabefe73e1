/*
 * A stored cached response: its file path, source URI, headers, retrieval time and update flag.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer
{
	public interface IFileData
	{
		string Path { get; }

		Uri ResponseUri { get; }

		IEnumerable<KeyValuePair<string, string>> Headers { get; }

		DateTimeOffset DateRetrieved { get; }

		bool AlwaysUpdate { get; }

		string ContentType { get; }
	}
}
