// Stand-in for Android.Widget: text and buttons, images, lists with adapters (rows built through GetView), layouts, toasts, video.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Views;
using TouchPhone;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public enum ToastLength { Short = 0, Long = 1 }

	public class TextView : View
	{
		public TextView(Context context) : base(context) { }
		string text = "";
		public string Text { get => text; set => text = value ?? ""; }
		internal string Hint, Error;
		public GravityFlags Gravity { get; set; }
		internal bool Password;
		/// <summary>
		/// SetTextColor ignores the color in this stub, unlike Android, which redraws the text in
		/// it.
		/// </summary>
		public void SetTextColor(Color color) { }
		public void SetError(string error, Drawable icon) => Error = error;
		internal override void Inflated(XElement e, Func<string, string> attr)
		{
			text = attr("text") ?? "";
			Hint = attr("hint");
			Password = attr("inputType")?.Contains("Password") == true || attr("password") == "true";
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class CompoundButton : Button
	{
		public CompoundButton(Context context) : base(context) { }
		bool isChecked;
		public bool Checked
		{
			get => isChecked;
			set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
		}
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public override bool PerformClick() { Checked = !Checked; return base.PerformClick(); }
		internal override void Inflated(XElement e, Func<string, string> attr) { base.Inflated(e, attr); isChecked = attr("checked") == "true"; }

		public class CheckedChangeEventArgs : EventArgs
		{
			internal CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }
	public class ToggleButton : CompoundButton { public ToggleButton(Context context) : base(context) { } }

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		internal string Image;
		public void SetImageBitmap(Bitmap bm) => Image = bm?.ToString();
		public void SetImageResource(int resId) => Image = "@drawable/" + Content.Res.Resources.App.Name(resId);
		public void SetImageDrawable(Drawable drawable) => Image = drawable?.ToString();
		internal override void Inflated(XElement e, Func<string, string> attr) => Image = attr("src");
	}

	public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		/// <summary>
		/// Progress is kept as set, with no clamping to the range 0 to Max, unlike Android, which
		/// clamps it.
		/// </summary>
		public int Progress { get; set; }
		public int Max { get; set; } = 100;
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public Orientation Orientation { get; set; }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
	}

	public class Space : View { public Space(Context context) : base(context) { } }

	public interface IAdapter : Runtime.IJavaObject
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal event Action Changed;
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual bool HasStableIds => false;
		public void NotifyDataSetChanged() => Changed?.Invoke();
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public BaseAdapter() { }
		public abstract T this[int position] { get; }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }
		public event EventHandler<ItemClickEventArgs> ItemClick;
		internal void ClickItem(int position, long id) => ItemClick?.Invoke(this, new ItemClickEventArgs(position, id));

		public class ItemClickEventArgs : EventArgs
		{
			internal ItemClickEventArgs(int position, long id) { Position = position; Id = id; }
			public int Position { get; }
			public long Id { get; }
		}

		public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
		{
			internal AdapterContextMenuInfo(View targetView) { TargetView = targetView; }
			public View TargetView { get; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		protected AbsListView(Context context) : base(context) { }
		/// <summary>
		/// FirstVisiblePosition is fixed at 0 in this stub, unlike Android, where it moves as the
		/// list scrolls.
		/// </summary>
		public int FirstVisiblePosition => 0;
		public int LastVisiblePosition => ChildCount - 1;
	}

	// Rows are laid out as children through the adapter's GetView (old rows passed back as convertView), footers after them.
	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		readonly List<View> footers = new List<View>();
		IListAdapter adapter;
		internal List<View> Rows = new List<View>();
		bool dirty;

		public IListAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter is BaseAdapter old) old.Changed -= Invalidate;
				adapter = value;
				if (adapter is BaseAdapter b) b.Changed += Invalidate;
				Rows.Clear();
				Invalidate();
			}
		}
		public void AddFooterView(View v) { footers.Add(v); Invalidate(); }
		public bool RemoveFooterView(View v) { var r = footers.Remove(v); Invalidate(); return r; }

		void Invalidate()
		{
			if (dirty) return;
			dirty = true;
			Phone.Current.Post(Layout);
		}

		internal void Layout()
		{
			if (!dirty) return;
			dirty = false;
			var rows = new List<View>();
			// Every row is built through GetView on each layout, unlike Android, which builds only
			// the rows on screen.
			for (int i = 0; i < (adapter?.Count ?? 0); i++) rows.Add(adapter.GetView(i, i < Rows.Count ? Rows[i] : null, this));
			Rows = rows;
			views.Clear();
			foreach (var v in rows.Concat(footers)) { v.Parent = this; views.Add(v); }
		}

		internal void ClickRow(View row)
		{
			int i = views.IndexOf(row);
			ClickItem(i, i < Rows.Count ? adapter.GetItemId(i) : -1);
		}
	}

	public class Toast : Java.Lang.Object
	{
		internal string Text;
		/// <summary>
		/// The duration is ignored in this stub, unlike Android, which uses it to decide how long
		/// the toast shows.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text };
		/// <summary>
		/// SetGravity does nothing in this stub, unlike Android, which moves the toast by the
		/// gravity and offsets.
		/// </summary>
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
		public void Show() => Phone.Current.Toast(Text);
	}

	public class MediaController : FrameLayout
	{
		public MediaController(Context context, bool useFastForward) : base(context) { }
		/// <summary>
		/// SetAnchorView does nothing in this stub, unlike Android, which places the playback
		/// controls by the anchor view.
		/// </summary>
		public void SetAnchorView(View view) { }
	}

	// Plays nothing: remembers the path and whether it was started; a missing file is reported to the error listener as Android does.
	public class VideoView : View
	{
		public VideoView(Context context) : base(context) { }
		internal readonly MediaPlayer Player = new MediaPlayer();
		internal string Path;
		MediaPlayer.IOnErrorListener onError;
		/// <summary>
		/// SetMediaController does nothing in this stub, unlike Android, which attaches the
		/// controller to the video.
		/// </summary>
		public void SetMediaController(MediaController controller) { }
		public void SetOnErrorListener(MediaPlayer.IOnErrorListener l) => onError = l;
		public void SetVideoPath(string path) { Path = path; Player.Reset(); }
		public void Start()
		{
			if (File.Exists(Path)) Player.Start();
			else Post(() => onError?.OnError(Player, MediaError.Unknown, -1004));
		}
	}

	public class ViewAnimator : FrameLayout
	{
		public ViewAnimator(Context context) : base(context) { }
		public Views.Animations.Animation InAnimation { get; set; }
		public Views.Animations.Animation OutAnimation { get; set; }
		internal int DisplayedChild;
		internal void ShowNext() => DisplayedChild = (DisplayedChild + 1) % Math.Max(1, ChildCount);
		internal View Current => GetChildAt(DisplayedChild);
	}

	public class ViewSwitcher : ViewAnimator
	{
		public ViewSwitcher(Context context) : base(context) { }
		public void SetFactory(IViewFactory factory) { AddView(factory.MakeView()); AddView(factory.MakeView()); }
		internal ImageView Next => (ImageView)GetChildAt((DisplayedChild + 1) % ChildCount);
		public interface IViewFactory : Runtime.IJavaObject
		{
			View MakeView();
		}
	}

	public class ImageSwitcher : ViewSwitcher
	{
		public ImageSwitcher(Context context) : base(context) { }
		public void SetImageResource(int resid) { Next.SetImageResource(resid); ShowNext(); }
	}
}
