/*
 * Tests the response cache. Pages are written into the server's sites/cachetest folder, fetched
 * through Cache.Instance.ExecuteUpdates, and checked through ResponseFileMap, RequestResponseMap
 * and the cached files on disk. One test drives a real WebView through InterceptingWebClient with
 * the phone's network switched off. The freshness theory builds header sets by hand and feeds them
 * to FastCacheInfo.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Webkit;
using GaldaLin.TouchApp.Viewer;
using GaldaLin.TouchApp.Viewer.Android;
using GaldaLin.TouchApp.Viewer.Utils;
using Xunit;

namespace TouchApp.Tests
{
	[Collection ("app")]
	public class CacheTests
	{
		readonly TestEnv env;

		public CacheTests (TestEnv env)
		{
			this.env = env;
		}

		// A page of the customer's site, written into the server's copy of its data.
		Uri Page (string name, string body)
		{
			string file = Path.Combine (env.ServerDataDir, "sites", "cachetest", name);
			Directory.CreateDirectory (Path.GetDirectoryName (file));
			File.WriteAllText (file, body);
			// Moving the write time ten minutes back puts the file's time well before any request
			// the test makes.
			File.SetLastWriteTimeUtc (file, DateTime.UtcNow.AddMinutes (-10));
			return new Uri (env.Server.BaseUrl + "sites/cachetest/" + name);
		}

		/// <summary>
		/// The URL path loses its leading slash first, since Path.Combine would drop the data
		/// folder for a rooted path: /sites/cachetest/update.html becomes
		/// ServerDataDir/sites/cachetest/update.html.
		/// </summary>
		string ServerFile (Uri page) => Path.Combine (env.ServerDataDir, page.AbsolutePath.Substring (1));

		static void Run (params BaseCacheRequest[] requests) => Cache.Instance.ExecuteUpdates (requests).Wait ();

		static string Cached (Uri url) => File.ReadAllText (Cache.Instance.GetFilePath (Cache.Instance.ResponseFileMap[url].Path));

		/// <summary>
		/// Clearing the private static _Instance field leaves no cache object behind; the redirect
		/// test relies on the next Cache.Instance read building one from what was persisted.
		/// </summary>
		static void Restart () => typeof (Cache).GetField ("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, null);

		[Fact]
		public void APageSeenOnlineIsShownOfflineWithItsTypeAndCharset ()
		{
			var url = Page ("offline.html", "<html><head><title>Café offline</title></head><body>Seen once</body></html>").ToString ();
			var client = new InterceptingWebClient ();
			ConcurrentBag<BaseCacheRequest> requests = null;
			// The requests the client collected while loading arrive with PageFinished. They are
			// executed after the load, so the page is cached before the network goes off.
			client.PageFinished += (s, e) => requests = e.CacheRequest;
			var view = env.Phone.RunOnUi (() =>
			{
				var v = new WebView (Application.Context);
				v.SetWebViewClient (client);
				v.LoadUrl (url);
				return v;
			});
			env.Phone.Do ("wait 0");
			Cache.Instance.ExecuteUpdates (requests).Wait ();

			env.Phone.Do ("network off");
			try
			{
				client.IsConnected = false;
				env.Phone.RunOnUi (() => view.LoadUrl (url));
				env.Phone.Do ("wait 0");
				Assert.Equal ("Café offline", view.Title);
#pragma warning disable 618
				// The deprecated string overload is called directly, with warning 618 suppressed,
				// to read the MIME type and encoding served from the cache. The data stream is
				// disposed because only those two values are checked.
				var response = client.ShouldInterceptRequest (view, url);
#pragma warning restore 618
				response.Data.Dispose ();
				Assert.Equal ("text/html", response.MimeType);
				Assert.Equal ("utf-8", response.Encoding);
			}
			finally
			{
				env.Phone.Do ("network on");
			}
		}

		[Fact]
		public void AnUpdateKeepsTheFileWhenNotModifiedReplacesItWhenChangedAndDropsItWhenGone ()
		{
			var url = Page ("update.html", "<title>first</title>");
			Run (new CacheRequest (url));
			var first = Cache.Instance.ResponseFileMap[url];
			// Overwriting the cached copy with a marker shows whether a later update refetched the
			// body or kept the file.
			File.WriteAllText (Cache.Instance.GetFilePath (first.Path), "kept");

			Run (new CacheUpdateRequest (first));
			var revalidated = Cache.Instance.ResponseFileMap[url];
			Assert.Equal ("kept", Cached (url));
			// Revalidating against an unchanged server file keeps the body but gives the entry a
			// newer DateRetrieved.
			Assert.True (revalidated.DateRetrieved > first.DateRetrieved);

			File.WriteAllText (ServerFile (url), "<title>second</title>");
			Run (new CacheUpdateRequest (revalidated));
			Assert.Equal ("<title>second</title>", Cached (url));

			var changed = Cache.Instance.ResponseFileMap[url];
			File.Delete (ServerFile (url));
			// With the server file deleted, the update removes both the map entry and the cached
			// file.
			Run (new CacheUpdateRequest (changed));
			Assert.False (Cache.Instance.ResponseFileMap.ContainsKey (url));
			Assert.False (File.Exists (Cache.Instance.GetFilePath (changed.Path)));
		}

		[Fact]
		public void ARedirectMapsTheRequestUrlToTheResponseFileAndSurvivesARestart ()
		{
			var target = Page ("moved/index.html", "<title>moved</title>");
			// With target at /sites/cachetest/moved/index.html, the relative path ../moved
			// resolves to /sites/cachetest/moved. The server is expected to redirect that to
			// /sites/cachetest/moved/.
			var request = new Uri (target, "../moved");
			Run (new CacheRequest (request));

			Restart ();
			var redirect = Cache.Instance.RequestResponseMap[request];
			Assert.Equal (SpecialResponseType.Redirect, redirect.Type);
			Assert.False (Cache.Instance.ResponseFileMap.ContainsKey (request));
			Assert.Equal (new Uri (target, "./"), redirect.ResponseUri);
			Assert.Equal ("<title>moved</title>", Cached (redirect.ResponseUri));
		}

		[Fact]
		public void NeededUpdatesAreTheStaleTheUncacheableAndTheAlwaysUpdatedEntries ()
		{
			var now = DateTimeOffset.UtcNow;
			var mine = new Dictionary<string, IFileData> ();
			void Entry (string name, string cacheControl, bool alwaysUpdate = false)
			{
				var uri = new Uri (env.Server.BaseUrl + "sites/cachetest/needed/" + name);
				var headers = new Dictionary<string, string> { { "Date", now.ToString ("r") }, { "Cache-Control", cacheControl } };
				// Entries go straight into ResponseFileMap with a Date of now, so only
				// Cache-Control and the alwaysUpdate flag decide whether an update is needed.
				Cache.Instance.ResponseFileMap[uri] = mine[name] = new FileData ("new/" + name, uri, headers, now, alwaysUpdate);
			}
			Entry ("fresh", "max-age=3600");
			Entry ("stale", "max-age=0");
			Entry ("nostore", "no-store");
			Entry ("always", "max-age=3600", true);
			try
			{
				// Each returned request is matched back to its name by FileData equality. Requests
				// for entries not made here give null and are dropped, and the names are sorted so
				// the order of results does not matter.
				string[] Needed (bool includeNonCacheable) => Cache.Instance.GetNeededCacheUpdates (includeNonCacheable)
					.Select (r => mine.FirstOrDefault (m => m.Value.Equals (r.FileData)).Key).Where (n => n != null).OrderBy (n => n).ToArray ();
				// no-store counts only when non-cacheable entries are included; always is listed
				// even though its max-age has not run out.
				Assert.Equal (new[] { "always", "nostore", "stale" }, Needed (true));
				Assert.Equal (new[] { "always", "stale" }, Needed (false));
			}
			finally
			{
				// The entries are removed even on failure, so other tests never see these made-up
				// URLs.
				foreach (var m in mine.Values)
					Cache.Instance.ResponseFileMap.TryRemove (m.ResponseUri, out _);
			}
		}

		/// <summary>
		/// Traced cases, for a response ten minutes old. max-age 1200 plus Age 900 plus 600 seconds
		/// since receipt gives 1500 seconds, past 1200. Expires one hour after receipt leaves fifty
		/// minutes. no-cache requires revalidation whatever max-age says. An ETag alone gives no
		/// lifetime. Last-Modified ten days back is expected to give a heuristic lifetime longer
		/// than ten minutes.
		/// </summary>
		[Theory]
		[InlineData ("Cache-Control: no-cache, max-age=3600", false)]
		[InlineData ("Cache-Control: max-age=1200|Age: 900", false)]
		[InlineData ("Expires: +1h", true)]
		[InlineData ("Expires: 0", false)]
		[InlineData ("Last-Modified: -10d", true)]
		[InlineData ("ETag: \"1\"", false)]
		public void FreshnessFollowsHttpCaching (string headerLines, bool fresh)
		{
			// a response received ten minutes ago; relative dates are from then
			var received = DateTimeOffset.UtcNow.AddMinutes (-10);
			var headers = new Dictionary<string, string> { { "Date", received.ToString ("r") } };
			foreach (var line in headerLines.Split ('|'))
			{
				var h = line.Split (new[] { ": " }, 2, StringSplitOptions.None);
				var v = h[1];
				if (v[0] == '+' || v[0] == '-')
				{
					// A relative value drops its unit letter: "+1h" parses to 1 and becomes
					// received plus one hour, and "-10d" parses to -10 and becomes received minus
					// ten days, both in RFC 1123 form. "0" and other values are kept as written.
					var n = int.Parse (v.Substring (0, v.Length - 1));
					v = (v.EndsWith ("h") ? received.AddHours (n) : received.AddDays (n)).ToString ("r");
				}
				headers[h[0]] = v;
			}
			var info = new FastCacheInfo (new FileData ("new/x", new Uri ("http://127.0.0.1/x"), headers, received, false));
			Assert.Equal (fresh, info.IsFresh);
		}
	}
}
