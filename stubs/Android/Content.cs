// Stand-in for Android.Content (Context, Intent, broadcasts, shared preferences), Android.Content.PM, Android.Preferences and Android.Provider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using TouchPhone;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string ConnectivityService = "connectivity";
		public const string LocationService = "location";

		public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(intent, this as App.Activity, -1);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
		public Java.Lang.Object GetSystemService(string name) => Phone.Current.SystemService(name);
		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Phone.Current.Register(receiver, filter, this);
		public void UnregisterReceiver(BroadcastReceiver receiver) => Phone.Current.Unregister(receiver);
		public string GetString(int resId) => Resources.GetString(resId);
		public Resources Resources => Resources.App;
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
		public Java.IO.File GetDir(string name, FileCreationMode mode) => Phone.Current.Dir("app_" + name);
		public Java.IO.File CacheDir => Phone.Current.Dir("cache");
		public AssetManager Assets => AssetManager.Instance;
		public PackageManager PackageManager => PackageManager.Instance;
		public string PackageName => PackageManager.Instance.Package;
		public ContentResolver ContentResolver { get; } = new ContentResolver();
	}

	public class ContextWrapper : Context { }

	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000, MultipleTask = 0x08000000, NewTask = 0x10000000, SingleTop = 0x20000000, ClearTop = 0x04000000,
		NoUserAction = 0x00040000, ClearWhenTaskReset = 0x00080000, NewDocument = 0x00080000, TaskOnHome = 0x00004000, ClearTask = 0x00008000
	}

	public class Intent : Java.Lang.Object, OS.IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();
		internal readonly List<string> Categories = new List<string>();
		internal System.Type Component;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, System.Type type) { Component = type; }
		internal Intent(Intent o)
		{
			Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component;
			Categories.AddRange(o.Categories);
			foreach (var kv in o.Map) Map[kv.Key] = kv.Value;
		}

		public string Action { get; set; }
		public Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public Intent AddFlags(ActivityFlags f) { Flags |= f; return this; }
		public Intent SetFlags(ActivityFlags f) { Flags = f; return this; }
		public Intent AddCategory(string c) { Categories.Add(c); return this; }
		public Intent SetData(Net.Uri uri) { Data = uri; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetAction(string action) { Action = action; return this; }
		Intent Put(string k, object v) { Map[k] = v; return this; }
		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
		public Intent PutExtra(string name, bool value) => Put(name, value);
		public Intent PutExtra(string name, string[] value) => Put(name, value);
		public Intent PutExtra(string name, OS.IParcelable value) => Put(name, value);
		public string GetStringExtra(string name) => Map.TryGetValue(name, out var v) ? v as string : null;
		public int GetIntExtra(string name, int def) => Map.TryGetValue(name, out var v) && v is int i ? i : def;
		public bool GetBooleanExtra(string name, bool def) => Map.TryGetValue(name, out var v) && v is bool b ? b : def;
		/// <summary>
		/// Android adds EXTRA_TITLE only when the title is not null, but this stub always stores
		/// it, so a null title leaves the key in the map with a null value.
		/// </summary>
		public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

		/// <summary>
		/// Android's Intent.toString writes only "(has extras)" for extras and gives the component
		/// as package and class. This stub lists every extra with its value, drops the
		/// android.intent.extra. prefix from keys, puts string arrays in brackets and prints only
		/// the type name after cmp=.
		/// </summary>
		public override string ToString()
		{
			var parts = new List<string>();
			if (Action != null) parts.Add("act=" + Action);
			if (Categories.Count > 0) parts.Add("cat=[" + string.Join(",", Categories) + "]");
			if (Data != null) parts.Add("dat=" + Data);
			if (Type != null) parts.Add("typ=" + Type);
			if (Component != null) parts.Add("cmp=" + Component.Name);
			if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
			foreach (var kv in Map)
				parts.Add(kv.Key.Replace("android.intent.extra.", "") + "=" + (kv.Value is string[] a ? "[" + string.Join(",", a) + "]" : kv.Value));
			return "Intent { " + string.Join(" ", parts) + " }";
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		internal readonly List<string> Actions = new List<string>();
		public IntentFilter(string action) { Actions.Add(action); }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public class DialogClickEventArgs : EventArgs { }

	public class ContentResolver : Java.Lang.Object
	{
		/// <summary>
		/// Every scheme is read here as a local file path, so a content: URI is not resolved
		/// through a provider as Android would do it, and a path that does not exist throws from
		/// File.OpenRead.
		/// </summary>
		public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(uri.Path);
	}

	public interface ISharedPreferences : Runtime.IJavaObject
	{
		ISharedPreferencesEditor Edit();
		bool Contains(string key);
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		ICollection<string> GetStringSet(string key, ICollection<string> defValues);
	}

	public interface ISharedPreferencesEditor : Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
		ISharedPreferencesEditor Remove(string key);
		void Apply();
		bool Commit();
	}

	// Kept as Android does: <data>/shared_prefs/<name>.xml, read once, written on Apply/Commit.
	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> all = new Dictionary<string, SharedPreferences>();
		readonly Dictionary<string, object> map = new Dictionary<string, object>();
		readonly string file;

		internal static SharedPreferences Get(string name)
		{
			lock (all)
			{
				var file = Path.Combine(Phone.Current.Dir("shared_prefs").Path, name + ".xml");
				if (!all.TryGetValue(file, out var p)) all[file] = p = new SharedPreferences(file);
				return p;
			}
		}

		SharedPreferences(string file)
		{
			this.file = file;
			if (!File.Exists(file)) return;
			foreach (var e in XDocument.Load(file).Root.Elements())
			{
				string k = (string)e.Attribute("name"), v = (string)e.Attribute("value");
				switch (e.Name.LocalName)
				{
					case "string": map[k] = e.Value; break;
					case "boolean": map[k] = bool.Parse(v); break;
					case "int": map[k] = int.Parse(v); break;
					case "long": map[k] = long.Parse(v); break;
					case "set": map[k] = new HashSet<string>(e.Elements().Select(x => x.Value)); break;
				}
			}
		}

		T Read<T>(string key, T def) { lock (map) return map.TryGetValue(key, out var v) && v is T t ? t : def; }
		public bool Contains(string key) { lock (map) return map.ContainsKey(key); }
		public string GetString(string key, string defValue) => Read(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
		public int GetInt(string key, int defValue) => Read(key, defValue);
		public long GetLong(string key, long defValue) => Read(key, defValue);
		/// <summary>
		/// Each call returns a new list copied from the stored set, where Android hands back the
		/// stored set itself. The default comes back only when the key is missing or holds no set.
		/// </summary>
		public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Read<HashSet<string>>(key, null)?.ToList() ?? defValues;
		public ISharedPreferencesEditor Edit() => new Editor(this);

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences p;
			readonly List<Action<Dictionary<string, object>>> edits = new List<Action<Dictionary<string, object>>>();
			public Editor(SharedPreferences p) { this.p = p; }
			ISharedPreferencesEditor Put(string key, object v) { edits.Add(m => { if (v == null) m.Remove(key); else m[key] = v; }); return this; }
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values == null ? null : new HashSet<string>(values));
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);
			/// <summary>
			/// Android's Apply updates memory at once and writes the file in the background. Here
			/// it is the same as Commit, so the XML file is written before Apply returns.
			/// </summary>
			public void Apply() => Commit();
			/// <summary>
			/// This always returns true. Where Android's Commit returns false on a failed write, a
			/// failing Save here throws out of the call instead, after the edits have already been
			/// applied to the map and cleared.
			/// </summary>
			public bool Commit()
			{
				lock (p.map)
				{
					foreach (var e in edits) e(p.map);
					edits.Clear();
					new XDocument(new XElement("map", p.map.Select(kv => Element(kv.Key, kv.Value)))).Save(p.file);
				}
				return true;
			}
			static XElement Element(string k, object v)
			{
				var name = new XAttribute("name", k);
				switch (v)
				{
					case string s: return new XElement("string", name, s);
					case HashSet<string> set: return new XElement("set", name, set.Select(x => new XElement("string", x)));
					case bool b: return new XElement("boolean", name, new XAttribute("value", b ? "true" : "false"));
					default: return new XElement(v is int ? "int" : "long", name, new XAttribute("value", v));
				}
			}
		}
	}
}

namespace Android.Content.PM
{
	[Flags] public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenSize = 0x400 }
	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
	public enum ScreenOrientation { Landscape = 0, Portrait = 1 }
	public enum Permission { Denied = -1, Granted = 0 }
	[Flags] public enum PackageInfoFlags { MetaData = 0x80 }

	public class ApplicationInfo : Java.Lang.Object { }

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }
	}

	// Reads the app's AndroidManifest.xml (copied next to the app) for the package name, version and label.
	public class PackageManager : Java.Lang.Object
	{
		static readonly PackageManager instance = new PackageManager();
		internal static PackageManager Instance { get { _ = Phone.Current.App; return instance; } }
		internal string Package = "com.galdalin.touchapp", Label, Version = "1.0";

		internal void Load(string manifest)
		{
			XNamespace a = "http://schemas.android.com/apk/res/android";
			var root = XDocument.Load(manifest).Root;
			Package = (string)root.Attribute("package") ?? Package;
			Version = (string)root.Attribute(a + "versionName") ?? Version;
			Label = (string)root.Element("application")?.Attribute(a + "label");
		}

		/// <summary>
		/// Both lookups ignore packageName and never throw for an unknown package, unlike Android's
		/// NameNotFoundException. GetPackageInfo always reports this app's Version, either as set
		/// by Load or the default 1.0.
		/// </summary>
		public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => new ApplicationInfo();
		public string GetApplicationLabel(ApplicationInfo info) => Label == null ? Package : Resources.App.Resolve(Label);
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = Version };
	}
}

namespace Android.Preferences
{
	using Android.Content;

	public class PreferenceManager : Java.Lang.Object
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";
	}
}
