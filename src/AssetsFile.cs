/*
 * Holds the cache's two maps: request URIs to special responses such as redirects, and response
 * URIs to stored files. It moves them to and from the XML layout described below. The default maps
 * match URIs with UriComponentComparer.HttpRequestUrl, and maps passed in keep their own comparer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace GaldaLin.TouchApp.Viewer
{
	// assets.xml: <assets><request uri type [response]/>...<file uri path retrieved alwaysUpdate><header name>value</header>...</file>...</assets>
	public class AssetsFile : IRequestResponseFileMapping
	{
		public AssetsFile()
			: this(new Dictionary<Uri, SpecialResponse>(UriComponentComparer.HttpRequestUrl), new Dictionary<Uri, IFileData>(UriComponentComparer.HttpRequestUrl))
		{
		}

		public AssetsFile(IDictionary<Uri, SpecialResponse> requestResponseMap, IDictionary<Uri, IFileData> responseFileMap)
		{
			RequestResponseMap = requestResponseMap;
			ResponseFileMap = responseFileMap;
		}

		public IDictionary<Uri, SpecialResponse> RequestResponseMap { get; }

		public IDictionary<Uri, IFileData> ResponseFileMap { get; }

		public static AssetsFile FromStream(Stream stream, Encoding encoding)
		{
			// A null encoding reads as UTF-8.
			var root = XElement.Load(new StreamReader(stream, encoding ?? Encoding.UTF8));
			var aFile = new AssetsFile();
			foreach (var r in root.Elements("request"))
			{
				var uri = new Uri((string)r.Attribute("uri"));
				// Enum.Parse takes the type by name and throws on an unknown one, and a Redirect
				// entry also needs a response attribute. A repeated uri keeps the last entry.
				var type = (SpecialResponseType)Enum.Parse(typeof(SpecialResponseType), (string)r.Attribute("type"));
				aFile.RequestResponseMap[uri] = type == SpecialResponseType.Redirect
					? SpecialResponse.RedirectResponse(uri, new Uri((string)r.Attribute("response")))
					: new SpecialResponse(uri, type);
			}
			foreach (var f in root.Elements("file"))
			{
				var uri = new Uri((string)f.Attribute("uri"));
				// The retrieved and alwaysUpdate attributes are required, because casting a
				// missing attribute to a value type throws.
				aFile.ResponseFileMap[uri] = new FileData((string)f.Attribute("path"), uri,
					f.Elements("header").Select(h => new KeyValuePair<string, string>((string)h.Attribute("name"), h.Value)),
					(DateTimeOffset)f.Attribute("retrieved"), (bool)f.Attribute("alwaysUpdate"));
			}
			return aFile;
		}

		public void WriteToStream(Stream stream, Encoding encoding, bool leaveOpen)
		{
			// The response attribute is written only for entries that have a ResponseUri, and
			// FromStream reads it only for Redirect entries.
			var root = new XElement("assets",
				RequestResponseMap.Values.Select(r => new XElement("request",
					new XAttribute("uri", r.RequestUri.AbsoluteUri),
					new XAttribute("type", r.Type),
					r.ResponseUri == null ? null : new XAttribute("response", r.ResponseUri.AbsoluteUri))),
				ResponseFileMap.Values.Select(f => new XElement("file",
					new XAttribute("uri", f.ResponseUri.AbsoluteUri),
					new XAttribute("path", f.Path),
					new XAttribute("retrieved", f.DateRetrieved),
					new XAttribute("alwaysUpdate", f.AlwaysUpdate),
					f.Headers.Select(h => new XElement("header", new XAttribute("name", h.Key), h.Value)))));
			// Writes UTF-8 without a byte order mark by default. leaveOpen lets the caller keep
			// using the stream after the writer is disposed.
			using (var writer = new StreamWriter(stream, encoding ?? new UTF8Encoding(false), 4096, leaveOpen))
				root.Save(writer);
		}
	}
}
