using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;
using Android.App;
using Android.Content;
using System.Net.Http.Headers;
using GaldaLin.TouchApp.Viewer.Utils;
namespace GaldaLin.TouchApp.Viewer
{
    public class Cache:IRequestResponseFileMapping
    {
		readonly object _lock = new object();
		readonly object _fileLock = new object();

		protected Cache(IRequestResponseFileMapping mapping, bool enabled = true)
    	:this(mapping.RequestResponseMap, mapping.ResponseFileMap, enabled)
		{
		}
		protected Cache(IDictionary<Uri, SpecialResponse> reqRespMap = null, IDictionary<Uri, IFileData> respFileMap = null, bool enabled = true)
		{
			_enabled = enabled;
			if (!enabled)
			{
				reqRespMap = null;
				respFileMap = null;
			}
			
			if (reqRespMap == null)
			{
				
				_requestResponseMap = new ConcurrentDictionary<Uri, SpecialResponse>(UriComponentComparer.HttpRequestUrl);
			}
			else
			{
				_requestResponseMap = new ConcurrentDictionary<Uri,SpecialResponse>(reqRespMap, UriComponentComparer.HttpRequestUrl);
			}
			if(respFileMap == null)
			{
				_responseFileMap = new ConcurrentDictionary<Uri, IFileData>(UriComponentComparer.HttpRequestUrl);
			}
			else
			{
				_responseFileMap = new ConcurrentDictionary<Uri, IFileData>(respFileMap, UriComponentComparer.HttpRequestUrl);
			}
		}

		bool _enabled = true;

		/// <summary>
		/// The file storing the actual cache data as response files
		/// Relative to this value is the <see cref="IFileData.Path"/> of each <see cref="IFileData"/>
		/// </summary>
        public const string NEW_CACHE_FILE_FOLDER = "new";
		const string TAG = "Cache";
		/// <summary>
		/// Maps the uris of http requests to the uris that they had redirected to
		/// This should be populated in order for resolving
		/// </summary>
		ConcurrentDictionary<Uri, SpecialResponse> _requestResponseMap;
		/// <summary>
		/// Maps Uris ResponseUris (final) to their response data
		/// </summary>
		ConcurrentDictionary<Uri, IFileData> _responseFileMap;
        public System.Collections.Concurrent.ConcurrentDictionary<Uri, SpecialResponse> RequestResponseMap
        {
            get
            {
				lock(_lock)
            		return _requestResponseMap;
            }
        }
        public System.Collections.Concurrent.ConcurrentDictionary<Uri, IFileData> ResponseFileMap
        {
            get
            {
				lock (_lock)
					return _responseFileMap;
            }
        }
		public Boolean Enabled
		{
			get {
				return _enabled;
			}
		}
		/// <summary>
		/// Gets the cache update requests that have expired.
		/// If includeNonCacheable is true, it will include entries that are not cacheable,
		/// because they almost certainly need to be updated.
		/// </summary>
		/// <param name="includeNonCacheable"></param>
		/// <returns></returns>
        public IEnumerable<CacheUpdateRequest> GetNeededCacheUpdates(Boolean includeNonCacheable = true)
        {
			if (!Enabled)
				return Enumerable.Empty<CacheUpdateRequest>();

            var now = DateTimeOffset.UtcNow;
			return
				ResponseFileMap.Values
					.Select(fd => new { fd, ci = new FastCacheInfo(fd) })
					.Where(a => 
						{
							if (a.fd.AlwaysUpdate)
								return true;
							if (!a.ci.IsCacheable || a.ci.IsFreshAtDateTime(now))
								return includeNonCacheable && !a.ci.IsCacheable;
							return true;
						})
					.Select(a => new CacheUpdateRequest(a.fd));
        }
		/// <summary>
		/// Gets all updates, including works that have not expired.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<CacheUpdateRequest> GetAllCacheUpdates()
		{
			if (!Enabled)
				return Enumerable.Empty<CacheUpdateRequest>();
			return
			ResponseFileMap.Values
					   .Select(fd => new CacheUpdateRequest(fd));
		}
		/// <summary>
		/// Executes the requests
		/// </summary>
		/// <param name="requests">The requests to be executed</param>
		/// <returns></returns>
		public Task ExecuteUpdates(IEnumerable<BaseCacheRequest> requests, IProgress<ProgressStatus> progress = null)
		{
            return ExecuteUpdates(requests, CancellationToken.None, progress);
		}
		
		public Task ExecuteUpdates(IEnumerable<BaseCacheRequest> requests, CancellationToken cancellationToken, IProgress<ProgressStatus> progress = null)
        {
			if (!Enabled)
				return Task.FromResult(true);
			return Task.Run(() => PerformUpdates(requests, cancellationToken, progress), cancellationToken);
		}
		void PerformUpdates(IEnumerable<BaseCacheRequest> requests, CancellationToken cancellationToken, IProgress<ProgressStatus> progress)
		{
			if (!Enabled)
				return;
			cancellationToken.ThrowIfCancellationRequested();
			if (requests == null)
				throw new ArgumentNullException(nameof(requests));
			if (!requests.Any())
				return;
			var list = requests as List<BaseCacheRequest> ?? requests.ToList();
			cancellationToken.ThrowIfCancellationRequested();
			int total = list.Count;
			int cur = 0;
			var taskExceptions = new List<AggregateException>();
			var options = new ParallelOptions();
			options.MaxDegreeOfParallelism = 100;
			options.CancellationToken = cancellationToken;
			Parallel.ForEach(list, options, request =>
			{
			    try 
				{
					request.DoRequestAsync(cancellationToken).Wait();
				}
				catch(AggregateException e) 
				{
					lock (taskExceptions)
						taskExceptions.Add(e.Flatten());
				}
				if(progress != null && !cancellationToken.IsCancellationRequested)
					progress.Report(new ProgressStatus(Interlocked.Increment(ref cur), total));
			});
			UpdateAssetsFile();
			if(taskExceptions.Count > 0)
			{
				throw new AggregateException("Errors occurred updating the cache", taskExceptions);
			}
			cancellationToken.ThrowIfCancellationRequested();
		}
		/// <summary>
		/// Gets the size of the cache, asynchronously
		/// </summary>
		/// <returns></returns>
		public Task<long> GetCacheSizeAsync()
		{
			if(!Enabled)
				return Task.FromResult<long>(0);
			return AppCore.FileSys.SizeOfDirectoryAsync(CachePath);
		}


		public void UpdateAssetsFile()
		{
			if (!Enabled)
				return;
			lock (_fileLock)
			{
				Dictionary<Uri, IFileData> respMapCopy;
				Dictionary<Uri, SpecialResponse> reqMapCopy;
				lock (_lock)
				{
					respMapCopy = new Dictionary<Uri, IFileData>(ResponseFileMap);
					reqMapCopy = new Dictionary<Uri, SpecialResponse>(RequestResponseMap);
				}
				var aFile = new AssetsFile(reqMapCopy, respMapCopy);
				using (Stream stream = AppCore.FileSys.OpenWrite(Path.Combine(CachePath, "assets.xml")))
				{
					aFile.WriteToStream(stream, null, true);
				}
			}
		}
		public void ReloadAssetsFile()
		{
			if (!Enabled)
				return;
			var assetsPath = this.GetFilePath("assets.xml");
			if (!AppCore.FileSys.FileExists(assetsPath))
			{
				throw new InvalidOperationException(string.Format("Could not find {0} file in cache to reload assets", "assets.xml"));
			}
			AssetsFile assetsFile;
			using (Stream stream = AppCore.FileSys.OpenRead(assetsPath))
			{
				assetsFile = AssetsFile.FromStream(stream, null);
			}
			LoadAssets(assetsFile);
		}
		/// <summary>
		/// Loads the assets into this instance.
		/// This will overwrite the carrent maps from the assets file
		/// </summary>
		/// <param name="aFile"></param>
		public void LoadAssets(AssetsFile aFile)
		{
			if (!Enabled)
				return;
			lock (_lock)
			{
				var reqMap = new ConcurrentDictionary<Uri, SpecialResponse>(aFile.RequestResponseMap, UriComponentComparer.HttpRequestUrl);
				var fileMap = new ConcurrentDictionary<Uri, IFileData>(aFile.ResponseFileMap, UriComponentComparer.HttpRequestUrl);
				_requestResponseMap = reqMap;
				_responseFileMap = fileMap;
			}
		}
		IDictionary<Uri, SpecialResponse> IRequestResponseFileMapping.RequestResponseMap {
			get {
				return this.RequestResponseMap;
			}
		}
		IDictionary<Uri, IFileData> IRequestResponseFileMapping.ResponseFileMap {
			get {
				return this.ResponseFileMap;
			}
		}
		public void Clear()
		{
			lock (_lock)
			{
				TraceLog.Info(TAG, "Clearing main cache files");
				var path = CachePath;
				if (AppCore.FileSys.DirectoryExists(path))
				{
					AppCore.FileSys.DeleteDirectory(path);
				}
				AppCore.FileSys.CreateDirectory(path);
				RequestResponseMap.Clear();
				ResponseFileMap.Clear();
			}
		}
		public void DisableCaching()
		{
			lock (_fileLock)
			{
				lock (_lock)
				{
					if (!Enabled)
						return;
					Clear();
					ClearTemp();
					UpdateAssetsFile();
					_enabled = false;
				}
			}
		}
		public Boolean EnableCaching()
		{
			lock (_lock)
			{
				if (_enabled)
					return _enabled;
				_enabled = true;
			}
			return _enabled;
		}
		public void ClearTemp()
		{
			var tempPath = TempPath;
			if (AppCore.FileSys.DirectoryExists(tempPath))
			{
				AppCore.FileSys.DeleteDirectory(tempPath);
			}
		}
		/// <summary>
		/// Gets or creates the path of the file to be saved to the cache
		/// </summary>
		/// <param name="relPath">the <see cref="IFileData.Path"/> of the <see cref="IFileData"/></param>
		/// <returns></returns>
        public string CreateFilePath(string relPath)
        {
            if (relPath == null)
                throw new ArgumentNullException("relPath");
			var parentDir = Path.Combine(CachePath, Path.GetDirectoryName(relPath));
			AppCore.FileSys.CreateDirectory(parentDir);
            return GetFilePath(relPath);
        }
		/// <summary>
		/// Gets the path of a file created by CacheFile
		/// </summary>
		/// <param name="relPath">the <see cref="IFileData.Path"/> of the <see cref="IFileData"/></param>
		/// <returns></returns>
        public string GetFilePath(string relPath)
        {
			if (relPath == null)
				throw new ArgumentNullException("relPath");
			return Path.Combine(CachePath, relPath);
        }

		static Cache _Instance = null;

		public static Cache Instance
		{
			get
			{
				if (_Instance == null)
				{
					bool enabled = PersistentLayer.Instance.GetBool("cache.user.enabled", true);
					if (!AppCore.IsPreviewApp)
					{
						enabled &= AppCore.CurrentAppInfo.CacheEnabledAndroid;
					}
					if (!enabled)
					{
						TraceLog.Info(TAG, "Offline Caching is disabled");
						return _Instance = new Cache(null, null, false);
					}
					AssetsFile aFile = null;
					var assetsPath = Path.Combine(CachePath, "assets.xml");
					try
					{
						if (AppCore.FileSys.FileExists(assetsPath))
						{
							using (Stream stream = AppCore.FileSys.OpenRead(assetsPath))
							{
								aFile = AssetsFile.FromStream(stream, null);
							}
						}
						else
						{
							aFile = BundleAssets();
						}
					}
					catch (Exception e)
					{
						TraceLog.Error(TAG, "Error reading assets.xml to create cache");
						TraceLog.Unexpected(TAG, e);
						throw;
					}
					if (aFile == null)
					{
						_Instance = new Cache(null, null, true);
					}
					else
					{
						_Instance = new Cache(aFile);
					}
				}
				return _Instance;
			}
		}
		/// <summary>
		/// Creates a new <see cref="AssetsFile"/> from the files
		/// included in the original Application apk.
		/// </summary>
		/// <returns>The <see cref="AssetsFile"/></returns>
		public static AssetsFile BundleAssets()
		{
			AssetsFile rFile = null;
			var context = global::Android.App.Application.Context;
			if (context.Assets.List("").Any(f => f.Contains("assets.xml")))
			{
				using (var stream = context.Assets.Open("assets.xml"))
				{
					rFile = AssetsFile.FromStream(stream, null);
				}
			}
			else
			{
				rFile = new AssetsFile();
			}
			return rFile;
		}

		private const string CACHE_DIR_NAME = "cache";
		private static string _cachePath;
		/// <summary>
		/// The full path to the cache directory in the app
		/// </summary>
		/// <value><see cref="_cachePath"/></value>
		public static string CachePath
		{
			get
			{
				if (_cachePath == null)
				{
					_cachePath = Application.Context.GetDir(CACHE_DIR_NAME, FileCreationMode.Private).AbsolutePath;
				}
				return _cachePath;
			}
		}
		private static string _tempPath;
		/// <summary>
		/// The full path to the app's default Cache Dir
		/// </summary>
		/// <value><see cref="_tempPath"/></value>
		public static string TempPath
		{
			get
			{
				if (_tempPath == null)
				{
					_tempPath = Application.Context.CacheDir.AbsolutePath;
				}
				return _tempPath;
			}
		}
		/// <summary>
		/// Get the file from the cache using the relative path
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
        public Stream GetData(string path)
        {
			if (!Enabled)
				return null;
			if(path.StartsWith("/"))
			{
				path = path.Substring(1);
			}
			string filePath = Path.Combine(CachePath, path);
            if (AppCore.FileSys.FileExists(filePath))
            {
                return AppCore.FileSys.OpenRead(filePath);
            }
            return null;
        }                
    }
}
