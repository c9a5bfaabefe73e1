/*
 * Reads and writes the app's settings as XML with one shared serializer. Reading forbids DTDs and
 * resolves no external resources.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace GaldaLin.TouchApp.Viewer
{
	/// <summary>
	/// The app's settings: the bundled Assets/appinfo.xml, or the copy saved in the data folder.
	/// </summary>
	[XmlRoot("AppInfo", Namespace = "http://tempuri.org/")]
	[XmlType(Namespace = "http://tempuri.org/")]
	public class AppInfo : Android.Webservice.AppInfoRoot
	{
		static readonly XmlSerializer s_serializer = new XmlSerializer (typeof (AppInfo));

		/// <summary>
		/// Another name for the base type's id field; XmlIgnore keeps it out of the XML.
		/// </summary>
		[XmlIgnore]
		public int AppId { get => id; set => id = value; }

		public static AppInfo FromStream (Stream stream)
		{
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			using (var reader = XmlReader.Create (stream, settings))
			{
				return s_serializer.Deserialize (reader) as AppInfo;
			}
		}

		public void WriteToStream (Stream stream)
		{
			s_serializer.Serialize (stream, this);
		}
	}
}
