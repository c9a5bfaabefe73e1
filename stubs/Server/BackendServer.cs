// Stand-in for the TouchApp backend: the SOAP web service (Data.asmx, InfoObj), the REST API v2 (app info, tenants,
// video), the push-log service (logs, categories) and the customers' web sites, images and videos. A small HTTP server
// on 127.0.0.1 that computes every answer from its data folder: backend.json plus the files under it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TouchApp.Server
{
	/// <summary>
	/// Answers each request on its own task. The request is routed by path to the SOAP, REST,
	/// push-log or file handler. backend.json is reread for every request, so edits apply without a
	/// restart, and Resolve works on a deep clone, so rewriting "~/" never changes the loaded data.
	/// Any exception becomes a 500 carrying the exception text, and the finally block closes every
	/// response. A port of 0 is replaced by a free loopback port found by briefly starting a
	/// TcpListener.
	/// </summary>
	public class BackendServer : IDisposable
	{
		static readonly XNamespace Tempuri = "http://tempuri.org/";
		static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

		readonly string _dataDir;
		readonly HttpListener _listener = new HttpListener ();

		public int Port { get; }
		public string BaseUrl => $"http://127.0.0.1:{Port}/";

		public BackendServer (string dataDir, int port)
		{
			_dataDir = Path.GetFullPath (dataDir);
			if (port == 0)
			{
				var probe = new TcpListener (IPAddress.Loopback, 0);
				probe.Start ();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop ();
			}
			Port = port;
			_listener.Prefixes.Add (BaseUrl);
		}

		public void Start ()
		{
			_listener.Start ();
			Task.Run (async () =>
			{
				while (_listener.IsListening)
				{
					var context = await _listener.GetContextAsync ();
					_ = Task.Run (() => Handle (context));
				}
			});
		}

		public void Dispose () => _listener.Close ();

		void Handle (HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			try
			{
				var data = JObject.Parse (File.ReadAllText (Path.Combine (_dataDir, "backend.json")));
				string path = request.Url.AbsolutePath;
				Match m;
				if (path == "/ws/Data.asmx" && request.HttpMethod == "POST")
				{
					InfoObj (data, request, response);
				}
				else if ((m = Regex.Match (path, @"^/api/v2/apps/(\d+)/(appinfo|video|tenants)(?:/(\d+))?$")).Success)
				{
					if (request.Headers["Authorization"] != "Bearer " + (string)data["apiToken"])
					{
						Send (response, 401, "text/plain", "A valid API token is required");
						return;
					}
					var app = Resolve (data["apps"].FirstOrDefault (a => (int)a["id"] == int.Parse (m.Groups[1].Value)));
					if (app == null)
						Send (response, 404, "text/plain", "No such app");
					else if (m.Groups[2].Value == "appinfo")
						Send (response, 200, "text/xml; charset=utf-8", AppInfo (data, app).ToString ());
					else if (m.Groups[2].Value == "video")
						ServeFile (data, request, response, Local ((string)app["video"]));
					else
						Tenants (data, app, m.Groups[3].Value, request, response);
				}
				else if ((m = Regex.Match (path, @"^/pushlog/(logs|categories)(?:/(\d+))?$")).Success)
				{
					PushLog (data, m.Groups[1].Value, m.Groups[2].Value, request, response);
				}
				else
				{
					ServeFile (data, request, response, path.TrimStart ('/'));
				}
			}
			catch (Exception ex)
			{
				Send (response, 500, "text/plain", ex.ToString ());
			}
			finally
			{
				response.Close ();
			}
		}

		// POST /ws/Data.asmx, SOAPAction "http://tempuri.org/InfoObj": the app with that id and owner e-mail, else a fault.
		void InfoObj (JObject data, HttpListenerRequest request, HttpListenerResponse response)
		{
			var call = XDocument.Load (request.InputStream).Descendants (Tempuri + "InfoObj").Single ();
			string email = (string)call.Element (Tempuri + "email");
			string appId = (string)call.Element (Tempuri + "appId");
			var app = Resolve (data["apps"].FirstOrDefault (a => (string)a["id"] == appId &&
				string.Equals ((string)a["email"], email, StringComparison.OrdinalIgnoreCase)));
			XElement body;
			if (app == null)
			{
				response.StatusCode = 500;
				body = new XElement (Soap + "Fault",
					new XElement ("faultcode", "soap:Client"),
					new XElement ("faultstring", $"No application {appId} for {email}"));
			}
			else
			{
				body = new XElement (Tempuri + "InfoObjResponse", new XElement (Tempuri + "InfoObjResult",
					new XElement (Tempuri + "Id", (int)app["id"]),
					new XElement (Tempuri + "MemberId", (int)app["memberId"]),
					new XElement (Tempuri + "Name", (string)app["name"]),
					new XElement (Tempuri + "WebUrl", (string)app["info"]["WebUrl"]),
					new XElement (Tempuri + "IsMultiTenant", IsMultiTenant (data, app)),
					new XElement (Tempuri + "Properties",
						new XElement (Tempuri + "ApplicationId", (int)app["id"]),
						new XElement (Tempuri + "AndroidProperties", new XElement (Tempuri + "ImageSplash", (string)app["splash"]))),
					new XElement (Tempuri + "IsActive", (bool)app["active"])));
			}
			var envelope = new XElement (Soap + "Envelope", new XAttribute (XNamespace.Xmlns + "soap", Soap), new XElement (Soap + "Body", body));
			Send (response, response.StatusCode, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope);
		}

		// GET /api/v2/apps/{id}/appinfo: the AppInfo XML the app reads; a disabled app answers inactive with its disabled page.
		static XElement AppInfo (JObject data, JToken app)
		{
			var root = new XElement (Tempuri + "AppInfo", new XAttribute ("id", (int)app["id"]));
			root.Add (((JObject)app["info"]).Properties ().Select (p => new XElement (Tempuri + p.Name, ((JValue)p.Value).Value)));
			root.Add (new XElement (Tempuri + "IsActive", (bool)app["active"]),
				new XElement (Tempuri + "CanPreview", (bool)app["active"]),
				new XElement (Tempuri + "IsMultiTenant", IsMultiTenant (data, app)),
				new XElement (Tempuri + "MemberId", (int)app["memberId"]));
			return root;
		}

		static bool IsMultiTenant (JObject data, JToken app) => data["tenants"].Any (t => (int)t["AppId"] == (int)app["id"]);

		// GET /api/v2/apps/{id}/tenants?page=&size=&search= (listed ones, by DisplayOrder) or /tenants/{tenantId} (any).
		void Tenants (JObject data, JToken app, string tenantId, HttpListenerRequest request, HttpListenerResponse response)
		{
			var tenants = Resolve (data["tenants"]).Where (t => (int)t["AppId"] == (int)app["id"]);
			if (tenantId != "")
			{
				var tenant = tenants.FirstOrDefault (t => (string)t["Id"] == tenantId);
				SendJson (response, tenant);
				return;
			}
			string search = request.QueryString["search"] ?? "";
			int page = int.Parse (request.QueryString["page"] ?? "0");
			int size = int.Parse (request.QueryString["size"] ?? "50");
			var listed = tenants.Where (t => (bool?)t["Hidden"] != true)
				.Where (t => ((string)t["Name"]).IndexOf (search, StringComparison.OrdinalIgnoreCase) >= 0)
				.OrderBy (t => (int)t["DisplayOrder"]).ToList ();
			SendJson (response, new JObject
			{
				["TotalPage"] = (listed.Count + size - 1) / size,
				["List"] = new JArray (listed.Skip (page * size).Take (size)),
			});
		}

		// GET /pushlog/logs?appId= (newest first), /pushlog/logs/{id}, /pushlog/categories?appId= (app or tenant id).
		void PushLog (JObject data, string kind, string id, HttpListenerRequest request, HttpListenerResponse response)
		{
			string appId = request.QueryString["appId"];
			if (kind == "categories")
			{
				SendJson (response, new JArray (data["pushCategories"].Where (c => (string)c["AppId"] == appId).Select (c => new JObject
				{
					["Id"] = c["Id"],
					["AppId"] = c["AppId"],
					["Name"] = c["Name"],
					["TagId"] = $"appId_{c["AppId"]}_cat_{c["Id"]}",
				})));
				return;
			}
			var logs = Resolve (data["pushLogs"]).Select (l => new JObject
			{
				["Id"] = l["Id"],
				["AppId"] = l["AppId"],
				["Title"] = l["Title"],
				["Message"] = l["Message"],
				["Url"] = l["Url"],
				["DateSent"] = l["DateSent"],
				["Data"] = JsonConvert.SerializeObject (new { MediaImage = (string)l["MediaImage"], IsExternal = (bool?)l["IsExternal"] ?? false }),
			});
			if (id != "")
				SendJson (response, logs.FirstOrDefault (l => (string)l["Id"] == id));
			else
				SendJson (response, new JArray (logs.Where (l => (string)l["AppId"] == appId).OrderByDescending (l => (DateTime)l["DateSent"])));
		}

		// Files under the data folder (sites, images, media) with validators, 304 for conditional requests and Basic auth;
		// a folder redirects to its "/" form, which serves its index.html. "~/" in a page is this server's address.
		void ServeFile (JObject data, HttpListenerRequest request, HttpListenerResponse response, string relative)
		{
			string file = relative == null ? null : Path.GetFullPath (Path.Combine (_dataDir, Uri.UnescapeDataString (relative)));
			if (file != null && file.StartsWith (_dataDir + Path.DirectorySeparatorChar) && Directory.Exists (file))
			{
				if (!relative.EndsWith ("/"))
				{
					response.RedirectLocation = request.Url.AbsolutePath + "/";
					Send (response, 301, "text/plain", "Moved");
					return;
				}
				file = Path.Combine (file, "index.html");
			}
			if (file == null || !file.StartsWith (_dataDir + Path.DirectorySeparatorChar) || !File.Exists (file) || file.EndsWith (".json"))
			{
				Send (response, 404, "text/html; charset=utf-8", "<html><head><title>Not Found</title></head><body>Not Found</body></html>");
				return;
			}
			var guard = data["basicAuth"]?.FirstOrDefault (g => relative.StartsWith ((string)g["path"]));
			if (guard != null && request.Headers["Authorization"] != "Basic " + Convert.ToBase64String (Encoding.UTF8.GetBytes (guard["user"] + ":" + guard["password"])))
			{
				response.AddHeader ("WWW-Authenticate", $"Basic realm=\"{guard["realm"]}\"");
				Send (response, 401, "text/html; charset=utf-8", "<html><head><title>Unauthorized</title></head><body>Sign in to see this page.</body></html>");
				return;
			}
			byte[] bytes = file.EndsWith (".html") ? Encoding.UTF8.GetBytes (File.ReadAllText (file).Replace ("~/", BaseUrl)) : File.ReadAllBytes (file);
			var modified = File.GetLastWriteTimeUtc (file);
			modified = modified.AddTicks (-(modified.Ticks % TimeSpan.TicksPerSecond));
			string etag;
			using (var md5 = MD5.Create ())
			{
				etag = "\"" + BitConverter.ToString (md5.ComputeHash (bytes), 0, 8).Replace ("-", "").ToLowerInvariant () + "\"";
			}
			response.AddHeader ("Last-Modified", modified.ToString ("R"));
			response.AddHeader ("ETag", etag);
			response.AddHeader ("Cache-Control", "max-age=" + data["cacheMaxAge"]);
			string ifNoneMatch = request.Headers["If-None-Match"];
			bool notModified = ifNoneMatch != null
				? ifNoneMatch.Split (',').Any (t => t.Trim () == etag || t.Trim () == "*")
				: DateTime.TryParse (request.Headers["If-Modified-Since"], null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var since) && modified <= since;
			if (notModified)
			{
				response.StatusCode = 304;
				return;
			}
			string type;
			switch (Path.GetExtension (file).ToLowerInvariant ())
			{
				case ".html": type = "text/html; charset=utf-8"; break;
				case ".css": type = "text/css; charset=utf-8"; break;
				case ".js": type = "application/javascript; charset=utf-8"; break;
				case ".txt": type = "text/plain; charset=utf-8"; break;
				case ".png": type = "image/png"; break;
				case ".jpg": type = "image/jpeg"; break;
				case ".mp4": type = "video/mp4"; break;
				default: type = "application/octet-stream"; break;
			}
			Send (response, 200, type, request.HttpMethod == "HEAD" ? new byte[0] : bytes);
		}

		// Values written "~/x" in backend.json are addresses on this server.
		JToken Resolve (JToken token)
		{
			if (token == null)
				return null;
			token = token.DeepClone ();
			foreach (var value in token.SelectTokens ("$..*").OfType<JValue> ().Where (v => v.Type == JTokenType.String && ((string)v).Contains ("~/")).ToList ())
				value.Value = ((string)value).Replace ("~/", BaseUrl);
			return token;
		}

		string Local (string url) => url?.StartsWith (BaseUrl) == true ? url.Substring (BaseUrl.Length) : null;

		static void SendJson (HttpListenerResponse response, JToken value)
		{
			if (value == null)
				Send (response, 404, "application/json", "null");
			else
				Send (response, 200, "application/json; charset=utf-8", value.ToString (Formatting.None));
		}

		static void Send (HttpListenerResponse response, int status, string type, string body) => Send (response, status, type, Encoding.UTF8.GetBytes (body));

		static void Send (HttpListenerResponse response, int status, string type, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write (body, 0, body.Length);
		}
	}
}
