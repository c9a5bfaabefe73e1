/*
 * Reports screens, events and errors to Google Analytics through a tracker that exists only while
 * a non-blank tracking id is set; without one, every send returns at once. SendPage and SendUrl
 * reuse the screen-view and event paths.
 */
using Android.App;
using Android.Gms.Analytics;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// IAnalytics over the Google Analytics tracker; nothing is sent until a tracking id is set.
	/// </summary>
	public class DroidAnalytics : IAnalytics
	{
		Tracker _tracker;
		string _trackerId;

		public string TrackerId
		{
			get => _trackerId;
			set
			{
				_trackerId = value;
				// A blank id drops the tracker, and any other id builds a new one, so values from
				// SetTenant and SetAppId must be set again afterwards.
				_tracker = string.IsNullOrWhiteSpace (value) ? null : GoogleAnalytics.GetInstance (Application.Context).NewTracker (value);
			}
		}

		public bool NotTracking => _tracker == null;

		public void SetTenant (int id) => _tracker?.Set ("&cd1", id.ToString ());

		public void SetAppId (string id) => _tracker?.Set ("&cd2", id);

		public void SendScreenView (string name)
		{
			if (NotTracking)
			{
				return;
			}
			_tracker.SetScreenName (name);
			_tracker.Send (new HitBuilders.ScreenViewBuilder ().Build ());
		}

		public void SendPage (string pageTitle) => SendScreenView (pageTitle);

		public void SendUrl (string url) => SendEvent ("URL", url);

		public void SendEvent (string cat, string action, string label = null, long? value = null)
		{
			if (NotTracking)
			{
				return;
			}
			var builder = new HitBuilders.EventBuilder ().SetCategory (cat).SetAction (action).SetLabel (label);
			// The value stays unset when none is given.
			if (value.HasValue)
			{
				builder.SetValue (value.Value);
			}
			_tracker.Send (builder.Build ());
		}

		public void SendError (string description, bool fatal)
		{
			_tracker?.Send (new HitBuilders.ExceptionBuilder ().SetDescription (description).SetFatal (fatal).Build ());
		}
	}
}
