/*
 * Holds the platform-neutral core of the app. Subclasses supply storage paths, asset loading and
 * databases, and this class caches the bundled settings, the build settings and the current
 * settings, then derives flags and ids from them. The bundled AppInfo ships with the app. The
 * current AppInfo is read from appinfo.xml in DataPath, or from the bundled one when that file is
 * absent, and is replaced through SaveAppInfo. Reads and updates of the cached current AppInfo
 * share mLock, and saves are chained on one task so they reach disk in call order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer
{
	abstract class AppCoreBase : IAppCoreInstance
	{
		const string TAG = nameof(AppCoreBase);
		/// <summary>
		/// Cached current settings, guarded by mLock. Null means the next CurrentAppInfo read loads
		/// them again.
		/// </summary>
		protected AppInfo mCurAppInfo;
		/// <summary>
		/// Tail of the chain of pending saves; each new save is queued behind it.
		/// </summary>
		protected Task mSaveCurInfoTask;

		protected AppInfo mBundleAppInfo;
		protected BuildInfo mBuildInfo;

		public abstract string DataPath { get; }
		public abstract string DefaultUserAgent { get; }

		public abstract Utils.IFileSystemAdapter FileSys { get; }
		public abstract IPushLogDB PushLogDB { get; }
		public abstract ITenantDB TenantDB { get; }
		public abstract IFavoriteDB FavoriteDB { get; }

		public abstract IAnalytics Analytics { get; }

		protected abstract AppInfo LoadBundleAppInfo();
		protected abstract BuildInfo LoadBuildInfo();

		public virtual bool IsPreviewApp
		{
			get
			{
				return BundleAppInfo.Build == AppInfo.BuildType.Preview;
			}
		}

		public virtual bool IsMulti
		{
			get
			{
				return BundleAppInfo.IsMultiTenant;
			}
		}

		public virtual bool IsDisabled
		{
			get
			{
				// Preview builds are never reported disabled. Other builds follow IsActive of the
				// current settings, which UpdateAppInfo clears when the server returns no info.
				return !IsPreviewApp & !CurrentAppInfo.IsActive;
			}
		}

		public virtual BuildInfo BuildInfoData
		{
			get
			{
				// Loaded once and kept. A load failure is logged and rethrown, leaving the field
				// null so the next read tries again.
				if (mBuildInfo == null)
				{
					try
					{
						mBuildInfo = LoadBuildInfo ();
					}
					catch (Exception ex)
					{
						TraceLog.Unexpected (TAG, ex, "BuildInfoData");

						throw;
					}
				}

				return mBuildInfo;
			}
		}

		public virtual AppInfo BundleAppInfo
		{
			get
			{
				// Unlike BuildInfoData, an IOException here is only logged, so the property
				// returns null and the next read retries the asset.
				if (mBundleAppInfo == null)
				{
					try
					{
						mBundleAppInfo = LoadBundleAppInfo ();
					}
					catch (IOException)
					{
						TraceLog.Error (TAG, "Could not read AppInfo from assets");
					}
				}

				return mBundleAppInfo;
			}
		}

		protected readonly object mLock = new object ();

		public virtual AppInfo CurrentAppInfo
		{
			get
			{
				lock (mLock)
				{
					// A saved file in DataPath wins over the bundled asset, so settings written by
					// SaveAppInfo are used again after a restart.
					if (mCurAppInfo == null)
					{
						var wFile = Path.Combine (DataPath, "appinfo.xml");
						try
						{
							if (FileSys.FileExists (wFile))
							{
								using (var inStream = FileSys.OpenRead (wFile))
								{
									mCurAppInfo = AppInfo.FromStream (inStream);
								}
							}
							else
							{
								mCurAppInfo = LoadBundleAppInfo ();
							}
						}
						catch (IOException)
						{
							// On an IOException the field stays null and this read returns null;
							// the next read tries again.
							TraceLog.Error (TAG, "Error reading Current AppInfo");
						}
					}

					return mCurAppInfo;
				}
			}
		}

		public virtual void ReloadAppInfo ()
		{
			lock (mLock)
			{
				// Only drops the cache; the file is read again on the next CurrentAppInfo access.
				mCurAppInfo = null;
			}
		}

		public virtual Task SaveAppInfo (AppInfo info)
		{
			if (info == null)
			{
				TraceLog.Warn (TAG, "Ignoring call to SaveCurrentAppInfo with null argument");

				// A null argument queues nothing. The caller still gets the pending save, or an
				// already completed task, to await.
				return mSaveCurInfoTask ?? Task.FromResult(true);
			}

			lock (mLock)
			{
				// We have a write pending, so wait for it to finish.

				if (mSaveCurInfoTask != null)
				{
					// ContinueWith starts the next write once the previous one ends, even if it
					// failed, so writes keep their call order.
					mSaveCurInfoTask = mSaveCurInfoTask.ContinueWith (t => DoSaveAppInfo(info));
				}
				else
				{
					mSaveCurInfoTask = Task.Run (() => DoSaveAppInfo (info));
				}

				return mSaveCurInfoTask;
			}
		}

		protected virtual void DoSaveAppInfo (AppInfo info)
		{
			var wPath = Path.Combine (DataPath, "appinfo.xml");
			try
			{
				using (var outStream = FileSys.OpenWrite (wPath))
				{
					info.WriteToStream (outStream);
				}

				// Read it back in and log it
				using (var memStream = new MemoryStream())
				{
					// Serialises the object a second time into memory only to log the XML that was
					// written.
					info.WriteToStream (memStream);
					memStream.Seek (0, SeekOrigin.Begin);
					using (var reader = new StreamReader(memStream))
					{
						TraceLog.Debug (TAG, "Wrote AppInfo:\n{0}", reader.ReadToEnd());
					}
				}

				lock (mLock)
				{
					// The cache changes only after the file write succeeded, so CurrentAppInfo
					// then returns this object without reading the file.
					mCurAppInfo = info;
				}
			}
			catch (Exception ex)
			{
				TraceLog.Unexpected (TAG, ex, "DoSaveAppInfo");

				throw;
			}
		}

		public virtual string ShareContent
		{
			get
			{
				string share = CurrentAppInfo.ShareContent;

				if (IsMulti)
				{
					var currentTenant = TenantDB.CurrentTenant;
					if (currentTenant != null && currentTenant.Id != 0)
					{
						// Without both texts there is nothing to combine, so no share text is
						// offered.
						if (share == null || currentTenant.ShareContent == null)
						{
							return null;
						}

						// Keeps the app's words except the last, then adds the tenant text's last
						// word: app "Get our app AppX" and tenant "Try TenantY" give "Get our app
						// TenantY". A one-word or blank app text leaves only the tenant's last
						// word.
						var list = share.Split (' ').Where (f => !string.IsNullOrWhiteSpace (f)).ToList ();
						string tenantShare = string.Empty;
						for(var i = 0; i < list.Count - 1; i++)
						{
							tenantShare = tenantShare + list[i] + " ";
						}
						string[] tenantWords = currentTenant.ShareContent.Split (' ');
						tenantShare = tenantShare + tenantWords[tenantWords.Length - 1];
						share = tenantShare;
					}
				}

				// Empty or whitespace-only text is reported as null, so callers need only one
				// check.
				if (string.IsNullOrWhiteSpace (share))
				{
					return null;
				}

				return share;
			}
		}

		public virtual string GetFixedFooterUrl (string fUrl)
		{
			if (string.IsNullOrWhiteSpace (fUrl))
			{
				return null;
			}

			Uri uri;
			// Resolves fUrl relative to the APIv2Url base. An absolute fUrl comes back as itself,
			// and one that cannot be resolved gives null.
			if (Uri.TryCreate (new Uri(BuildInfoData.APIv2Url), fUrl, out uri))
			{
				return uri.ToString();
			}

			return null;
		}

		/// <summary>
		/// Generates a random file name with a fairly low probability of collision even in large directories.
		/// </summary>
		public virtual string GetUniqueFilePath (string dir)
		{
			return Path.Combine (dir, GetUniqueFileName (dir));
		}

		/// <summary>
		/// Generates a random file name with a fairly low probability of collision even in large directories.
		/// </summary>
		public virtual string GetUniqueFileName (string dir)
		{
			// Returns only the file name; GetUniqueFilePath joins it with dir. After 2000
			// colliding regenerations it stops and throws.
			string fileName = GenerateRandomFileName (GeneratedFileSuffix);
			string fullName = Path.Combine (dir, fileName);
			int i = 0;
			while (FileSys.FileExists (fullName))
			{
				fileName = GenerateRandomFileName (GeneratedFileSuffix);
				TraceLog.Info (TAG, "Had RandomFileName collision");
				fullName = Path.Combine (dir, fileName);

				if (++i >= 2000)
					throw new InvalidOperationException (string.Format("Unable to generate a unique file name in {0} after {1} attempts. This most likely means there are too many files in the directory.", dir, i));
			}
			return fileName;
		}

		protected virtual string GeneratedFileSuffix
		{
			get
			{
				return ".dat";
			}
		}

		protected virtual string GenerateRandomFileName (string suffix)
		{
			// A new GUID string followed by the suffix, by default ".dat".
			return Guid.NewGuid () + suffix;
		}

		public virtual int AppOrTenantId
		{
			get
			{
				// Multi-tenant apps use the selected tenant's Id, or the bundled AppId when no
				// tenant is selected. Preview apps use the AppId of the current settings. All
				// other apps use the bundled AppId.
				if (IsMulti)
				{
					return TenantDB.CurrentTenant != null ? TenantDB.CurrentTenant.Id : BundleAppInfo.AppId;
				}

				if (IsPreviewApp)
				{
					return CurrentAppInfo.AppId;
				}

				return BundleAppInfo.AppId;
			}
		}
	}
}
