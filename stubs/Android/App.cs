// Stand-in for Android.App: Application, Activity (lifecycle driven by the phone), Service, Fragment, dialogs, notifications and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using TouchPhone;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1 }
	public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }
	public enum NotificationImportance { Default = 3 }
	public enum NotificationVisibility { Public = 1 }
	[Flags] public enum NotificationDefaults { Sound = 1 }
	[Flags] public enum PendingIntentFlags { CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme;
		public bool MainLauncher, NoHistory, HardwareAccelerated;
		public Type ParentActivity;
		public LaunchMode LaunchMode;
		public ConfigChanges ConfigurationChanges;
		public ScreenOrientation ScreenOrientation;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
	}

	public class Application : ContextWrapper
	{
		public static Context Context { get; private set; }
		internal static void Init() => Context = new Application();
	}

	public class Service : ContextWrapper { }

	public class Activity : ContextThemeWrapper
	{
		internal int State;
		internal bool Destroyed, MenuCreated, HomeAsUp;
		internal Result ResultCode = App.Result.Canceled;
		internal Intent ResultData;
		internal ViewGroup Content;
		internal IMenu OptionsMenu;
		internal readonly List<FragmentCore> Fragments = new List<FragmentCore>();
		internal readonly Dictionary<View, object> ContextMenuOwners = new Dictionary<View, object>();
		internal ActivityAttribute Info => GetType().GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>().FirstOrDefault() ?? new ActivityAttribute();

		public Activity()
		{
			Content = new FrameLayout(this) { Id = global::Android.Resource.Id.Content };
			Title = Info.Label != null ? Content.Resources.Resolve(Info.Label) : PackageManager.GetApplicationLabel(null);
		}

		public string Title { get; set; }
		public Intent Intent { get; set; }
		public bool IsFinishing { get; internal set; }
		public ScreenOrientation RequestedOrientation { get; set; }
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public MenuInflater MenuInflater => new MenuInflater(this);
		public FragmentManager FragmentManager => new FragmentManager(this);

		public void SetContentView(int layoutResID) { Content.RemoveAllViews(); LayoutInflater.Inflate(layoutResID, Content, true); }
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public View FindViewById(int id) => Content.FindViewById(id);

		public void StartActivityForResult(Intent intent, int requestCode) => Phone.Current.StartActivity(intent, this, requestCode);
		public virtual void Finish() { if (!IsFinishing) { IsFinishing = true; Phone.Current.Finished(this); } }
		public void SetResult(Result resultCode) => SetResult(resultCode, null);
		public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
		public void RunOnUiThread(Action action) { if (Phone.Current.OnUiThread) action(); else Phone.Current.Post(action); }
		internal void NavigateUpTo(Intent upIntent) { Phone.Current.StartActivity(upIntent.AddFlags(ActivityFlags.ClearTop), this, -1); Finish(); }
		internal Type ParentType => Info.ParentActivity;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
		protected virtual void OnActivityResult(int requestCode, [Runtime.GeneratedEnum] Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults) { }
		public virtual void OnBackPressed() => Finish();
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => Fragments.ToList().Any(f => f.OnOptionsItemSelected(item));
		public virtual bool OnTouchEvent(MotionEvent e) => false;

		// The phone drives the lifecycle through these, in Android's order, and moves the fragments along.
		internal void Create(Bundle saved) { OnCreate(saved); State = 1; Frags(); }
		internal void Start() { OnStart(); State = 2; Frags(); }
		internal void Resume() { OnResume(); State = 3; Frags(); }
		internal void Pause() { State = 2; Frags(); OnPause(); }
		/// <summary>
		/// The Bundle given to OnSaveInstanceState is thrown away here, whereas Android keeps it to
		/// hand back to a re-created activity.
		/// </summary>
		internal void Stop() { if (!IsFinishing) OnSaveInstanceState(new Bundle()); State = 1; Frags(); OnStop(); }
		internal void Destroy() { State = 0; Frags(); Destroyed = true; OnDestroy(); Phone.Current.DropDialogs(this); }
		internal void NewIntent(Intent i) => OnNewIntent(i);
		internal void Deliver(int requestCode, Result result, Intent data) => OnActivityResult(requestCode, result, data);
		internal void Permissions(int code, string[] perms, Permission[] results) => OnRequestPermissionsResult(code, perms, results);
		void Frags() { foreach (var f in Fragments.ToList()) f.MoveTo(State); }
	}

	// What both fragment kinds share (Android.App.Fragment and the support one): arguments, view, lifecycle after the host.
	public abstract class FragmentCore : Java.Lang.Object
	{
		internal Activity Host;
		internal ViewGroup Container;
		internal int State = -1;
		public Bundle Arguments { get; set; }
		public View View { get; private set; }
		public Activity Activity => Host;
		/// <summary>
		/// Only stored in this stub; Android keeps a fragment with RetainInstance set alive across
		/// re-creation of its activity.
		/// </summary>
		public bool RetainInstance { get; set; }

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnStart() { }
		public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem item) => false;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public void RegisterForContextMenu(View view) => Host.ContextMenuOwners[view] = this;
		public void StartActivity(Intent intent) => Host.StartActivity(intent);
		public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Host.Resources.GetString(resId, formatArgs);

		// Lifecycle after the host's state: created (with its view in the container), started; taken down in reverse.
		internal void Add(Activity host, ViewGroup container)
		{
			Host = host; Container = container; State = -1;
			host.Fragments.Add(this);
			MoveTo(Math.Max(1, host.State));
		}

		internal void Remove() { MoveTo(-1); Host?.Fragments.Remove(this); Host = null; }

		internal void MoveTo(int target)
		{
			if (State < 1 && target >= 1)
			{
				// This stub calls only OnCreate with a null bundle, then OnCreateView and OnStart.
				// Android also calls onAttach, onActivityCreated and onResume, and passes saved
				// state.
				OnCreate(null);
				View = OnCreateView(LayoutInflater.From(Host), Container, null);
				if (View != null) Container?.AddView(View);
				State = 1;
			}
			if (State < 2 && target >= 2) { OnStart(); State = 2; }
			// Going down, only State and the view change here; Android would also call onPause,
			// onStop, onDestroyView, onDestroy and onDetach.
			if (State >= 2 && target < 2) State = 1;
			if (State == 1 && target < 1)
			{
				if (View != null) Container?.RemoveView(View);
				View = null;
				State = -1;
			}
		}

		// One transaction of either fragment manager; Commit runs it on the UI thread's next turn.
		internal sealed class Ops
		{
			readonly Activity host;
			readonly List<Action> ops = new List<Action>();
			internal Ops(Activity host) { this.host = host; }
			internal void Replace(int containerId, FragmentCore f) => ops.Add(() =>
			{
				foreach (var old in host.Fragments.Where(o => o.Container != null && o.Container.Id == containerId).ToList()) old.Remove();
				f.Add(host, host.FindViewById<ViewGroup>(containerId));
			});
			internal void Remove(FragmentCore f) => ops.Add(() => f.Remove());
			/// <summary>
			/// Returns 0, whereas Android returns a negative number for a transaction that is not
			/// added to the back stack.
			/// </summary>
			internal int Commit() { Phone.Current.Post(() => ops.ForEach(o => o())); return 0; }
		}
	}

	public class Fragment : FragmentCore { }

	public class FragmentManager : Java.Lang.Object
	{
		readonly Activity host;
		internal FragmentManager(Activity host) { this.host = host; }
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(new FragmentCore.Ops(host));
		public Fragment FindFragmentById(int id) => host.Fragments.OfType<Fragment>().LastOrDefault(f => f.Container?.Id == id);
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentCore.Ops ops;
		internal FragmentTransaction(FragmentCore.Ops ops) { this.ops = ops; }
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Replace(containerViewId, fragment); return this; }
		public FragmentTransaction Remove(Fragment fragment) { ops.Remove(fragment); return this; }
		public int Commit() => ops.Commit();
	}

	// Shown on the phone's screen while open; buttons answer `dialog <button>`.
	public class Dialog : Java.Lang.Object
	{
		internal ViewGroup Body;
		internal string DialogTitle, Message;
		internal readonly List<(int which, string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();
		internal bool Cancelable = true;

		public Dialog(Context context) { Context = context; }
		internal Context Context { get; }
		public Window Window { get; } = new Window();
		bool showing;
		public event EventHandler CancelEvent, DismissEvent;

		public void SetContentView(int layoutResID) { Body = new FrameLayout(Context); LayoutInflater.From(Context).Inflate(layoutResID, Body, true); }
		public T FindViewById<T>(int id) where T : View => (T)Body?.FindViewById(id);
		public void SetCancelable(bool flag) => Cancelable = flag;
		/// <summary>
		/// Does nothing here; Android sets whether a touch outside the dialog cancels it.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }
		public void SetMessage(string message) => Message = message;

		public void Show()
		{
			if (showing) return;
			showing = true;
			Phone.Current.ShowDialog(this);
		}
		public void Dismiss()
		{
			if (!showing) return;
			showing = false;
			Phone.Current.HideDialog(this);
			var h = DismissEvent;
			Phone.Current.Post(() => h?.Invoke(this, EventArgs.Empty));
		}
		internal void Cancel()
		{
			var h = CancelEvent;
			if (showing) Phone.Current.Post(() => h?.Invoke(this, EventArgs.Empty));
			Dismiss();
		}

		internal void Press(int which)
		{
			Buttons.First(b => b.which == which).handler?.Invoke(this, new DialogClickEventArgs());
			Dismiss();
		}
		internal void AddButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
		{
			Buttons.RemoveAll(b => b.which == which);
			Buttons.Add((which, text, handler));
		}
	}

	public class AlertDialog : Dialog
	{
		internal AlertDialog(Context context) : base(context) { }

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog d;
			public Builder(Context context) { d = new AlertDialog(context); }
			public Builder SetTitle(string title) { d.DialogTitle = title; return this; }
			public Builder SetMessage(string message) { d.Message = message; return this; }
			/// <summary>
			/// The icon is ignored here, whereas Android shows it beside the title.
			/// </summary>
			public Builder SetIcon(int iconId) => this;
			public Builder SetCancelable(bool cancelable) { d.Cancelable = cancelable; return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { d.AddButton(-1, d.Context.GetString(textId), handler); return this; }
			public AlertDialog Show() { d.Show(); return d; }
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
		internal ProgressDialogStyle Style;
		public void SetProgressStyle(ProgressDialogStyle style) => Style = style;
		public int Progress { get; set; }
		public int Max { get; set; } = 100;
	}

	public class NotificationChannel : Java.Lang.Object
	{
		/// <summary>
		/// Name and importance are dropped and EnableLights does nothing, unlike Android, which
		/// stores them on the channel.
		/// </summary>
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
		public string Id { get; }
		public NotificationVisibility LockscreenVisibility { get; set; }
		public void EnableLights(bool lights) { }
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text;
		internal bool AutoCancel;
		internal PendingIntent ContentIntent;
		public override string ToString() => $"{Title}: {Text}";

		public abstract class Style : Java.Lang.Object { }

		public class InboxStyle : Style
		{
			public InboxStyle SetBigContentTitle(string title) => this;
			public InboxStyle AddLine(string line) => this;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder(Context context, string channelId) { }
			/// <summary>
			/// Icons, ticker, defaults and style are ignored; only title, text, auto-cancel and
			/// content intent are kept, while Android applies them all.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetLargeIcon(Bitmap icon) => this;
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetTicker(string tickerText) => this;
			public Builder SetDefaults(NotificationDefaults defaults) => this;
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetStyle(Style style) => this;
			public Notification Build() => n;
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		/// <summary>
		/// Empty here; Android registers the channel so that notifications posted to it can show.
		/// </summary>
		public void CreateNotificationChannel(NotificationChannel channel) { }
		public void Notify(int id, Notification notification) => Phone.Current.Notify(id, notification);
		public void CancelAll() => Phone.Current.CancelNotification(null);
	}

	public class PendingIntent : Java.Lang.Object
	{
		internal Intent[] Intents;
		/// <summary>
		/// Request code and flags are ignored and the intent is copied, so UpdateCurrent and
		/// CancelCurrent have no effect. In Android they select and update a matching
		/// PendingIntent.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intents = new[] { new Intent(intent) } };
		public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags) => new PendingIntent { Intents = intents.Select(i => new Intent(i)).ToArray() };
		internal void Send() => Phone.Current.Post(() => Phone.Current.StartFromOutside(Intents));
	}

	public class TaskStackBuilder : Java.Lang.Object
	{
		readonly List<Intent> intents = new List<Intent>();
		readonly Context context;
		TaskStackBuilder(Context context) { this.context = context; }
		public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);
		public TaskStackBuilder AddNextIntent(Intent nextIntent) { intents.Add(nextIntent); return this; }
		void AddParentStack(Type sourceActivityClass)
		{
			int at = intents.Count;
			for (var p = Parent(sourceActivityClass); p != null; p = Parent(p)) intents.Insert(at, new Intent(context, p));
		}
		public TaskStackBuilder AddNextIntentWithParentStack(Intent nextIntent)
		{
			// A null Component adds no parents here, while Android first resolves the intent to an
			// activity.
			if (nextIntent.Component != null) AddParentStack(nextIntent.Component);
			return AddNextIntent(nextIntent);
		}
		static Type Parent(Type t) => t.GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>().FirstOrDefault()?.ParentActivity;
		public Intent[] GetIntents()
		{
			var r = intents.Select(i => new Intent(i)).ToArray();
			if (r.Length > 0) r[0].AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask | ActivityFlags.TaskOnHome);
			return r;
		}
	}
}
