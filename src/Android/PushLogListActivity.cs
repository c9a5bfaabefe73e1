/*
 * Lists the current app's push messages under the app's messages alias, or "Messages" when there
 * is none. It shows the stored list after trying a fetch from the service. It opens a message's
 * details for a result, so the list is reloaded from the local store when the details screen asks.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// Up navigation returns to the settings screen.
	/// </summary>
	[Activity(ParentActivity = typeof(SettingsActivity), ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation)]
	public class PushLogListActivity : AppCompatActivity
	{
		const string TAG = nameof(PushLogListActivity);
		const int DETAILS_REQUEST = 1;

		ListView lstView;
		TextView txtNoMessages;
		PushLogAdapter adapter;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.PushLogList);
			SetSupportActionBar(FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar));
			SupportActionBar.Title = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.MessagesAlias) ? "Messages" : AppCore.CurrentAppInfo.MessagesAlias;
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			AppCore.Analytics.SendScreenView(SupportActionBar.Title);

			txtNoMessages = FindViewById<TextView>(Resource.Id.txtNoMessages);
			lstView = FindViewById<ListView>(Resource.Id.lstPushLog);
			adapter = new PushLogAdapter(this);
			lstView.Adapter = adapter;
			lstView.ItemClick += (sender, e) =>
			{
				var intent = new Intent(this, typeof(PushLogDetailsActivity));
				intent.PutExtra("id", adapter[e.Position].Id);
				StartActivityForResult(intent, DETAILS_REQUEST);
			};

			RefreshLogs();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Only an Ok result carrying action "refresh" reloads the list; any other return
			// leaves it as shown.
			if (requestCode == DETAILS_REQUEST && resultCode == Result.Ok && data?.GetStringExtra("action") == "refresh")
			{
				ShowLogs();
			}
		}

		/// <summary>
		/// A failed fetch is logged and the stored messages are shown anyway. The catch is needed
		/// because nothing awaits this async void method.
		/// </summary>
		async void RefreshLogs()
		{
			try
			{
				await AppCore.PushLogDB.RefreshDataAsync();
			}
			catch (Exception e)
			{
				TraceLog.Error(TAG, "Exception refreshing messages: {0} - {1}", e.GetType().Name, e.Message);
			}

			ShowLogs();
		}

		void ShowLogs()
		{
			adapter.ResetLogs();
			// The empty-list text shows only when the adapter has no rows.
			txtNoMessages.Visibility = adapter.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
