// Stand-in for Android.OS (Looper, Handler, Bundle, Build), Android.Util (Log to <data>/logcat.txt), Android.Content.Res and the framework's Android.Manifest / Android.Resource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using TouchPhone;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
		}
	}

	public static class Resource
	{
		public static class String
		{
			public const int No = 0x01040009, Ok = 0x0104000a, Yes = 0x01040013;
		}
		public static class Drawable
		{
			public const int IcDialogAlert = 0x01080027, StatNotifyChat = 0x0108008d;
		}
		public static class Id
		{
			public const int Content = 0x01020002, Home = 0x0102002c;
		}
	}
}

namespace Android.OS
{
	public interface IParcelable : Runtime.IJavaObject { }

	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Map;
		public Bundle() { Map = new Dictionary<string, object>(); }
		T Get<T>(string key, T def) => Map.TryGetValue(key, out var v) && v is T t ? t : def;
		public string GetString(string key) => Get<string>(key, null);
		public string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public int GetInt(string key) => Get(key, 0);
		public void PutInt(string key, int value) => Map[key] = value;
		public void PutString(string key, string value) => Map[key] = value;
		public void Remove(string key) => Map.Remove(key);
		public bool ContainsKey(string key) => Map.ContainsKey(key);
	}

	public enum BuildVersionCodes { JellyBeanMr1 = 17, Lollipop = 21, O = 26, P = 28 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Always reports API level 28 (P) in this stub, whereas Android reports the level of
			/// the device the app runs on.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}

	public sealed class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
		public static Looper MyLooper() => Phone.Current.OnUiThread ? MainLooper : null;
	}

	public class Handler : Java.Lang.Object
	{
		/// <summary>
		/// The looper argument is ignored, and every Post goes to the phone's one UI queue, whereas
		/// Android's Handler posts to the queue of the looper it was given.
		/// </summary>
		public Handler(Looper looper) { }
		public bool Post(Action action) { Phone.Current.Post(action); return true; }
	}

	public static class Environment
	{
		public static string DirectoryPictures => "Pictures";
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Phone.Current.Dir("sdcard").Path, type));
	}

	public static class StrictMode
	{
		/// <summary>
		/// Does nothing in this stub, whereas Android installs the given policy for the whole
		/// process.
		/// </summary>
		public static void SetVmPolicy(VmPolicy policy) { }
		public sealed class VmPolicy : Java.Lang.Object
		{
			public sealed class Builder : Java.Lang.Object
			{
				public VmPolicy Build() => new VmPolicy();
			}
		}
	}
}

namespace Android.Util
{
	public static class Log
	{
		static readonly object gate = new object();
		public static int Verbose(string tag, string format, params object[] args) => Write("V", tag, string.Format(format, args));
		public static int Debug(string tag, string format, params object[] args) => Write("D", tag, string.Format(format, args));
		public static int Info(string tag, string format, params object[] args) => Write("I", tag, string.Format(format, args));
		public static int Warn(string tag, string format, params object[] args) => Write("W", tag, string.Format(format, args));
		public static int Error(string tag, string format, params object[] args) => Write("E", tag, string.Format(format, args));
		public static int Info(string tag, string msg) => Write("I", tag, msg);

		internal static int Write(string level, string tag, string msg)
		{
			var line = $"{DateTime.Now:MM-dd HH:mm:ss.fff} {System.Threading.Thread.CurrentThread.ManagedThreadId,3} {level}/{tag}: {msg}\n";
			lock (gate) File.AppendAllText(Phone.Current.LogFile, line);
			return line.Length;
		}
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		/// <summary>
		/// Fixed at 1080 by 1920 in this stub, whereas Android reports the real display's size.
		/// </summary>
		public int WidthPixels => 1080;
		public int HeightPixels => 1920;
	}
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();
		string Full(string path) => Path.Combine(Phone.Current.AssetsDir, path);
		public Stream Open(string fileName)
		{
			if (!File.Exists(Full(fileName))) throw new Java.IO.FileNotFoundException(fileName);
			return File.OpenRead(Full(fileName));
		}
		public string[] List(string path) => Directory.Exists(Full(path))
			? Directory.GetFileSystemEntries(Full(path)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
			: new string[0];
	}

	// The app's resources: ids from its generated Resource class, values from Resources/values/strings.xml next to it.
	public class Resources : Java.Lang.Object
	{
		static readonly Resources app = new Resources();
		internal static Resources App { get { if (app.Dir == null) _ = Phone.Current.App; return app; } }
		/// <summary>
		/// Only these three framework strings are known, so GetString on any other android string
		/// id throws NotFoundException here, whereas Android returns the framework's text.
		/// </summary>
		static readonly Dictionary<int, string> framework = new Dictionary<int, string>
		{
			{ Android.Resource.String.Ok, "OK" },
			{ Android.Resource.String.Yes, "Yes" }, { Android.Resource.String.No, "No" },
		};
		readonly Dictionary<int, (string kind, string name)> names = new Dictionary<int, (string, string)>();
		readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int>();
		Dictionary<string, string> strings;
		int nextId = 0x7f0f0000;
		internal string Dir;

		internal void Load(System.Reflection.Assembly app)
		{
			Dir = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
			var res = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
			if (res == null) return;
			foreach (var kind in res.GetNestedTypes())
				foreach (var f in kind.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
				{
					var id = (int)f.GetRawConstantValue();
					names[id] = (kind.Name, f.Name);
					ids[(kind.Name, f.Name.ToLowerInvariant())] = id;
				}
		}

		internal string Name(int id) => names.TryGetValue(id, out var n) ? n.name : framework.ContainsKey(id) ? "android:" + framework[id] : id.ToString();
		internal string Kind(int id) => names.TryGetValue(id, out var n) ? n.kind : null;
		internal int Id(string kind, string name)
		{
			if (!ids.TryGetValue((kind, name.ToLowerInvariant()), out var id))
			{
				ids[(kind, name.ToLowerInvariant())] = id = ++nextId;
				names[id] = (kind, name);
			}
			return id;
		}

		internal string File(string dir, int id)
		{
			var folder = Path.Combine(Dir, dir);
			return Directory.GetFiles(folder).First(f => string.Equals(Path.GetFileNameWithoutExtension(f), Name(id), StringComparison.OrdinalIgnoreCase));
		}

		Dictionary<string, string> Strings()
		{
			if (strings != null) return strings;
			var file = Path.Combine(Dir, "values", "strings.xml");
			strings = System.IO.File.Exists(file)
				? XDocument.Load(file).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => Unescape(e.Value))
				: new Dictionary<string, string>();
			return strings;
		}

		static string Unescape(string s) => Regex.Replace(s.Trim().Trim('"'), @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);

		internal string Resolve(string value)
		{
			if (value == null || !value.StartsWith("@")) return value;
			var m = Regex.Match(value, @"^@(android:)?string/(.+)$");
			if (!m.Success) return value;
			if (m.Groups[1].Success) return framework.First(kv => kv.Value.Equals(m.Groups[2].Value, StringComparison.OrdinalIgnoreCase)).Value;
			return Strings().TryGetValue(m.Groups[2].Value, out var s) ? s : value;
		}

		public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

		public string GetString(int id)
		{
			if (framework.TryGetValue(id, out var f)) return f;
			if (Kind(id) == "String" && Strings().TryGetValue(Name(id), out var s)) return s;
			throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
		}

		// Java's %s / %1$s / %d become .NET's {n}.
		public string GetString(int id, params Java.Lang.Object[] formatArgs)
		{
			int n = 0;
			// Only %s, %d and %f, each with or without an n$ index, plus %%, are turned into .NET
			// placeholders, and every argument is passed through ToString. Android formats with
			// Java's String.format, which also takes width, precision and other conversions such
			// as %.2f or %x.
			var format = Regex.Replace(GetString(id).Replace("{", "{{").Replace("}", "}}"), @"%(?:(\d+)\$)?[sdf]", m => "{" + (m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : n++) + "}").Replace("%%", "%");
			return string.Format(format, formatArgs.Select(a => (object)a?.ToString()).ToArray());
		}

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}
	}
}
