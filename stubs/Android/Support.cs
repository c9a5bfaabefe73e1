// Stand-in for the Android Support/Design libraries: AppCompat activity and action bar, support fragments and pager, tabs, V7 widgets, compat helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using TouchPhone;

namespace Android.Support.V4.App
{
	public class Fragment : FragmentCore { }

	public class FragmentActivity : Activity
	{
		/// <summary>
		/// Each read builds a new FragmentManager over the activity, whereas the support library
		/// returns the activity's one manager.
		/// </summary>
		public FragmentManager SupportFragmentManager => new FragmentManager(this);
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly Activity Host;
		internal FragmentManager(Activity host) { Host = host; }
	}

	// Pages are fragments added to the pager as their container.
	public abstract class FragmentStatePagerAdapter : V4.View.PagerAdapter
	{
		readonly FragmentManager fm;
		protected FragmentStatePagerAdapter(FragmentManager fm) { this.fm = fm; }
		public abstract Fragment GetItem(int position);
		internal override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var f = GetItem(position);
			f.Add(fm.Host, container);
			return f;
		}
		internal override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object obj) => ((Fragment)obj).View == view;
	}

	public static class NavUtils
	{
		public static void NavigateUpFromSameTask(Activity activity) => activity.NavigateUpTo(new Intent(activity, activity.ParentType));
	}

	public class ActivityCompat : Java.Lang.Object
	{
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Phone.Current.RequestPermissions(activity, permissions, requestCode);
	}
}

namespace Android.Support.V4.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		public static Permission CheckSelfPermission(Context context, string permission) => Phone.Current.Granted(permission) ? Permission.Granted : Permission.Denied;
	}
}

namespace Android.Support.V4.View
{
	using View = Android.Views.View;

	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		internal abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);
		internal abstract bool IsViewFromObject(View view, Java.Lang.Object obj);
	}

	// Every page is instantiated; the screen shows the current one; `swipe` turns pages.
	public class ViewPager : ViewGroup
	{
		public ViewPager(Context context) : base(context) { }
		PagerAdapter adapter;
		readonly Dictionary<int, Java.Lang.Object> pages = new Dictionary<int, Java.Lang.Object>();
		readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
		public int CurrentItem { get; private set; }

		public PagerAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				Phone.Current.Post(Populate);
			}
		}

		void Populate()
		{
			// Every page up to Count is instantiated once, after a posted delay; the support
			// ViewPager creates only the current page and its offscreen neighbours, one on each
			// side by default.
			for (int i = 0; i < (adapter?.Count ?? 0); i++)
				if (!pages.ContainsKey(i)) pages[i] = adapter.InstantiateItem(this, i);
		}

		public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			item = Math.Max(0, Math.Min(item, (adapter?.Count ?? 1) - 1));
			if (item == CurrentItem) return;
			CurrentItem = item;
			foreach (var l in listeners.ToList()) l.OnPageSelected(item);
		}
		internal View Current => pages.TryGetValue(CurrentItem, out var o) ? views.FirstOrDefault(v => adapter.IsViewFromObject(v, o)) : null;

		public interface IOnPageChangeListener : Runtime.IJavaObject
		{
			void OnPageSelected(int position);
		}
	}

	public class MenuItemCompat : Java.Lang.Object
	{
		public static View GetActionView(IMenuItem item) => ((MenuItem)item).Action;
		public static IMenuItem SetOnActionExpandListener(IMenuItem item, IOnActionExpandListener listener) { ((MenuItem)item).ExpandListener = listener; return item; }
		public interface IOnActionExpandListener : Runtime.IJavaObject
		{
			bool OnMenuItemActionCollapse(IMenuItem item);
			bool OnMenuItemActionExpand(IMenuItem item);
		}
	}
}

namespace Android.Support.V4.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
	}
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : V4.App.FragmentActivity
	{
		ActionBar bar;
		/// <summary>
		/// The toolbar argument is ignored: the action bar writes through to the activity's title
		/// and up flag, where AppCompat makes the given Toolbar the action bar.
		/// </summary>
		public void SetSupportActionBar(V7.Widget.Toolbar toolbar) => bar = new ActionBar(this);
		public ActionBar SupportActionBar => bar ?? (bar = new ActionBar(this));
	}

	public class ActionBar : Java.Lang.Object
	{
		readonly Activity activity;
		internal ActionBar(Activity activity) { this.activity = activity; }
		public string Title { get => activity.Title; set => activity.Title = value; }
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => activity.HomeAsUp = showHomeAsUp;
	}

	public class AlertDialog : Dialog
	{
		AlertDialog(Context context) : base(context) { }

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog d;
			public Builder(Context context) { d = new AlertDialog(context); }
			public Builder SetTitle(string title) { d.DialogTitle = title; return this; }
			public Builder SetMessage(string message) { d.SetMessage(message); return this; }
			public Builder SetCancelable(bool cancelable) { d.SetCancelable(cancelable); return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { d.AddButton(-1, d.Context.GetString(textId), handler); return this; }
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { d.AddButton(-2, d.Context.GetString(textId), handler); return this; }
			public AlertDialog Show() { d.Show(); return d; }
		}
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
	}

	public class SwitchCompat : CompoundButton { public SwitchCompat(Context context) : base(context) { } }
	public class AppCompatEditText : EditText { public AppCompatEditText(Context context) : base(context) { } }

	// Answers the phone's `search <text>`: the query changes, then is submitted.
	public class SearchView : LinearLayout
	{
		public SearchView(Context context) : base(context) { }
		public string QueryHint { get; set; }
		public string Query { get; private set; } = "";
		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
		internal void SetQuery(string query, bool submit)
		{
			Query = query;
			if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs());
		}

		public class QueryTextSubmitEventArgs : EventArgs { }
	}
}

namespace Android.Support.Design.Widget
{
	using Android.Support.V4.View;

	public class TabLayout : FrameLayout
	{
		public TabLayout(Context context) : base(context) { }
		internal readonly List<Tab> Tabs = new List<Tab>();
		internal Tab Selected;
		public event EventHandler<TabSelectedEventArgs> TabSelected;
		public Tab NewTab() => new Tab(this);
		public void AddTab(Tab tab)
		{
			tab.Position = Tabs.Count;
			Tabs.Add(tab);
			if (Tabs.Count == 1) Select(tab);
		}
		public int TabCount => Tabs.Count;
		internal void Select(Tab tab)
		{
			if (tab == Selected) return;
			Selected = tab;
			TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
		}

		public class Tab : Java.Lang.Object
		{
			readonly TabLayout parent;
			internal Tab(TabLayout parent) { this.parent = parent; }
			internal string Text;
			public int Position { get; internal set; }
			public Tab SetText(string text) { Text = text; return this; }
			internal void Select() => parent.Select(this);
		}

		public class TabSelectedEventArgs : EventArgs
		{
			internal TabSelectedEventArgs(Tab tab) { Tab = tab; }
			public Tab Tab { get; }
		}

		public class TabLayoutOnPageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
		{
			readonly TabLayout tabs;
			public TabLayoutOnPageChangeListener(TabLayout tabLayout) { tabs = tabLayout; }
			public void OnPageSelected(int position) { if (position < tabs.TabCount) tabs.Select(tabs.Tabs[position]); }
		}
	}

	public class TextInputLayout : LinearLayout
	{
		public TextInputLayout(Context context) : base(context) { }
		/// <summary>
		/// Empty body: the hint style is not changed, unlike the Design library.
		/// </summary>
		public void SetHintTextAppearance(int resId) { }
	}
}
