// Stand-in for Android.Webkit: a WebView that loads assets and fetches http(s) for real (no script, style or sub-resources) through its clients' callbacks, with history.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.Views;
using TouchPhone;

namespace Android.Webkit
{
	public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8, UnsupportedScheme = -10, FileNotFound = -14 }

	public interface IValueCallback : Runtime.IJavaObject { }

	public interface IWebResourceRequest : Runtime.IJavaObject
	{
		bool IsForMainFrame { get; }
		Net.Uri Url { get; }
		string Method { get; }
		IDictionary<string, string> RequestHeaders { get; }
	}

	sealed class Request : Java.Lang.Object, IWebResourceRequest
	{
		public Request(string url) { Url = Net.Uri.Parse(url); }
		public bool IsForMainFrame => true;
		public Net.Uri Url { get; }
		public string Method => "GET";
		public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
	}

	public class WebResourceError : Java.Lang.Object
	{
		internal WebResourceError(ClientError code, string description) { ErrorCode = code; Description = description; }
		public ClientError ErrorCode { get; }
		public string Description { get; }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, string encoding, Stream data) : this(mimeType, encoding, 200, "OK", null, data) { }
		/// <summary>
		/// Status code, reason phrase and headers are dropped, where Android keeps them on the
		/// response.
		/// </summary>
		public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, IDictionary<string, string> responseHeaders, Stream data)
		{
			MimeType = mimeType; Encoding = encoding; Data = data;
		}
		public string MimeType { get; set; }
		public string Encoding { get; set; }
		public Stream Data { get; set; }
	}

	public class SslErrorHandler : Java.Lang.Object
	{
		readonly Action cancel;
		internal SslErrorHandler(Action cancel) { this.cancel = cancel; }
		public void Cancel() => cancel();
	}

	public class HttpAuthHandler : Java.Lang.Object
	{
		readonly Action<NetworkCredential> answer;
		internal HttpAuthHandler(Action<NetworkCredential> answer) { this.answer = answer; }
		public void Proceed(string username, string password) => answer(new NetworkCredential(username, password));
		public void Cancel() => answer(null);
	}

	public class GeolocationPermissions : Java.Lang.Object
	{
		internal static readonly Dictionary<string, bool> Retained = new Dictionary<string, bool>();
		public interface ICallback : Runtime.IJavaObject
		{
			void Invoke(string origin, bool allow, bool retain);
		}
		internal sealed class Callback : Java.Lang.Object, ICallback
		{
			readonly WebView view;
			public Callback(WebView view) { this.view = view; }
			public void Invoke(string origin, bool allow, bool retain)
			{
				if (retain) lock (Retained) Retained[origin] = allow;
				view.Geo = allow ? "allowed" : "denied";
			}
		}
	}

	public class ConsoleMessage : Java.Lang.Object { }

	public class WebSettings : Java.Lang.Object
	{
		internal bool Geolocation;
		public bool JavaScriptEnabled { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public bool DisplayZoomControls { get; set; }
		public string UserAgentString { get; set; } = GetDefaultUserAgent(null);
		public void SetGeolocationEnabled(bool flag) => Geolocation = flag;
		public void SetSupportZoom(bool support) { }
		public static string GetDefaultUserAgent(Context context) => "Mozilla/5.0 (Linux; Android 9; TouchPhone Build/PQ3A) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/70.0.3538.110 Mobile Safari/537.36";
	}

	public class WebViewClient : Java.Lang.Object
	{
		public WebViewClient() { }
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
		{
			if (request.IsForMainFrame) OnReceivedError(view, error.ErrorCode, error.Description, request.Url.ToString());
		}
		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();
		public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) => handler.Cancel();
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => ShouldInterceptRequest(view, request.Url.ToString());
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public WebChromeClient() { }
		public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
	}

	public class WebView : View
	{
		public WebView(Context context) : base(context) { }

		WebViewClient client;
		WebChromeClient chrome;
		readonly List<string> history = new List<string>();
		int index = -1, loadId;
		internal string PageTitle, Text = "", Error, Geo;
		internal List<(string text, string href)> Links = new List<(string, string)>();

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }
		public string Title => PageTitle;
		public int Progress { get; private set; }
		public void SetWebViewClient(WebViewClient c) => client = c;
		public void SetWebChromeClient(WebChromeClient c) => chrome = c;
		/// <summary>
		/// These lifecycle and cache calls do nothing here; Android pauses or resumes the page and
		/// its timers and clears the cache.
		/// </summary>
		public void SetNetworkAvailable(bool networkUp) { }
		public void OnResume() { }
		public void OnPause() { }
		public void ResumeTimers() { }
		public void PauseTimers() { }
		public void ClearCache(bool includeDiskFiles) { }
		/// <summary>
		/// Destroy only drops the pending load by moving loadId on; the view stays usable, unlike
		/// Android, where a destroyed WebView must not be used again.
		/// </summary>
		public void Destroy() => loadId++;
		public bool CanGoBack() => index > 0;
		public void GoBack() { if (CanGoBack()) Navigate(history[--index], false); }
		public void Reload() { if (Url != null) Navigate(Url, false); }
		public void LoadUrl(string url)
		{
			// javascript: URLs are ignored, where Android runs the script in the current page.
			if (url != null && !url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)) Navigate(url, true);
		}
		public void LoadData(string data, string mimeType, string encoding)
		{
			// The encoding argument is not used, so base64 data is shown as given, while Android
			// decodes it when encoding is "base64"; the load also enters history as a data:
			// address.
			int id = Begin("data:" + (mimeType ?? "text/html") + ",", true);
			Post(() => { if (id == loadId) Started(id, () => Ui(id, () => Show(id, data, mimeType))); });
		}

		// A page link followed as a user tap would: the client may take it over, else it loads here; with no client it goes to another app.
		internal void Follow(string url)
		{
			if (client == null)
			{
				try { Context.StartActivity(new Intent(Intent.ActionView, Net.Uri.Parse(url))); }
				catch (ActivityNotFoundException) { Util.Log.Write("W", "cr_AwContentsClient", "No application can handle " + url); }
				return;
			}
			if (!client.ShouldOverrideUrlLoading(this, url)) LoadUrl(url);
		}

		int Begin(string url, bool push)
		{
			Url = url; Progress = 10; Error = null; Geo = null; PageTitle = null; Text = ""; Links = new List<(string, string)>();
			if (push) { history.RemoveRange(index + 1, history.Count - index - 1); history.Add(url); index++; }
			return ++loadId;
		}

		void Navigate(string url, bool push)
		{
			int id = Begin(url, push);
			var req = new Request(url);
			Post(() => { if (id == loadId) Started(id, () => Intercept(id, req)); });
		}

		void Started(int id, Action load)
		{
			client?.OnPageStarted(this, Url, null);
			Phone.Current.Background(load);
		}

		void Intercept(int id, Request req)
		{
			var url = req.Url.ToString();
			var resp = client?.ShouldInterceptRequest(this, req);
			if (resp != null) { Read(id, resp.Data, resp.MimeType, resp.Encoding); return; }
			var scheme = req.Url.Scheme;
			if (url.StartsWith("file:///android_asset/"))
			{
				var path = Path.Combine(Phone.Current.AssetsDir, System.Uri.UnescapeDataString(url.Substring(22).Split('?', '#')[0]));
				if (File.Exists(path)) Read(id, File.OpenRead(path), Mime(path), null);
				else Fail(id, req, ClientError.FileNotFound, "net::ERR_FILE_NOT_FOUND");
			}
			else if (scheme == "file")
			{
				if (File.Exists(req.Url.Path)) Read(id, File.OpenRead(req.Url.Path), Mime(req.Url.Path), null);
				else Fail(id, req, ClientError.FileNotFound, "net::ERR_FILE_NOT_FOUND");
			}
			else if (scheme == "about" || scheme == "data") Ui(id, () => Show(id, "", "text/html"));
			else if (scheme == "http" || scheme == "https") Fetch(id, req, null);
			else Fail(id, req, ClientError.UnsupportedScheme, "net::ERR_UNKNOWN_URL_SCHEME");
		}

		void Fetch(int id, Request req, NetworkCredential credential)
		{
			var url = req.Url.ToString();
			if (!Phone.Current.Network) { Fail(id, req, ClientError.HostLookup, "net::ERR_INTERNET_DISCONNECTED"); return; }
			var http = (HttpWebRequest)WebRequest.Create(url);
			http.UserAgent = Settings.UserAgentString;
			http.Timeout = 30000;
			foreach (var h in req.RequestHeaders) http.Headers[h.Key] = h.Value;
			if (credential != null) http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
			try
			{
				using (var r = (HttpWebResponse)http.GetResponse()) Read(id, Copy(r), r.ContentType, null);
			}
			catch (WebException e) when (e.Response is HttpWebResponse r)
			{
				var body = Copy(r);
				string auth = r.Headers["WWW-Authenticate"];
				// Only Basic challenges reach OnReceivedHttpAuthRequest; any other 401 just shows
				// its body, whereas Android asks the client for other schemes too.
				if (r.StatusCode == HttpStatusCode.Unauthorized && auth != null && auth.StartsWith("Basic", StringComparison.OrdinalIgnoreCase))
				{
					var realm = Regex.Match(auth, "realm=\"([^\"]*)\"").Groups[1].Value;
					Ui(id, () => client?.OnReceivedHttpAuthRequest(this, new HttpAuthHandler(c =>
					{
						if (c != null) Phone.Current.Background(() => Fetch(id, req, c));
						else Read(id, body, r.ContentType, null);
					}), req.Url.Host, realm));
					if (client == null) Read(id, body, r.ContentType, null);
					return;
				}
				Read(id, body, r.ContentType, null);
			}
			catch (WebException e) when (e.Status == WebExceptionStatus.TrustFailure || e.Status == WebExceptionStatus.SecureChannelFailure)
			{
				Ui(id, () =>
				{
					var handler = new SslErrorHandler(() => Ui(id, () => { Error = "net::ERR_CERT_AUTHORITY_INVALID"; Show(id, "", "text/html"); }));
					if (client != null) client.OnReceivedSslError(this, handler, new SslError(SslErrorType.Untrusted, url));
					else handler.Cancel();
				});
			}
			catch (WebException e)
			{
				var code = e.Status == WebExceptionStatus.NameResolutionFailure ? ClientError.HostLookup
					: e.Status == WebExceptionStatus.ConnectFailure ? ClientError.Connect
					: e.Status == WebExceptionStatus.Timeout ? ClientError.Timeout : ClientError.Unknown;
				Fail(id, req, code, "net::ERR_" + e.Status.ToString().ToUpperInvariant() + ": " + e.Message);
			}
		}

		static MemoryStream Copy(HttpWebResponse r)
		{
			var ms = new MemoryStream();
			using (var s = r.GetResponseStream()) s.CopyTo(ms);
			ms.Position = 0;
			return ms;
		}

		static string Mime(string path)
		{
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".html": case ".htm": return "text/html";
				case ".txt": return "text/plain";
				case ".png": return "image/png";
				case ".jpg": case ".jpeg": return "image/jpeg";
				default: return "application/octet-stream";
			}
		}

		void Ui(int id, Action a) => Phone.Current.Post(() => { if (id == loadId) a(); });

		void Fail(int id, Request req, ClientError code, string description) => Ui(id, () =>
		{
			Error = description;
			client?.OnReceivedError(this, req, new WebResourceError(code, description));
			Show(id, "", "text/html");
		});

		void Read(int id, Stream data, string mime, string encoding)
		{
			byte[] bytes;
			using (var ms = new MemoryStream()) { data?.CopyTo(ms); data?.Dispose(); bytes = ms.ToArray(); }
			var type = (mime ?? "text/html").Split(';')[0].Trim().ToLowerInvariant();
			var charset = Regex.Match(mime ?? "", "charset=([^;]+)").Groups[1].Value;
			Encoding enc;
			try { enc = Encoding.GetEncoding(string.IsNullOrEmpty(encoding) ? string.IsNullOrEmpty(charset) ? "utf-8" : charset : encoding); }
			catch (ArgumentException) { enc = Encoding.UTF8; }
			var body = type.StartsWith("text/") || type.Contains("xml") || type.Contains("json") ? enc.GetString(bytes) : null;
			// A body that is not text, XML or JSON shows as a short type-and-size line; Android
			// would render images and other media.
			Ui(id, () => Show(id, body ?? $"[{type}, {bytes.Length} bytes]", body == null ? "text/plain" : type));
		}

		// The page as the screen shows it: title, text without script/style, links resolved against the page's address.
		void Show(int id, string body, string mime)
		{
			bool html = (mime ?? "text/html").Contains("html");
			if (html)
			{
				PageTitle = WebUtility.HtmlDecode(Regex.Match(body, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim());
				var scripts = string.Join("\n", Regex.Matches(body, @"<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value));
				var visible = Regex.Replace(body, @"<(script|style|head)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
				System.Uri.TryCreate(Url, UriKind.Absolute, out var baseUri);
				Links = Regex.Matches(visible, @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Cast<Match>()
					.Select(m => (Clean(m.Groups[2].Value), baseUri != null && System.Uri.TryCreate(baseUri, WebUtility.HtmlDecode(m.Groups[1].Value), out var u) ? u.ToString() : WebUtility.HtmlDecode(m.Groups[1].Value)))
					.ToList();
				Text = Clean(visible);
				// Scripts are never run; a page whose script text mentions navigator.geolocation
				// prompts, or uses a retained answer, as soon as it is shown, whether or not its
				// code would make the call.
				if (scripts.Contains("navigator.geolocation") && Settings.JavaScriptEnabled && Settings.Geolocation && baseUri != null)
				{
					var origin = baseUri.GetLeftPart(UriPartial.Authority) + "/";
					bool known;
					lock (GeolocationPermissions.Retained) known = GeolocationPermissions.Retained.TryGetValue(origin, out var allow) && (Geo = allow ? "allowed" : "denied") != null;
					if (!known) { Geo = "asked"; chrome?.OnGeolocationPermissionsShowPrompt(origin, new GeolocationPermissions.Callback(this)); }
				}
			}
			else
			{
				PageTitle = null;
				Text = body;
			}
			Progress = 100;
			client?.OnPageFinished(this, Url);
		}

		static string Clean(string html) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
	}

}
