// Stand-in for the phone's touch screen: the commands a user gives and the screen text printed after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace TouchPhone
{
	partial class Phone
	{
		sealed class PhoneError : Exception { public PhoneError(string m) : base(m) { } }
		(Menu menu, Activity a) ? contextMenu;

		public string Do(string command)
		{
			var words = command.Trim().Split(new[] { ' ' }, 2);
			var verb = words[0].ToLowerInvariant();
			var rest = words.Length > 1 ? words[1].Trim() : "";
			string note = null;
			try
			{
				switch (verb)
				{
					case "": break;
					case "quit": return "bye\n";
					case "log": return string.Join("\n", File.ReadAllLines(LogFile).Reverse().Take(int.TryParse(rest, out var n) ? n : 40).Reverse()) + "\n";
					case "wait":
						if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var s)) throw new PhoneError("wait <seconds>");
						Thread.Sleep(TimeSpan.FromSeconds(s));
						break;
					case "push":
						var data = Regex.Matches(rest, @"(\w+)=(""([^""]*)""|\S*)").Cast<Match>()
							.ToDictionary(m => m.Groups[1].Value, m => m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value);
						var svc = Service("com.google.firebase.MESSAGING_EVENT") as Firebase.Messaging.FirebaseMessagingService ?? throw new PhoneError("no messaging service");
						Background(() => svc.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data)));
						break;
					default: note = RunOnUi(() => Command(verb, rest)); break;
				}
			}
			catch (PhoneError e) { note = "? " + e.Message; }
			WaitIdle();
			return (note == null ? "" : note + "\n") + Screen();
		}

		public void Repl(TextReader input, TextWriter output)
		{
			output.Write(Screen() + "> ");
			for (string line; (line = input.ReadLine()) != null;)
			{
				if (Console.IsInputRedirected) output.Write(line + "\n");
				output.Write(Do(line));
				if (line.Trim() == "quit") break;
				output.Write("> ");
			}
		}

		string Command(string verb, string rest)
		{
			var args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			try { return Run(verb, rest, args); }
			catch (PhoneError) { throw; }
			catch (Exception e) { Crash(e); return null; }
		}

		string Run(string verb, string rest, string[] args)
		{
			var top = Top;
			var a = top?.External == null ? top?.Activity : null;
			switch (verb)
			{
				case "tap":
				{
					var m = Regex.Match(rest, @"^(.*?)(?:\s+(\d+))?$");
					if (!m.Groups[2].Success) return Tap(rest, null);
					try { return Tap(m.Groups[1].Value, int.Parse(m.Groups[2].Value)); }
					catch (PhoneError) { return Tap(rest, null); }
				}
				case "type":
				{
					if (args.Length < 1) throw new PhoneError("type <id> <text>");
					var v = ById(args[0]) as TextView ?? throw new PhoneError("no text field " + args[0]);
					v.Text = rest.Substring(args[0].Length).Trim();
					v.Error = null; // typing hides the field's error, as Android's key listener does
					return null;
				}
				case "back": return Back();
				case "up":
				{
					if (a == null || !a.HomeAsUp) throw new PhoneError("no up button");
					if (!a.OnOptionsItemSelected(new MenuItem { ItemId = Android.Resource.Id.Home }) && a.ParentType != null)
						Android.Support.V4.App.NavUtils.NavigateUpFromSameTask(a);
					return null;
				}
				case "menu":
					if (contextMenu != null) return PickContext(rest);
					return PickMenu(MenuItemBy(rest));
				case "longpress":
				{
					if (a == null || args.Length < 2) throw new PhoneError("longpress <id> <row>");
					var list = ById(args[0]) as ListView ?? throw new PhoneError("no list " + args[0]);
					list.Layout();
					int row = int.Parse(args[1]);
					var view = list.Rows.ElementAtOrDefault(row) ?? throw new PhoneError("no row " + row);
					if (!a.ContextMenuOwners.TryGetValue(list, out var owner)) throw new PhoneError("no context menu on " + args[0]);
					var menu = new Menu();
					var info = new AdapterView.AdapterContextMenuInfo(view);
					((FragmentCore)owner).OnCreateContextMenu(menu, list, info);
					if (menu.Items.Count > 0) contextMenu = (menu, a);
					return null;
				}
				case "dialog":
				{
					var d = TopDialog() ?? throw new PhoneError("no dialog");
					var b = d.Buttons.FirstOrDefault(x => Same(x.text, rest) || Same(new[] { "positive", "negative", "neutral" }[-x.which - 1], rest));
					if (b.text == null) throw new PhoneError("no button " + rest);
					d.Press(b.which);
					return null;
				}
				case "link":
				{
					if (args.Length < 2) throw new PhoneError("link <webview id> <n|url>");
					var web = (ById(args[0], false) ?? Shown(Root()).OfType<WebView>().FirstOrDefault()) as WebView ?? throw new PhoneError("no web view");
					var url = int.TryParse(args[1], out var n) ? (web.Links.ElementAtOrDefault(n - 1).href ?? throw new PhoneError("no link " + n)) : args[1];
					web.Follow(url);
					return null;
				}
				case "search":
				{
					var item = a?.OptionsMenu == null ? null : ((Menu)a.OptionsMenu).Items.FirstOrDefault(i => i.Action is SearchView);
					if (item == null) throw new PhoneError("no search");
					if (!item.Expanded) PickMenu(item);
					((SearchView)item.Action).SetQuery(rest, true);
					return null;
				}
				case "swipe":
				{
					if (a == null) throw new PhoneError("nothing to swipe");
					bool left = rest == "left";
					var pager = Shown(a.Content).OfType<ViewPager>().FirstOrDefault();
					if (pager != null) { pager.SetCurrentItem(pager.CurrentItem + (left ? 1 : -1), true); return null; }
					long t = Environment.TickCount;
					float x0 = left ? 900 : 100, x1 = left ? 100 : 900;
					a.OnTouchEvent(new MotionEvent(MotionEventActions.Down, x0, 960, t));
					a.OnTouchEvent(new MotionEvent(MotionEventActions.Move, (x0 + x1) / 2, 960, t + 50));
					a.OnTouchEvent(new MotionEvent(MotionEventActions.Up, x1, 960, t + 100));
					return null;
				}
				case "network":
					if (Network == (rest == "on")) return null;
					Network = rest == "on";
					Broadcast(ConnectivityIntent());
					return null;
				case "notification":
				{
					(int id, Notification n) last;
					lock (notifications) last = notifications.LastOrDefault();
					if (last.n == null) throw new PhoneError("no notification");
					if (last.n.AutoCancel) CancelNotification(last.id);
					last.n.ContentIntent?.Send();
					return null;
				}
				case "location":
				{
					var c = args.Select(x => double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
					if (c.Length != 2 || c.Any(double.IsNaN)) throw new PhoneError("location <lat> <lon>");
					LastLocation = new Android.Locations.Location { Latitude = c[0], Longitude = c[1] };
					return null;
				}
				case "grant":
					Grant(rest.Contains(".") ? rest : "android.permission." + Regex.Replace(rest, "([a-z])([A-Z])", "$1_$2").ToUpperInvariant());
					return null;
				case "result":
				{
					if (top?.External == null || top.Code < 0) throw new PhoneError("nothing waits for a result");
					if (args.Length == 0) throw new PhoneError("result ok <file>|cancel");
					if (args[0] == "cancel") { Finish(top, Result.Canceled, null); return null; }
					var file = Path.GetFullPath(rest.Substring(2).Trim());
					if (!File.Exists(file)) throw new PhoneError("no file " + file);
					var inner = top.External.Action == Intent.ActionChooser ? (Intent)top.External.Map[Intent.ExtraIntent] : top.External;
					Intent data = null;
					if (inner.Map.TryGetValue(Android.Provider.MediaStore.ExtraOutput, out var output))
						File.Copy(file, ((Android.Net.Uri)output).Path, true);
					else
						data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file)));
					Finish(top, Result.Ok, data);
					return null;
				}
				default: throw new PhoneError("unknown command " + verb);
			}
		}

		static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
		static string Name(int id) => id == 0 ? "-" : Resources.App.Name(id);

		View Root()
		{
			var d = TopDialog();
			if (d != null) return d.Body;
			var top = Top;
			return top?.External == null ? top?.Activity?.Content : null;
		}

		Dialog TopDialog()
		{
			var a = Top?.External == null ? Top?.Activity : null;
			lock (dialogs) return dialogs.LastOrDefault(d => d.Context == a || !(d.Context is Activity));
		}

		// The views a user can see: visible ones, only the shown page of a pager and the shown child of a switcher.
		static IEnumerable<View> Shown(View v)
		{
			if (v == null || v.Visibility != ViewStates.Visible) yield break;
			if (v is ListView l) l.Layout();
			yield return v;
			var children = v is ViewPager p ? new[] { p.Current } : v is ViewAnimator s ? new[] { s.Current } : v.Children.ToArray();
			foreach (var c in children)
				foreach (var x in Shown(c)) yield return x;
		}

		View ById(string name, bool required = true)
		{
			var v = Shown(Root()).FirstOrDefault(x => x.Id != 0 && Same(Name(x.Id), name));
			if (v == null && required) throw new PhoneError("no view " + name);
			return v;
		}

		string Tap(string key, int? row)
		{
			if (contextMenu != null) return PickContext(key);
			var d = TopDialog();
			var button = d?.Buttons.FirstOrDefault(b => Same(b.text, key)) ?? default;
			if (button.text != null) { d.Press(button.which); return null; }
			var views = Shown(Root()).ToList();
			Func<View, bool> match = x => x.Id != 0 && Same(Name(x.Id), key) || x is TextView t && Same(t.Text, key);
			var v = views.FirstOrDefault(x => x.Id != 0 && Same(Name(x.Id), key)) ?? views.FirstOrDefault(match);
			if (row != null)
			{
				if (v is ListView lv)
				{
					if (!lv.Enabled) throw new PhoneError(key + " is disabled");
					lv.ClickRow(lv.Rows.ElementAtOrDefault(row.Value) ?? throw new PhoneError("no row " + row));
					return null;
				}
				v = views.OfType<ListView>().Select(l => l.Rows.ElementAtOrDefault(row.Value)?.Find(match)).FirstOrDefault(x => x != null) ?? throw new PhoneError("no " + key + " in row " + row);
			}
			if (v != null) return Click(v);
			var tab = views.OfType<TabLayout>().SelectMany(t => t.Tabs).FirstOrDefault(t => Same(t.Text, key));
			if (tab != null) { tab.Select(); return null; }
			var item = d == null ? MenuItemBy(key, false) : null;
			if (item != null) return PickMenu(item);
			throw new PhoneError("nothing to tap: " + key);
		}

		string Click(View v)
		{
			for (var x = v; x != null; x = x.Parent)
			{
				if (!x.Enabled) throw new PhoneError(Name(x.Id) + " is disabled");
				if (x.clicks.Count > 0 || x is CompoundButton) { x.PerformClick(); return null; }
				if (x.Parent is ListView lv) { lv.ClickRow(x); return null; }
				if (x is EditText) return null;
			}
			return "(nothing happens)";
		}

		MenuItem MenuItemBy(string key, bool required = true)
		{
			var a = Top?.External == null ? Top?.Activity : null;
			var item = a?.OptionsMenu == null ? null : ((Menu)a.OptionsMenu).Items.FirstOrDefault(i => i.IsVisible && (Same(i.Title, key) || i.ItemId != 0 && Same(Name(i.ItemId), key)));
			if (item == null && required) throw new PhoneError("no menu item " + key);
			return item;
		}

		string PickMenu(MenuItem item)
		{
			var a = Top.Activity;
			a.OnOptionsItemSelected(item);
			if (item.Action != null && !item.Expanded && item.ExpandListener?.OnMenuItemActionExpand(item) != false) item.Expanded = true;
			return null;
		}

		string PickContext(string key)
		{
			var (menu, a) = contextMenu.Value;
			var item = menu.Items.FirstOrDefault(i => Same(i.Title, key) || i.ItemId != 0 && Same(Name(i.ItemId), key)) ?? throw new PhoneError("no menu item " + key);
			contextMenu = null;
			a.Fragments.ToList().Any(f => f.Host != null && f.OnContextItemSelected(item));
			return null;
		}

		string Back()
		{
			if (contextMenu != null) { contextMenu = null; return null; }
			var d = TopDialog();
			if (d != null) { if (d.Cancelable) d.Cancel(); return null; }
			if (permissionRequest != null) { AnswerPermissions(); return null; }
			var top = Top ?? throw new PhoneError("home screen");
			if (top.External != null) { Finish(top, Result.Canceled, null); return null; }
			var expanded = top.Activity.OptionsMenu == null ? null : ((Menu)top.Activity.OptionsMenu).Items.FirstOrDefault(i => i.Expanded);
			if (expanded != null)
			{
				if (expanded.ExpandListener?.OnMenuItemActionCollapse(expanded) != false)
				{
					expanded.Expanded = false;
					if (expanded.Action is SearchView sv) sv.SetQuery("", false);
				}
				return null;
			}
			top.Activity.OnBackPressed();
			return null;
		}

		public string Screen() => RunOnUi(Render);

		string Render()
		{
			var sb = new StringBuilder();
			var top = Top;
			if (top == null) sb.Append("== home screen ==\n");
			else if (top.External != null)
				sb.Append("== another app (" + Handler(top.External) + "): " + top.External + " ==\n").Append(top.Code >= 0 ? "   waits: result ok <file> | result cancel | back\n" : "   back returns\n");
			else if (top.Activity != null)
			{
				var a = top.Activity;
				sb.Append("== " + a.GetType().Name + " \"" + a.Title + "\"" + (a.HomeAsUp ? " (up)" : "") + " ==\n");
				var items = a.OptionsMenu == null ? new List<MenuItem>() : ((Menu)a.OptionsMenu).Items.Where(i => i.IsVisible).ToList();
				if (items.Count > 0)
					sb.Append("menu: " + string.Join(" | ", items.Select(i => i.Title + (i.Action is SearchView sv && i.Expanded ? " [search \"" + sv.Query + "\"]" : "")))).Append("\n");
				foreach (var v in Shown(a.Content)) Print(v, sb, "");
				var d = TopDialog();
				if (d != null)
				{
					sb.Append("dialog" + (d.DialogTitle != null ? " \"" + d.DialogTitle + "\"" : "") + (d.Message != null ? ": " + d.Message : "") + "\n");
					if (d is ProgressDialog pd) sb.Append(pd.Style == ProgressDialogStyle.Horizontal ? $"  progress {pd.Progress}/{pd.Max}\n" : "  (spinning)\n");
					foreach (var v in Shown(d.Body)) Print(v, sb, "  ");
					if (d.Buttons.Count > 0) sb.Append("  buttons: " + string.Join(" ", d.Buttons.OrderBy(b => -b.which).Select(b => "[" + b.text + "]")) + "\n");
				}
			}
			else sb.Append("== starting " + top.Type.Name + " ==\n");
			if (contextMenu != null)
				sb.Append("context menu" + (contextMenu.Value.menu.Header != null ? " \"" + contextMenu.Value.menu.Header + "\"" : "") + ": " + string.Join(" | ", contextMenu.Value.menu.Items.Select(i => i.Title)) + "\n");
			if (permissionRequest != null)
				sb.Append("permission request: " + string.Join(", ", permissionRequest.Value.perms) + " (grant <permission> | back denies)\n");
			// Each toast is printed on one screen only and then dropped, whereas Android keeps a
			// toast visible for its short or long duration, whatever the user does in between.
			lock (toasts) { foreach (var t in toasts) sb.Append("toast: " + t + "\n"); toasts.Clear(); }
			lock (crashes) { foreach (var c in crashes) sb.Append("! crash: " + c + "\n"); crashes.Clear(); }
			sb.Append("-- network " + (Network ? "on" : "off") + " | badge " + Badge + " | ");
			lock (notifications)
				sb.Append(notifications.Count == 0 ? "no notifications" : "notifications " + notifications.Count + ": \"" + notifications.Last().n + "\"");
			if (Hub != null) sb.Append(" | hub registrations " + Hub);
			return sb.Append("\n").ToString();
		}

		static string Texts(View row) => string.Join(" | ", Shown(row).Select(v =>
			v is CompoundButton c ? (c.Checked ? "[x]" : "[ ]") + (c.Text.Length > 0 ? " " + c.Text : "")
			: v is TextView t ? (t.Password ? new string('*', t.Text.Length) : t.Text)
			: null).Where(s => !string.IsNullOrEmpty(s)));

		static void Print(View v, StringBuilder sb, string indent)
		{
			for (var p = v.Parent; p != null; p = p.Parent) if (p is ListView) return;
			string line = null, id = Name(v.Id);
			switch (v)
			{
				case ListView l:
					sb.Append(indent + id + " ListView (" + l.Rows.Count + " rows" + (l.Enabled ? "" : ", disabled") + ")\n");
					for (int i = 0; i < l.ChildCount; i++)
					{
						var row = l.GetChildAt(i);
						if (row.Visibility != ViewStates.Visible) continue;
						sb.Append(indent + "  " + (i < l.Rows.Count ? "[" + i + "] " : "[+] ") + Texts(row) + string.Concat(Shown(row).Where(x => x.BackgroundRes != 0).Select(x => " (" + Name(x.BackgroundRes) + ")")) + "\n");
					}
					return;
				case WebView w:
					line = id + " WebView " + w.Url + (!string.IsNullOrEmpty(w.PageTitle) ? " \"" + w.PageTitle + "\"" : "") + (w.Progress < 100 ? " (loading)" : "") + (w.Error != null ? " error: " + w.Error : "");
					if (w.Text.Length > 0) line += "\n" + indent + "  text: " + (w.Text.Length > 300 ? w.Text.Substring(0, 300) + "..." : w.Text);
					System.Uri.TryCreate(w.Url, UriKind.Absolute, out var page);
					for (int i = 0; i < w.Links.Count && i < 20; i++)
					{
						var href = w.Links[i].href;
						if (page != null && href.StartsWith(page.GetLeftPart(UriPartial.Authority) + "/")) href = href.Substring(page.GetLeftPart(UriPartial.Authority).Length);
						line += "\n" + indent + "  [" + (i + 1) + "] " + w.Links[i].text + " <" + href + ">";
					}
					if (w.Geo != null) line += "\n" + indent + "  geolocation: " + w.Geo;
					break;
				case VideoView vv: line = id + " VideoView " + (vv.Player.Playing ? "playing " : "stopped ") + vv.Path; break;
				case ImageSwitcher s: line = id + " ImageSwitcher " + ((ImageView)s.Current)?.Image; break;
				case ProgressBar p: line = id + " ProgressBar " + p.Progress + "/" + p.Max; break;
				case TabLayout t: line = id + " TabLayout " + string.Join(" ", t.Tabs.Select(x => x == t.Selected ? "[" + x.Text + "]" : x.Text)); break;
				case SearchView _: return;
				case ImageView i when v.Id != 0 || v.clicks.Count > 0: line = id + " " + v.GetType().Name + " " + i.Image; break;
				case CompoundButton c: line = id + " " + v.GetType().Name + " " + (c.Checked ? "[x]" : "[ ]") + (c.Text.Length > 0 ? " \"" + c.Text + "\"" : ""); break;
				case TextView t when v.Id != 0 || t.Text.Length > 0:
					line = id + " " + v.GetType().Name + " \"" + (t.Password ? new string('*', t.Text.Length) : t.Text) + "\"";
					if (t.Text.Length == 0 && t.Hint != null) line += " hint=\"" + t.Hint + "\"";
					if (t.Error != null) line += " error=\"" + t.Error + "\"";
					break;
				default:
					if (v.Id != 0 && v.clicks.Count > 0) line = id + " " + v.GetType().Name + " (clickable)";
					break;
			}
			if (line == null) return;
			if (!v.Enabled) line += " (disabled)";
			sb.Append(indent + line + "\n");
		}
	}
}
