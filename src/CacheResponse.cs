/*
 * Captures one fetched response: its status, its headers and, for a 200, its body in a temporary
 * file. It then records the response in the shared cache maps, either as a redirect or as a file
 * entry. The response is disposed once read, so later steps work only from the copied values and
 * the temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace GaldaLin.TouchApp.Viewer
{
	public class CacheResponse
	{
		const string TAG = nameof(CacheResponse);

		public CacheResponse(Uri requestUri, HttpWebResponse response)
		{
			RequestUri = requestUri;
			// With no response, the entry points at the request URI, with an empty header set and
			// the default status.
			ResponseUri = response?.ResponseUri ?? requestUri;
			DateRetrieved = DateTimeOffset.UtcNow;
			Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (response == null)
				return;
			using (response)
			{
				StatusCode = response.StatusCode;
				foreach (var key in response.Headers.AllKeys)
					Headers[key] = response.Headers[key];
				if (StatusCode == HttpStatusCode.OK)
				{
					using (var body = response.GetResponseStream())
						TempFile = new TempCacheFile(body);
				}
			}
			TraceLog.Verbose(TAG, "{0} {1} -> {2}", (int)StatusCode, RequestUri, ResponseUri);
		}

		public HttpStatusCode StatusCode { get; }

		public Uri RequestUri { get; }

		public Uri ResponseUri { get; }

		public bool WasRedirected => !UriComponentComparer.HttpRequestUrl.Equals(RequestUri, ResponseUri);

		public IDictionary<string, string> Headers { get; }

		public DateTimeOffset DateRetrieved { get; }

		public TempCacheFile TempFile { get; }

		public void AddOrUpdateRedirect()
		{
			Cache.Instance.RequestResponseMap[RequestUri] = SpecialResponse.RedirectResponse(RequestUri, ResponseUri);
		}

		public void AddOrUpdateFileMap(bool replaceFile = true)
		{
			Cache.Instance.ResponseFileMap.TryGetValue(ResponseUri, out var fileData);
			UpdateFileMap(fileData, replaceFile);
		}

		// Maps ResponseUri to the body (moved into the cache's new/ folder) or, without replaceFile, to the
		// old file with its stored headers updated from this response (RFC 7234 4.3.4).
		public void UpdateFileMap(IFileData fileData, bool replaceFile)
		{
			// Replacing needs a body on disk. A non-200 response has none, so it falls back to
			// updating the old entry, and with no old entry nothing is recorded.
			replaceFile &= TempFile?.FilePath != null;
			if (!replaceFile && fileData == null)
				return;
			// Old headers come first and new ones overwrite them case-insensitively in FileData.
			// Content-Length is skipped because the stored body is the old one.
			var headers = replaceFile ? Headers
				: fileData.Headers.Concat(Headers.Where(h => !h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)));
			var path = replaceFile ? TempFile.MoveToNewCacheFile(ResponseUri) : fileData.Path;
			var cache = Cache.Instance;
			cache.ResponseFileMap[ResponseUri] = new FileData(path, ResponseUri, headers, DateRetrieved, fileData?.AlwaysUpdate ?? false);
			// The replaced body file is deleted after the map points at the new one. An
			// IOException leaves it behind without failing the update.
			if (replaceFile && fileData != null)
			{
				try
				{
					AppCore.FileSys.DeleteFile(cache.GetFilePath(fileData.Path));
				}
				catch (IOException) { }
			}
		}

		public void DeleteTemporaryFile()
		{
			TempFile?.DeleteFile();
		}
	}
}
