/*
 * Reads build configuration from an XML stream into a BuildInfo object. The object's string
 * properties hold service addresses, an API url and token, a key and three feature flags.
 * FromStream is the entry point, and the two Uri properties are rebuilt from the address strings
 * each time they are read.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Android.Runtime;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// Deserialization target for an xml file adjacent to the application's resources
    /// </summary>
    [Preserve(AllMembers = true)]
    [XmlRoot("BuildInfo")]
    [XmlType("BuildInfo")]
    public class BuildInfo
    {
        private const string TAG = nameof(BuildInfo);

        //--- Serialized Properties ---//
        [XmlIgnore]
        public Uri WSURI { get { return new Uri(WebServiceAddress); } }
        [XmlIgnore]
        public Uri PLSURI { get { return new Uri(PushLogServiceAddress); } }
        public string WebServiceAddress { get; set; }
        public string PushLogServiceAddress { get; set; }
        public string Domain { get; set; }
        public string APIv2Url { get; set; }
        public string APIv2Token { get; set; }
        public string BranchAPIKey { get; set; }
        public bool IsPrivate { get; set; }
        public bool HasGeoPush { get; set; }
        public bool HasCategory { get; set; }

        /// <summary>
        /// creates a new, uninitialized object, for serialization
        /// </summary>
        public BuildInfo()
        {
        }

        public static BuildInfo FromStream(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            var xser = new XmlSerializer(typeof(BuildInfo));
            // Prohibiting DTDs makes any document containing one fail to read. Clearing the
            // resolver stops external resources from being fetched while parsing.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(stream, settings))
            {
                // If the root element isn't BuildInfo, the serializer throws rather than returning
                // null.
                return xser.Deserialize(reader) as BuildInfo;
            }
        }

        public override string ToString()
        {
            // Shows only the two addresses, as in "<BuildInfo: WebServiceAddress=X, ApiUrl=Y>",
            // leaving the token and key out of the text.
            return string.Format("<{0}: WebServiceAddress={1}, ApiUrl={2}>",
                nameof(BuildInfo),
                WebServiceAddress,
                APIv2Url);
        }
    }
}
