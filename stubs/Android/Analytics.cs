// Stand-in for the Google Analytics SDK (Android.Gms.Analytics): a tracker that writes each hit to the phone's log.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Gms.Analytics
{
	public class GoogleAnalytics
	{
		static GoogleAnalytics s_instance;

		public static GoogleAnalytics GetInstance (Context context) => s_instance ?? (s_instance = new GoogleAnalytics ());

		public Tracker NewTracker (string trackingId) => new Tracker (trackingId);
	}

	public class Tracker
	{
		readonly Dictionary<string, string> _fields = new Dictionary<string, string> ();

		internal Tracker (string trackingId)
		{
			_fields["&tid"] = trackingId;
		}

		public void Set (string key, string value) => _fields[key] = value;

		public void SetScreenName (string name) => Set ("&cd", name);

		/// <summary>
		/// This stub only writes the tracker fields and the hit, without null values, to the
		/// Android log under "Analytics"; the real Tracker sends the hit to Google Analytics.
		/// </summary>
		public void Send (IDictionary<string, string> hit)
		{
			var all = _fields.Concat (hit).Where (kv => kv.Value != null).Select (kv => kv.Key + "=" + kv.Value);
			Android.Util.Log.Info ("Analytics", "hit " + string.Join (" ", all));
		}
	}

	public static class HitBuilders
	{
		public class HitBuilder
		{
			protected readonly Dictionary<string, string> Fields = new Dictionary<string, string> ();

			public IDictionary<string, string> Build () => new Dictionary<string, string> (Fields);
		}

		public class ScreenViewBuilder : HitBuilder
		{
			public ScreenViewBuilder () { Fields["&t"] = "screenview"; }
		}

		public class EventBuilder : HitBuilder
		{
			public EventBuilder () { Fields["&t"] = "event"; }
			public EventBuilder SetCategory (string category) { Fields["&ec"] = category; return this; }
			public EventBuilder SetAction (string action) { Fields["&ea"] = action; return this; }
			public EventBuilder SetLabel (string label) { Fields["&el"] = label; return this; }
			public EventBuilder SetValue (long value) { Fields["&ev"] = value.ToString (); return this; }
		}

		public class ExceptionBuilder : HitBuilder
		{
			public ExceptionBuilder () { Fields["&t"] = "exception"; }
			public ExceptionBuilder SetDescription (string description) { Fields["&exd"] = description; return this; }
			public ExceptionBuilder SetFatal (bool fatal) { Fields["&exf"] = fatal ? "1" : "0"; return this; }
		}
	}
}
