// Stand-in for the phone's system side: activity stack (Android's lifecycle order, launch modes, intent flags, results), other apps, services, broadcasts, notifications, permissions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Views;

namespace TouchPhone
{
	partial class Phone
	{
		/// <summary>
		/// Runs the system side inside the app's own process. The activity stack, receivers,
		/// services and notifications are lists on this object, and granted permissions are kept in
		/// permissions.txt under DataDir. Lifecycle calls such as Create, Start, Resume, Pause,
		/// Stop and Destroy are made directly on the Activity objects, mostly inside actions handed
		/// to Post.
		/// </summary>
		internal bool Network = true;
		internal int Badge;
		internal string Hub;
		internal Android.Locations.Location LastLocation;
		readonly List<string> toasts = new List<string>();
		readonly List<Dialog> dialogs = new List<Dialog>();
		readonly List<(int id, Notification n)> notifications = new List<(int, Notification)>();
		readonly List<(BroadcastReceiver r, IntentFilter f, Context c)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
		readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>
		{
			{ Context.NotificationService, new NotificationManager() },
			{ Context.ConnectivityService, new ConnectivityManager() },
			{ Context.LocationService, new Android.Locations.LocationManager() },
		};
		(Activity a, string[] perms, int code)? permissionRequest;
		HashSet<string> granted;
		static readonly string[] dangerous = { "CAMERA", "WRITE_EXTERNAL_STORAGE", "READ_EXTERNAL_STORAGE", "ACCESS_COARSE_LOCATION", "ACCESS_FINE_LOCATION", "RECORD_AUDIO", "READ_CONTACTS", "CALL_PHONE", "READ_PHONE_STATE" };

		sealed class ActivityRecord
		{
			public Intent Intent, External;
			public Activity Activity, Caller;
			public int Code = -1;
			public readonly List<(int code, Result result, Intent data)> Results = new List<(int, Result, Intent)>();
			public Type Type => Intent.Component;
		}
		readonly List<ActivityRecord> stack = new List<ActivityRecord>();
		ActivityRecord Top => stack.LastOrDefault();

		// The app: given to Launch, or found among the loaded assemblies by its generated Resource class.
		Assembly app;
		internal Assembly App
		{
			get
			{
				if (app == null)
					SetApp(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Phone).Assembly && !a.IsDynamic)
						.FirstOrDefault(a => Types(a).Any(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)));
				return app;
			}
		}
		internal IEnumerable<Type> AppTypes => App == null ? Type.EmptyTypes : Types(App);
		static Type[] Types(Assembly a) { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }

		void SetApp(Assembly a)
		{
			if (a == null || app == a) return;
			app = a;
			Android.Content.Res.Resources.App.Load(a);
			var manifest = Path.Combine(Path.GetDirectoryName(a.Location), "Properties", "AndroidManifest.xml");
			if (File.Exists(manifest)) PackageManager.Instance.Load(manifest);
		}

		public void Launch(Assembly appAssembly)
		{
			SetApp(appAssembly);
			var tokenFile = Path.Combine(DataDir, "firebase_token");
			if (!File.Exists(tokenFile))
			{
				File.WriteAllText(tokenFile, "fcm-" + Guid.NewGuid().ToString("N"));
				var svc = Service("com.google.firebase.INSTANCE_ID_EVENT") as Firebase.Iid.FirebaseInstanceIdService;
				if (svc != null) Background(svc.OnTokenRefresh);
			}
			var main = AppTypes.First(t => Info(t)?.MainLauncher == true);
			Post(() =>
			{
				if (stack.Count > 0) { BringTop(); return; }
				var intent = new Intent(Application.Context, main).SetAction(Intent.ActionMain).AddCategory("android.intent.category.LAUNCHER").AddFlags(ActivityFlags.NewTask);
				Launch(new[] { intent }, null, -1);
			});
			WaitIdle();
		}

		internal string FirebaseToken => File.Exists(Path.Combine(DataDir, "firebase_token")) ? File.ReadAllText(Path.Combine(DataDir, "firebase_token")) : null;

		static ActivityAttribute Info(Type t) => t.GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>().FirstOrDefault();

		Service Service(string action)
		{
			var type = AppTypes.FirstOrDefault(t => t.IsDefined(typeof(ServiceAttribute), true)
				&& t.GetCustomAttributes(typeof(IntentFilterAttribute), true).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
			if (type == null) return null;
			lock (services)
			{
				if (!services.TryGetValue(type, out var s)) services[type] = s = (Service)Activator.CreateInstance(type);
				return s;
			}
		}

		internal Java.Lang.Object SystemService(string name) => systemServices.TryGetValue(name, out var s) ? s : null;

		// Implicit intents go to other apps; which ones exist is decided by action and scheme as on a stock phone.
		static string Handler(Intent i)
		{
			var scheme = i.Data?.Scheme;
			switch (i.Action)
			{
				case Intent.ActionChooser: return "chooser";
				case Intent.ActionView:
					if (new[] { "http", "https" }.Contains(scheme)) return "browser";
					if (scheme == "tel") return "dialer";
					if (scheme == "mailto") return "mail";
					if (scheme == "sms" || scheme == "smsto") return "messages";
					if (scheme == "geo") return "maps";
					if (scheme == "market") return "store";
					if (scheme == "file" || scheme == "content") return "viewer";
					return null;
				case Intent.ActionSend: return i.Type != null ? "share" : null;
				case Intent.ActionSendto: return scheme == "mailto" ? "mail" : scheme == "sms" || scheme == "smsto" ? "messages" : null;
				case Intent.ActionGetContent: return i.Type != null ? "gallery" : null;
				case Android.Provider.MediaStore.ActionImageCapture: return "camera";
				default: return null;
			}
		}

		internal void StartActivity(Intent intent, Activity from, int requestCode)
		{
			// Android matches an implicit intent against the intent filters of installed apps,
			// including this app's own. Here a fixed table of action and data scheme picks a named
			// outside handler, so such an intent never reaches one of the app's activities. When
			// the table has no entry, it throws ActivityNotFoundException, as Android does when
			// nothing matches.
			if (intent.Component == null)
			{
				if (Handler(intent) == null) throw new ActivityNotFoundException("No Activity found to handle " + intent);
				var copy = new Intent(intent);
				Post(() => External(copy, from, requestCode));
				return;
			}
			if (!typeof(Activity).IsAssignableFrom(intent.Component))
				throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.FullName);
			var c = new Intent(intent);
			Post(() => Launch(new[] { c }, from, requestCode));
		}

		internal void StartFromOutside(Intent[] intents) => Launch(intents, null, -1);

		void External(Intent intent, Activity from, int code)
		{
			Android.Util.Log.Write("I", "ActivityManager", "START u0 " + intent + " (" + Handler(intent) + ")");
			var prev = Top;
			if (prev?.Activity?.State == 3) prev.Activity.Pause();
			stack.Add(new ActivityRecord { Intent = intent, External = intent, Caller = from, Code = code });
			StopCovered(prev);
		}

		// Each intent is placed by its flags and the activity's launch mode; only the one left in front is created and resumed.
		void Launch(Intent[] intents, Activity from, int code)
		{
			var prev = Top;
			if (prev?.Activity?.State == 3) prev.Activity.Pause();
			foreach (var intent in intents) Place(intent, from, code);
			BringTop();
			if (Top?.Activity?.State == 3 && prev != null && prev != Top && stack.Contains(prev)) StopCovered(prev);
		}

		void Place(Intent intent, Activity from, int code)
		{
			var type = intent.Component;
			var mode = Info(type)?.LaunchMode ?? LaunchMode.Multiple;
			var flags = intent.Flags;
			Android.Util.Log.Write("I", "ActivityManager", "START u0 " + intent);
			ActivityRecord reuse = null;
			if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
				while (stack.Count > 0) Remove(stack.Last());
			else
			{
				int at = stack.FindLastIndex(r => r.External == null && r.Type == type);
				bool top = (flags & ActivityFlags.SingleTop) != 0 || mode == LaunchMode.SingleTop;
				if (at >= 0 && ((flags & ActivityFlags.ClearTop) != 0 || mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance))
				{
					while (stack.Count > at + 1) Remove(stack.Last());
					if (top || mode != LaunchMode.Multiple) reuse = stack[at];
					else Remove(stack[at]);
				}
				else if (top && Top != null && Top.External == null && Top.Type == type) reuse = Top;
			}
			if (reuse != null) { reuse.Intent = intent; reuse.Activity?.NewIntent(intent); }
			else stack.Add(new ActivityRecord { Intent = intent, Caller = from, Code = code });
		}

		void StopCovered(ActivityRecord prev)
		{
			if (prev?.Activity == null) return;
			if (prev.Activity.State >= 2) prev.Activity.Stop();
			if (Info(prev.Type)?.NoHistory == true || (prev.Intent.Flags & ActivityFlags.NoHistory) != 0) { prev.Activity.IsFinishing = true; Remove(prev); }
		}

		// Gone from the stack, by finishing or by a cleared task: the caller gets the result, the activity is stopped and destroyed.
		void Remove(ActivityRecord r, Result? result = null, Intent data = null)
		{
			stack.Remove(r);
			SendResult(r, result, data);
			Destroy(r.Activity);
		}

		void SendResult(ActivityRecord r, Result? result, Intent data)
		{
			if (r.Code >= 0 && r.Caller != null)
				stack.FirstOrDefault(x => x.Activity == r.Caller)?.Results.Add((r.Code, result ?? r.Activity?.ResultCode ?? Result.Canceled, r.Activity == null ? data : r.Activity.ResultData));
		}

		static void Destroy(Activity a)
		{
			if (a == null || a.Destroyed) return;
			a.IsFinishing = true;
			if (a.State == 3) a.Pause();
			if (a.State == 2) a.Stop();
			a.Destroy();
		}

		// The front record becomes a running, resumed activity: created if new, restarted if stopped, results delivered before OnResume.
		void BringTop()
		{
			var top = Top;
			if (top == null || top.External != null) return;
			var a = top.Activity;
			if (a == null)
			{
				top.Activity = a = (Activity)Activator.CreateInstance(top.Type);
				a.Intent = top.Intent;
				a.Create(null);
				if (a.IsFinishing) return;
				a.Start();
			}
			else if (a.State == 1) a.Start();
			if (a.IsFinishing) return;
			foreach (var r in top.Results) a.Deliver(r.code, r.result, r.data);
			top.Results.Clear();
			if (a.State < 3)
			{
				a.Resume();
				if (!a.MenuCreated) Post(() => { if (!a.MenuCreated && !a.Destroyed) CreateMenu(a); });
			}
		}

		void CreateMenu(Activity a)
		{
			var m = new Menu();
			a.MenuCreated = true;
			a.OptionsMenu = a.OnCreateOptionsMenu(m) ? m : null;
		}

		internal void Finished(Activity a) => Post(() =>
		{
			var r = stack.FirstOrDefault(x => x.Activity == a);
			if (r != null) Finish(r, null, null);
		});

		void Finish(ActivityRecord r, Result? result, Intent data)
		{
			if (r != Top) { Remove(r, result, data); return; }
			if (r.Activity?.State == 3) r.Activity.Pause();
			stack.Remove(r);
			SendResult(r, result, data);
			BringTop();
			Destroy(r.Activity);
		}

		internal void RequestPermissions(Activity a, string[] perms, int code) => Post(() =>
		{
			if (perms.All(Granted)) { a.Permissions(code, perms, perms.Select(_ => Permission.Granted).ToArray()); return; }
			if (a.State == 3) a.Pause();
			permissionRequest = (a, perms, code);
		});

		void AnswerPermissions()
		{
			var (a, perms, code) = permissionRequest.Value;
			permissionRequest = null;
			a.Permissions(code, perms, perms.Select(p => Granted(p) ? Permission.Granted : Permission.Denied).ToArray());
			if (a == Top?.Activity && a.State == 2) a.Resume();
		}

		HashSet<string> GrantedSet
		{
			get
			{
				var file = Path.Combine(DataDir, "permissions.txt");
				return granted ?? (granted = new HashSet<string>(File.Exists(file) ? File.ReadAllLines(file) : new string[0]));
			}
		}

		/// <summary>
		/// Only the last dotted part is compared with a nine-name list, which is shorter than
		/// Android's set of dangerous permissions. Any name outside that list counts as granted
		/// even if the manifest does not declare it, whereas Android denies undeclared permissions.
		/// </summary>
		internal bool Granted(string permission) { lock (GrantedSet) return !dangerous.Contains(permission.Split('.').Last()) || granted.Contains(permission); }

		void Grant(string permission)
		{
			lock (GrantedSet)
			{
				granted.Add(permission);
				File.WriteAllLines(Path.Combine(DataDir, "permissions.txt"), granted);
			}
			if (permissionRequest?.perms.All(Granted) == true) AnswerPermissions();
		}

		internal Intent Register(BroadcastReceiver r, IntentFilter f, Context c)
		{
			lock (receivers) receivers.Add((r, f, c));
			if (!f.Actions.Contains(ConnectivityManager.ConnectivityAction)) return null;
			var sticky = ConnectivityIntent();
			Post(() => r.OnReceive(c, sticky));
			return sticky;
		}

		Intent ConnectivityIntent() => new Intent(ConnectivityManager.ConnectivityAction).PutExtra("noConnectivity", !Network);

		internal void Unregister(BroadcastReceiver r)
		{
			lock (receivers)
				if (receivers.RemoveAll(x => x.r == r) == 0) throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + r);
		}

		internal void Broadcast(Intent intent)
		{
			// Receivers are matched on action alone. Android's IntentFilter matching also checks
			// categories and data, so a receiver whose filter names a data scheme or category can
			// get broadcasts here that Android would not deliver.
			lock (receivers)
				foreach (var (r, f, c) in receivers.Where(x => x.f.Actions.Contains(intent.Action)).ToList())
					Post(() => r.OnReceive(c, intent));
		}

		internal void Toast(string text) { lock (toasts) toasts.Add(text); }
		internal void ShowDialog(Dialog d) { lock (dialogs) dialogs.Add(d); }
		internal void HideDialog(Dialog d) { lock (dialogs) dialogs.Remove(d); }
		internal void DropDialogs(Activity a)
		{
			lock (dialogs) dialogs.RemoveAll(d => d.Context == a);
			lock (receivers) receivers.RemoveAll(x => x.c == a);
		}

		internal void Notify(int id, Notification n)
		{
			lock (notifications) { notifications.RemoveAll(x => x.id == id); notifications.Add((id, n)); }
		}

		internal void CancelNotification(int? id)
		{
			lock (notifications) notifications.RemoveAll(x => id == null || x.id == id);
		}
	}
}
