using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace GaldaLin.TouchApp.Viewer.API
{
	// The app's client of the TouchApp REST API v2 (BuildInfo.APIv2Url, token in the Authorization header)
	// and of the push-log service (BuildInfo.PushLogServiceAddress).
	public static class ANApi
	{
		const string TAG = nameof(ANApi);

		public static AppInfo FetchAppInfoSync ()
		{
			return FetchAppInfoSync (AppCore.BundleAppInfo.AppId.ToString ());
		}

		// null when the server does not know the app.
		public static AppInfo FetchAppInfoSync (string appId)
		{
			using (var response = Get (ApiUri ($"apps/{appId}/appinfo"), 30))
			{
				if (response == null)
				{
					TraceLog.Warn (TAG, "The server has no app {0}", appId);
					return null;
				}

				using (var stream = response.GetResponseStream ())
				{
					return AppInfo.FromStream (stream);
				}
			}
		}

		// Saves the app's company video where VideoViewActivity plays it from, then calls onReady; false when the app has none or the download fails.
		public static async Task<bool> DownloadVideoAsync (Action onReady)
		{
			var file = Path.Combine (Path.GetTempPath (), Constant.VIDEO_FILENAME);
			try
			{
				if (!await DownloadAsync (ApiUri ($"apps/{AppCore.CurrentAppInfo.AppId}/video"), file).ConfigureAwait (false))
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				TraceLog.Error (TAG, "Video download failed: {0} - {1}", ex.GetType ().Name, ex.Message);
				return false;
			}

			// Runs only after the file has been fully written. Because of ConfigureAwait(false),
			// it may run off the caller's thread.
			onReady ();
			return true;
		}

		/// <summary>
		/// Relative paths resolve as URI references, so APIv2Url and PushLogServiceAddress must end
		/// in a slash; otherwise their last segment is replaced.
		/// </summary>
		internal static Uri ApiUri (string relative) => new Uri (new Uri (AppCore.BuildInfoData.APIv2Url), relative);

		internal static Uri PushLogUri (string relative) => new Uri (new Uri (AppCore.BuildInfoData.PushLogServiceAddress), relative);

		// null when the server has none (404).
		internal static Task<T> GetJsonAsync<T> (Uri uri, int timeout = 30) where T : class
		{
			// Get blocks, so it runs on the thread pool.
			return Task.Run (() =>
			{
				using (var response = Get (uri, timeout))
				{
					if (response == null)
					{
						return null;
					}

					using (var reader = new StreamReader (response.GetResponseStream ()))
					{
						return JsonConvert.DeserializeObject<T> (reader.ReadToEnd ());
					}
				}
			});
		}

		// false when the server has no such file (404).
		internal static Task<bool> DownloadAsync (Uri uri, string file, CancellationToken cancellationToken = default (CancellationToken))
		{
			return Task.Run (() =>
			{
				using (var response = Get (uri, 60))
				{
					if (response == null)
					{
						return false;
					}

					AppCore.FileSys.CreateDirectory (Path.GetDirectoryName (file));
					using (var stream = response.GetResponseStream ())
					using (var outStream = AppCore.FileSys.OpenWrite (file))
					{
						stream.CopyTo (outStream);
					}
					return true;
				}
			}, cancellationToken);
		}

		/// <summary>
		/// Blocking GET with the timeout in seconds (30 gives 30000 ms). A 404 gives null; other
		/// WebExceptions are rethrown. The error response is disposed in both cases.
		/// </summary>
		static HttpWebResponse Get (Uri uri, int timeout)
		{
			var request = WebRequest.CreateHttp (uri);
			request.Timeout = timeout * 1000;
			// Only URLs that start with APIv2Url get the token, so push-log requests are sent
			// without it.
			if (uri.AbsoluteUri.StartsWith (AppCore.BuildInfoData.APIv2Url, StringComparison.Ordinal))
			{
				request.Headers[HttpRequestHeader.Authorization] = "Bearer " + AppCore.BuildInfoData.APIv2Token;
			}

			try
			{
				return (HttpWebResponse)request.GetResponse ();
			}
			catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
			{
				ex.Response.Dispose ();
				return null;
			}
			catch (WebException ex)
			{
				ex.Response?.Dispose ();
				throw;
			}
		}
	}
}
