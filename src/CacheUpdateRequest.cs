using System;
using System.IO;
using System.Net;
using System.Linq;
using GaldaLin.TouchApp.Viewer.Utils;
namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// A request to update the <see cref="IFileData"/> in the Cache, or to delete the <see cref="IFileData"/>
    /// if the server responds as though it has been deleted.
    /// Differs from a base request only in how the request is formed and how the
    /// Response is handled.
    /// </summary>
    public class CacheUpdateRequest : BaseCacheRequest
    {
		const string TAG = "CacheUpdateRequest";
        /// <summary>
        /// This is the local instance of the cached file data information
        /// </summary>
		public IFileData FileData {
			get;
			protected set;
		}
		/// <param name="filedata">Filedata.</param>
		public CacheUpdateRequest(IFileData filedata)
			: base(filedata.ResponseUri)
        {
			this.FileData = filedata;
		}
		protected override HttpWebRequest MakeRequest()
		{
			if (FileData == null)
				throw new InvalidOperationException("CacheUpdateRequests can only be used once");
			var request = base.MakeRequest();
			var fCacheData = new FastCacheInfo(FileData);
            if (fCacheData.IsCacheable)
            {
                if (fCacheData.LastModified.HasValue)
                {
                    request.IfModifiedSince = fCacheData.LastModified.Value.UtcDateTime;
                }
                if (!string.IsNullOrWhiteSpace(fCacheData.ETag))
                {
                    request.Headers.Set(HttpRequestHeader.IfNoneMatch, fCacheData.ETag);
                }
            }
			return request;
		}
        /// <summary>
        /// This method must be called whenever the response is returned, and before the response is disposed
        /// </summary>
		public override void HandleResponseSync(CacheResponse response)
        {
			if (FileData == null)
				throw new InvalidOperationException("CacheUpdateRequests can only be used once");
			if(response == null)
			{
				FileData = null;
				return;
			}
			FileData addedReplacer = null;
			try {
				Cache cache = Cache.Instance;
				//We can't trust file information if it changed since this was called
				IFileData check;
	            cache.ResponseFileMap.TryGetValue(FileData.ResponseUri, out check);
				if(!FileData.Equals(check))
				{
					FileData = null;
					return;
				}
	            switch (response.StatusCode)
	            {
					case HttpStatusCode.NotModified:
						response.UpdateFileMap(FileData, false);
						break;
	                case HttpStatusCode.OK:
						IFileData removed;
						if (!cache.ResponseFileMap.TryRemove(FileData.ResponseUri, out removed))
							break;
						if (!FileData.Equals(removed))
						{
							//addback remove
							cache.ResponseFileMap.TryAdd(removed.ResponseUri, removed);
							break;
						}
						var path = cache.CreateFilePath(FileData.Path);
						AppCore.FileSys.DeleteFile(path);
						if (response.TempFile != null) {
							//If it redirected, this information is important to preserve otherwise the
							//system will mishandle redirects (treat resource as changed each time)
							addedReplacer = new FileData(FileData.Path, 
							                             response.ResponseUri, 
							                             response.Headers, 
							                             response.DateRetrieved,
							                             FileData.AlwaysUpdate);
							AppCore.FileSys.MoveFile(response.TempFile.FilePath, path);
							cache.ResponseFileMap.TryAdd(addedReplacer.ResponseUri, addedReplacer);
						}
						if (response.RequestUri != response.ResponseUri) {
							//Add a new redirect mapping
							cache.RequestResponseMap.TryAdd(response.RequestUri, SpecialResponse.RedirectResponse(response.RequestUri, response.ResponseUri));
						}
	                    break;
					//Deleting it is one thing, but it's like a delete, so if it came back
					//a server error we'll say, it's no different than before, so do nothing, 
					//if not found or gone, if it throws an error just allow it as it's not expected.
					case HttpStatusCode.BadRequest:
						break;
					case HttpStatusCode.NotFound:
					case HttpStatusCode.Gone:
						if (cache.ResponseFileMap.TryRemove(FileData.ResponseUri, out removed))
							AppCore.FileSys.DeleteFile(cache.GetFilePath(removed.Path));
						break;
	            }
	        } finally
	        {
	            response.DeleteTemporaryFile();
	        }
			FileData = null;
        }
    }
}
