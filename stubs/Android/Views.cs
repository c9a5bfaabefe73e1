// Stand-in for Android.Views (View tree, layout inflation from the app's XML, menus, gestures, windows), Android.Views.Animations, Android.Animation and Android.Text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using TouchPhone;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags] public enum GravityFlags { Left = 3, Right = 5, Top = 48, Bottom = 80, Center = 17, Fill = 119 }
	public enum TextAlignment { Center = 4, ViewEnd = 6 }
	public enum WindowFeatures { NoTitle = 1 }
	[Flags] public enum WindowManagerFlags { BlurBehind = 4 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

	public class View : Java.Lang.Object
	{
		internal List<EventHandler> clicks = new List<EventHandler>();
		public View(Context context) { Context = context; }

		public Context Context { get; }
		public Resources Resources => Context.Resources;
		public int Id { get; set; }
		public ViewGroup Parent { get; internal set; }
		public ViewStates Visibility { get; set; }
		public float Alpha { get; set; } = 1;
		public bool Enabled { get; set; } = true;
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool Clickable { get; set; }
		/// <summary>
		/// Always 168, where Android gives the laid-out height in pixels, 0 before layout.
		/// </summary>
		public int Height => 168;
		public TextAlignment TextAlignment { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public event EventHandler Click { add => clicks.Add(value); remove => clicks.Remove(value); }
		public virtual bool PerformClick()
		{
			foreach (var c in clicks.ToList()) c(this, EventArgs.Empty);
			return clicks.Count > 0;
		}

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public View FindViewById(int id) => Find(v => v.Id == id);
		internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;
		internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

		public bool Post(Action action) { Phone.Current.Post(action); return true; }
		public void ClearFocus() { }
		public void BringToFront() { if (Parent != null) { Parent.views.Remove(this); Parent.views.Add(this); } }
		/// <summary>
		/// This and the empty setters below ignore their arguments; Android applies padding,
		/// minimum sizes, gravity and animations when laying out and drawing.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }
		internal int BackgroundRes;
		public void SetBackgroundResource(int resid) => BackgroundRes = resid;
		public void SetMinimumHeight(int minHeight) { }
		public void SetMinimumWidth(int minWidth) { }
		public void SetForegroundGravity(GravityFlags gravity) { }
		public void StartAnimation(Animations.Animation animation) { }
		internal virtual void Inflated(XElement e, Func<string, string> attr) { }
	}

	public class ViewGroup : View
	{
		internal readonly List<View> views = new List<View>();
		public ViewGroup(Context context) : base(context) { }
		public int ChildCount => views.Count;
		public View GetChildAt(int index) => index < views.Count ? views[index] : null;
		/// <summary>
		/// A child that already has a parent is moved here; Android throws IllegalStateException
		/// instead.
		/// </summary>
		public virtual void AddView(View child) { child.Parent?.RemoveView(child); child.Parent = this; views.Add(child); }
		public void RemoveView(View view) { if (views.Remove(view)) view.Parent = null; }
		public void RemoveAllViews() { foreach (var v in views.ToList()) RemoveView(v); }
		internal override IEnumerable<View> Children => views;
		internal override View Find(Func<View, bool> match) => match(this) ? this : Children.ToList().Select(c => c.Find(match)).FirstOrDefault(v => v != null);

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			/// <summary>
			/// Width and height are not kept, unlike Android's LayoutParams, which stores them.
			/// </summary>
			public LayoutParams(int width, int height) { }
		}
	}

	public class ContextThemeWrapper : ContextWrapper { }

	public class InflateException : Java.Lang.RuntimeException
	{
		public InflateException(string message) : base(message) { }
	}

	// Builds views from the app's layout XML: element names are framework short names or full class names.
	public class LayoutInflater : Java.Lang.Object
	{
		internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android", Auto = "http://schemas.android.com/apk/res-auto";
		readonly Context context;
		internal LayoutInflater(Context context) { this.context = context; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var doc = XDocument.Load(Resources.App.File("layout", resource));
			// A merge root is added to root whatever attachToRoot says, and a null root fails with
			// a NullReferenceException; Android throws InflateException unless root is given and
			// attachToRoot is true.
			if (doc.Root.Name.LocalName == "merge")
			{
				foreach (var c in doc.Root.Elements()) root.AddView(Build(c));
				return root;
			}
			var view = Build(doc.Root);
			if (attachToRoot && root != null) { root.AddView(view); return root; }
			return view;
		}

		internal static Type ViewType(string name)
		{
			var asm = typeof(View).Assembly;
			if (name.Contains("."))
				return asm.GetTypes().Concat(Phone.Current.AppTypes).FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
			return new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => asm.GetType(ns + name)).FirstOrDefault(t => t != null);
		}

		View Build(XElement e)
		{
			if (e.Name.LocalName == "include")
				return Inflate(Resources.App.Id("Layout", ((string)e.Attribute("layout")).Split('/').Last()), null, false);
			var type = ViewType(e.Name.LocalName);
			if (type == null || !typeof(View).IsAssignableFrom(type))
				throw new InflateException("Binary XML file: Error inflating class " + e.Name.LocalName);
			var view = (View)Activator.CreateInstance(type, context);
			Func<string, string> attr = n => (string)e.Attribute(A + n) ?? (string)e.Attribute(Auto + n);
			var id = attr("id");
			if (id != null) view.Id = Resources.App.Id("Id", id.Split('/').Last());
			switch (attr("visibility"))
			{
				case "gone": view.Visibility = ViewStates.Gone; break;
				case "invisible": view.Visibility = ViewStates.Invisible; break;
			}
			if (attr("enabled") == "false") view.Enabled = false;
			view.Inflated(e, n => Resources.App.Resolve(attr(n)));
			if (view is ViewGroup g)
				foreach (var c in e.Elements().Where(c => c.Name.LocalName != "requestFocus")) g.AddView(Build(c));
			return view;
		}
	}

	public interface IMenuItem : Runtime.IJavaObject
	{
		int ItemId { get; }
		IMenuItem SetVisible(bool visible);
	}

	public interface IMenu : Runtime.IJavaObject
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem FindItem(int id);
	}

	public interface IContextMenu : IMenu
	{
		IContextMenu SetHeaderTitle(string title);
	}

	public interface IContextMenuContextMenuInfo : Runtime.IJavaObject { }

	sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		internal string Title;
		internal View Action;
		internal Support.V4.View.MenuItemCompat.IOnActionExpandListener ExpandListener;
		internal bool Expanded;
		public int ItemId { get; internal set; }
		public bool IsVisible { get; private set; } = true;
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
	}

	sealed class Menu : Java.Lang.Object, IContextMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();
		internal string Header;
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { ItemId = itemId, Title = title };
			Items.Add(item);
			return item;
		}
		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
		public IContextMenu SetHeaderTitle(string title) { Header = title; return this; }
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context context;
		internal MenuInflater(Context context) { this.context = context; }
		public void Inflate(int menuRes, IMenu menu)
		{
			foreach (var e in XDocument.Load(Resources.App.File("menu", menuRes)).Root.Elements("item"))
			{
				string Attr(string n) => Resources.App.Resolve((string)e.Attribute(LayoutInflater.A + n) ?? (string)e.Attribute(LayoutInflater.Auto + n));
				var item = (MenuItem)menu.Add(0, Attr("id") == null ? 0 : Resources.App.Id("Id", Attr("id").Split('/').Last()), 0, Attr("title"));
				item.SetVisible(Attr("visible") != "false");
				if (Attr("actionViewClass") != null)
					item.Action = (View)Activator.CreateInstance(LayoutInflater.ViewType(Attr("actionViewClass")), context);
			}
		}
	}

	public class Window : Java.Lang.Object
	{
		public bool RequestFeature(WindowFeatures featureId) => true;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
	}

	public class MotionEvent : Java.Lang.Object
	{
		readonly float x, y;
		internal MotionEvent(MotionEventActions action, float x, float y, long time) { Action = action; this.x = x; this.y = y; EventTime = time; }
		public MotionEventActions Action { get; }
		public long EventTime { get; }
		public float GetX() => x;
		public float GetY() => y;
	}

	// Turns a down/move/up sequence into OnScroll and OnFling calls as Android's detector does.
	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener listener;
		MotionEvent down, last;
		public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down:
					down = last = e;
					return false;
				case MotionEventActions.Move:
					var r = listener.OnScroll(down, e, last.GetX() - e.GetX(), last.GetY() - e.GetY());
					last = e;
					return r;
				default:
					// Fling velocity is the straight average from down to up in pixels per second
					// against a fixed 50, and every move calls OnScroll; Android uses a velocity
					// tracker, a density-scaled minimum velocity and a touch slop before the first
					// scroll.
					float dt = Math.Max(1, e.EventTime - down.EventTime) / 1000f;
					float vx = (e.GetX() - down.GetX()) / dt, vy = (e.GetY() - down.GetY()) / dt;
					return Math.Max(Math.Abs(vx), Math.Abs(vy)) > 50 && listener.OnFling(down, e, vx, vy);
			}
		}

		public interface IOnGestureListener : Runtime.IJavaObject
		{
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
		}

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(bool handled, MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class FlingEventArgs : EventArgs
		{
			public FlingEventArgs(bool handled, MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) { Handled = handled; E1 = e1; E2 = e2; }
			public bool Handled { get; set; }
			public MotionEvent E1 { get; }
			public MotionEvent E2 { get; }
		}
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		public bool FillAfter { get; set; }
	}

	public static class AnimationUtils
	{
		/// <summary>
		/// The id is ignored and an empty animation returned, where Android loads the resource and
		/// throws for an unknown id.
		/// </summary>
		public static Animation LoadAnimation(Context context, int id) => new Animation();
	}
}

namespace Android.Animation
{
	public class ValueAnimator : Java.Lang.Object
	{
		int[] values;
		public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { values = values };
		/// <summary>
		/// Duration is ignored: Start reports the first value at once and the last a posted step
		/// later, with no frames between, unlike Android's timed animation.
		/// </summary>
		public ValueAnimator SetDuration(long duration) => this;
		public Java.Lang.Object AnimatedValue { get; private set; }
		public event EventHandler<AnimatorUpdateEventArgs> Update;
		public void Start()
		{
			AnimatedValue = new Java.Lang.Object(values[0]);
			Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
			Phone.Current.Post(() =>
			{
				AnimatedValue = new Java.Lang.Object(values.Last());
				Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
			});
		}

		public class AnimatorUpdateEventArgs : EventArgs
		{
			internal AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
			public ValueAnimator Animation { get; }
		}
	}
}

namespace Android.Text
{
	public interface IEditable : Runtime.IJavaObject { }
}

namespace Android.Text.Method
{
	public class LinkMovementMethod : Java.Lang.Object { }
}
