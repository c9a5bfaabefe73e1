using System;
using System.IO;
using GaldaLin.TouchApp.Viewer;
using TouchApp.Server;
using TouchPhone;
using Xunit;

namespace TouchApp.Tests
{
	/// <summary>
	/// One backend stand-in on a free port over a copy of its sample data, and one phone booted on a copy of the
	/// app's Assets whose buildinfo.xml points at that server; shared by every test class in the "app" collection.
	/// </summary>
	public class TestEnv : IDisposable
	{
		public BackendServer Server { get; }
		public string AssetsDir { get; }
		public string DataDir { get; }
		public string ServerDataDir { get; }
		public Phone Phone { get; }

		public TestEnv ()
		{
			string root = Path.Combine (Path.GetTempPath (), "touchapp-tests-" + Guid.NewGuid ().ToString ("N"));
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			ServerDataDir = Copy (Path.Combine (bin, "data"), Path.Combine (root, "server"));
			// Port 0 lets the system pick a free port, which BaseUrl then carries.
			Server = new BackendServer (ServerDataDir, 0);
			Server.Start ();

			AssetsDir = Copy (Path.Combine (bin, "Assets"), Path.Combine (root, "assets"));
			// The bundled files name the server at its usual address; point them at this one.
			string usual;
			using (var stream = File.OpenRead (Path.Combine (AssetsDir, "buildinfo.xml")))
			{
				// The authority is scheme, host and port only, so just the address is swapped.
				usual = BuildInfo.FromStream (stream).WSURI.GetLeftPart (UriPartial.Authority);
			}
			foreach (var name in new[] { "buildinfo.xml", "appinfo.xml" })
			{
				string path = Path.Combine (AssetsDir, name);
				// BaseUrl ends in "/" while the authority does not, so the slash is trimmed to
				// keep the paths after it unchanged.
				File.WriteAllText (path, File.ReadAllText (path).Replace (usual, Server.BaseUrl.TrimEnd ('/')));
			}

			DataDir = Directory.CreateDirectory (Path.Combine (root, "phone")).FullName;
			Phone = Phone.Boot (AssetsDir, DataDir);
		}

		static string Copy (string from, string to)
		{
			foreach (var file in Directory.GetFiles (from, "*", SearchOption.AllDirectories))
			{
				// The extra 1 skips the separator after the source root. This holds only when
				// "from" has no trailing separator.
				string target = Path.Combine (to, file.Substring (from.Length + 1));
				Directory.CreateDirectory (Path.GetDirectoryName (target));
				File.Copy (file, target);
			}
			return to;
		}

		public void Dispose () => Server.Dispose ();
	}

	/// <summary>
	/// Tests in one collection share a single TestEnv and never run in parallel.
	/// </summary>
	[CollectionDefinition ("app")]
	public class AppCollection : ICollectionFixture<TestEnv>
	{
	}
}
