// Stand-in for the phone's service SDKs: Firebase instance id and messaging, Azure Notification Hubs, ShortcutBadger.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using TouchPhone;

namespace Firebase.Iid
{
	public class FirebaseInstanceIdService : Service
	{
		public virtual void OnTokenRefresh() { }
	}

	public class FirebaseInstanceId : Java.Lang.Object
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
		public string Token => Phone.Current.FirebaseToken;
	}
}

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
	}

	public class RemoteMessage : Java.Lang.Object
	{
		internal RemoteMessage(IDictionary<string, string> data) { Data = data; }
		public IDictionary<string, string> Data { get; }
	}
}

namespace WindowsAzure.Messaging
{
	public class Registration : Java.Lang.Object
	{

	}

	// The phone counts the registrations and keeps the latest for its status line; each is logged. The hub is not reachable from here.
	public class NotificationHub : Java.Lang.Object
	{
		static int count;
		readonly string path;
		public NotificationHub(string notificationHubPath, string connectionString, Context context) { path = notificationHubPath; }
		public Registration Register(string pnsHandle, params string[] tags)
		{
			Android.Util.Log.Write("I", "NotificationHub", $"registered {path} handle={pnsHandle} tags=[{string.Join(",", tags)}]");
			Phone.Current.Hub = $"{System.Threading.Interlocked.Increment(ref count)}: {path} [{string.Join(",", tags)}]";
			return new Registration();
		}
	}
}

namespace ME.Leolin.Shortcutbadger
{
	public class ShortcutBadger : Java.Lang.Object
	{
		public static bool ApplyCount(Context context, int badgeCount) { Phone.Current.Badge = badgeCount; return true; }
		public static bool RemoveCount(Context context) => ApplyCount(context, 0);
	}
}

