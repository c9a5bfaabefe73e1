// The host's part of a run: starts the TouchApp backend stand-in on the port that the app's buildinfo.xml names,
// then the phone stand-in, which launches the app as a launcher would and takes commands from standard input.
using System;
using System.IO;
using System.Reflection;
using GaldaLin.TouchApp.Viewer;
using TouchApp.Server;
using TouchPhone;

static class Program
{
	static void Main (string[] args)
	{
		string bin = AppDomain.CurrentDomain.BaseDirectory;
		string assets = Path.Combine (bin, "Assets");
		string data = Path.GetFullPath (args.Length > 1 ? args[1] : "phone-data");
		if (args.Length > 0)
		{
			// Another build: its folder's files over a copy of the bundled Assets.
			string copy = Path.Combine (Path.GetTempPath (), "touchapp-" + new DirectoryInfo (args[0]).Name);
			foreach (var dir in new[] { assets, Path.GetFullPath (args[0]).TrimEnd (Path.DirectorySeparatorChar) })
				foreach (var file in Directory.GetFiles (dir, "*", SearchOption.AllDirectories))
				{
					string target = Path.Combine (copy, file.Substring (dir.Length + 1));
					Directory.CreateDirectory (Path.GetDirectoryName (target));
					File.Copy (file, target, true);
				}
			assets = copy;
		}

		BuildInfo buildInfo;
		using (var stream = File.OpenRead (Path.Combine (assets, "buildinfo.xml")))
		{
			buildInfo = BuildInfo.FromStream (stream);
		}

		using (var server = new BackendServer (Path.Combine (bin, "data"), new Uri (buildInfo.WebServiceAddress).Port))
		{
			server.Start ();
			var phone = Phone.Boot (assets, data);
			phone.Launch (Assembly.Load ("TouchApp.Viewer"));
			phone.Repl (Console.In, Console.Out);
		}
	}
}
