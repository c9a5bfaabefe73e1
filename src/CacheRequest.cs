/*
 * Applies the result of a one-shot cache fetch to the shared Cache.Instance maps and cache
 * directory. HandleResponseSync branches on the status code: OK stores the response file, 404 and
 * 410 drop the stored file and mark any existing request mapping for deletion, and 304 refreshes
 * the file-map entry. On redirects, both the file stored under the request URI and the mapping
 * keyed by the final URI are replaced. The temporary file is deleted in a finally block.
 */
using System;
using System.IO;
using System.Net;
using GaldaLin.TouchApp.Viewer.Utils;
using System.Net.Http;
using System.Net.Http.Headers;
namespace GaldaLin.TouchApp.Viewer
{
    public class CacheRequest: BaseCacheRequest
    {
        const string TAG = "CacheRequest";
			/// <summary>
			/// Cleared after a response is handled, or when the response is null; once null, later
			/// calls return at once.
			/// </summary>
			Uri cacheUri;
        public CacheRequest(Uri requestUri) : base(requestUri)
        {
			cacheUri = requestUri;
        }
        public override void HandleResponseSync(CacheResponse response)
        {
			if (cacheUri == null)
				return;
			if(response == null)
			{
				cacheUri = null;
				return;
			}
            var cache = Cache.Instance;
            try
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
						// The entry under the original request URI is removed from the map first,
						// but its file is deleted only after the new entries are written.
						if(response.WasRedirected)
						{
							IFileData fData = null;
							cache.ResponseFileMap.TryRemove(response.RequestUri, out fData);
							SpecialResponse oldRedirectMapping;
							cache.RequestResponseMap.TryRemove(response.ResponseUri, out oldRedirectMapping);
							response.AddOrUpdateRedirect();
							response.AddOrUpdateFileMap();
							if (fData != null)
							{
								try
								{
									AppCore.FileSys.DeleteFile(Path.Combine(Cache.CachePath, fData.Path));
								}
								catch (IOException) { }
							}
						} else 
						{
							SpecialResponse oldRedirectMapping;
							// Without a redirect, any mapping keyed by the request URI is dropped
							// before the file entry is written.
							cache.RequestResponseMap.TryRemove(response.RequestUri, out oldRedirectMapping);
							response.AddOrUpdateFileMap();
						}
                        break;
					case HttpStatusCode.Gone:
					case HttpStatusCode.NotFound:
						// A 404 or 410 reached through a redirect leaves the cache unchanged.
						if(response.WasRedirected)
							break;
						//Remove or update in the map
						if(cache.RequestResponseMap.ContainsKey(response.RequestUri))
						{
							// An existing mapping is replaced with a Delete marker rather than
							// removed; absent keys are not added.
							cache.RequestResponseMap[response.RequestUri] = new SpecialResponse(response.RequestUri, SpecialResponseType.Delete);
						}
						IFileData removeRequestFor;
                        //Remove our Response Data
                        if (cache.ResponseFileMap.TryRemove(response.RequestUri, out removeRequestFor))
                        {
							try {
								// An IOException here is ignored, so the map entry stays removed
								// even if the file cannot be deleted.
								AppCore.FileSys.DeleteFile(Path.Combine(Cache.CachePath, removeRequestFor.Path));
							} catch(IOException) {}
                        }
                        break;
					case HttpStatusCode.BadRequest:
						break;
                    case HttpStatusCode.NoContent:
						break;
					case HttpStatusCode.NotModified:
						//if non-success, the server may still be trying to update the file
						response.AddOrUpdateFileMap(false);
						break;
                }
            } finally
            {
                response.DeleteTemporaryFile();
            }
			cacheUri = null;
        }

		/// <summary>
		/// Same steps as the redirected OK branch of HandleResponseSync.
		/// </summary>
		private void HandleOK_Redirect(CacheResponse response)
		{
			Cache cache = Cache.Instance;
			IFileData removing = null;
			cache.ResponseFileMap.TryRemove(response.RequestUri, out removing);

			SpecialResponse _redirResp;
			cache.RequestResponseMap.TryRemove(response.ResponseUri, out _redirResp);
			response.AddOrUpdateRedirect();
			response.AddOrUpdateFileMap();
			//Delete the old redirected file, it is useless
			if (removing == null)
				return;
			try
			{
				AppCore.FileSys.DeleteFile(Path.Combine(Cache.CachePath, removing.Path));
			} catch(IOException){};
		}
    }
}
