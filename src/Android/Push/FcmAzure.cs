/*
 * Turns Firebase Cloud Messaging data into Android tray notifications and registers the device's
 * FCM token with an Azure Notification Hub. FcmIIDService stores each refreshed token, and
 * RegisterAzure later reads that stored token and registers it under a merged tag list. FcmService
 * passes each incoming message to HandleNotification. HandleNotification reads the payload keys,
 * may drop geo pushes that fall outside their radius, builds the tap target, and posts the
 * notification only after the push log entry has been fetched. The shared state is the persisted
 * token, the persisted tag set and the AppCore push log database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Support.V4.Content;
using Firebase.Iid;
using Firebase.Messaging;
using Java.Interop;
using Newtonsoft.Json;
using WindowsAzure.Messaging;
using GaldaLin.TouchApp.Viewer.Android.Util;
using Xamarin.Android.Net;
using ME.Leolin.Shortcutbadger;
using Console = System.Console;

namespace GaldaLin.TouchApp.Viewer.Android.Push
{
    public static class FcmAzure
    {
        const string TAG = "FcmService";

        const string KEY_NEXT_REGISTRATION = "next_registration";
        /// <summary>
        /// Preference key for the tag set. Tags passed to RegisterAzure are stored here, and calls
        /// without tags reuse them.
        /// </summary>
        const string KEY_TAGS = "tags";

        /// <summary>
        /// Degrees-to-radians factor (π/180), used for every latitude and longitude in CheckGeo.
        /// </summary>
        const double TORADIANS = 0.01745329251;
        /// <summary>
        /// Sphere radius in CheckGeo's distance test. A geo push radius is read in the same unit.
        /// </summary>
        const double Re = 6371;

        public static Task RegisterAzureAsync(Context context, IEnumerable<string> tags = null)
        {
            // The outer and inner Task.Run both take async lambdas, so the returned task completes
            // only when RegisterAzure itself finishes, not when it is merely queued.
            return Task.Run(() => Task.Run(() => RegisterAzure(context, tags)));
        }

        internal static async Task RegisterAzure(Context context, IEnumerable<string> tags = null)
        {
            var info = AppCore.BundleAppInfo;

            // Registration quietly does nothing unless the bundled app info, the project number
            // and the Azure connection string are all present.
            if (info == null)
                return;

            if (String.IsNullOrWhiteSpace(info.GProjectNumber) || String.IsNullOrWhiteSpace(info.AzureConnectionString))
                return;

            // Categories are refreshed first so that GetCategoryTagIds below returns current tag
            // ids.
            await AppCore.PushLogDB.FetchCategoriesAsync();

            var tagList = new List<string>();

            if (tags != null)
                tagList.AddRange(tags);

            string[] t = null;

            // Explicit tags replace the stored set. With no tags, the previously stored set is
            // merged in instead, so a later call without tags keeps the earlier subscription.
            if (tags != null)
            {
                PersistentLayer.Instance.Edit().PutStringSet(KEY_TAGS, tags.Distinct().ToList()).Commit();
            }
            else
            {
                var saveTags = PersistentLayer.Instance.GetStringSet(KEY_TAGS, null);
                if (saveTags != null)
                    tagList.AddRange(saveTags.Distinct());
            }

            var categories = AppCore.PushLogDB.GetCategoryTagIds();
            if (categories != null && categories.Count > 0)
            {
                tagList.AddRange(categories);
            }

            // Caller or stored tags, plus category tags, deduplicated. For example,
            // ["news","news"] with category ["7"] becomes ["news","7"].
            t = tagList?.Distinct().ToArray();

            // The token is written by FcmIIDService.OnTokenRefresh. Until one exists, nothing is
            // registered and the next call tries again.
            var token = DataPersist.GetPersistedString(StaticValues.FCMToken);
            if (string.IsNullOrWhiteSpace(token))
            {
                return;
            }

            try
            {
                var hub = new NotificationHub(info.AzureHubPath, info.AzureConnectionString, context);
                // With an empty tag list the token is registered without tags.
                if (t?.Length > 0)
                {
                    hub.Register(token, t);
                }
                else
                {
                    hub.Register(token);
                }
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "RegisterAzure");
                AppCore.Analytics.SendError(String.Format("Azure Push Notification registration error: {0}", ex.GetType().Name), false);
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Every exception is caught by the
        /// outer handler below, so none reaches the messaging service.
        /// </summary>
        internal static async void HandleNotification(Context context, RemoteMessage message)
        {
            try
            {

                if (message.Data == null)
                {
                    TraceLog.Verbose(TAG, "!!!!!!!Notification is null");
                    return;
                }

                string geo;
                string msg;
                string exturl;
                string title;
                string ticker;
                var hasId = message.Data.TryGetValue("id", out var strId);
                // A missing or non-numeric "id" becomes -1. Only ids above 0 link to a push log
                // entry.
                var id = Int32.TryParse(strId, out var v) ? v : -1;

                TraceLog.Verbose(TAG, "Push ID: {0}", id);

                // A "geo" payload is JSON whose own message replaces the "msg" key. It is shown
                // only when CheckGeo places the device inside its radius. Malformed JSON drops the
                // push.
                message.Data.TryGetValue("geo", out geo);
                if (geo != null)
                {
                    try
                    {
                        var geoData = GeoPushData.FromJson(geo);
                        if (!CheckGeo(context, geoData))
                        {
                            return;
                        }
                        AppCore.Analytics.SendEvent(Constant.GA_CAT_PUSH, Constant.GA_ACTION_GEOPUSH, id.ToString());

                        msg = geoData.Message;
                    }
                    catch (JsonException)
                    {
                        TraceLog.Warn(TAG, "Error deserializing GeoPush data, ignoring push");
                        return;
                    }
                }
                else
                {
                    message.Data.TryGetValue("msg", out msg);
                }

                // Without message text there is nothing to show, so no notification is posted.
                if (msg == null)
                {
                    return;
                }

                message.Data.TryGetValue("exturl", out exturl);
                if (exturl != null)
                {
                    // Lowercased so that values such as "TRUE" match the comparison with "true"
                    // further down.
                    exturl = exturl.ToLowerInvariant();
                }
                message.Data.TryGetValue("title", out title);
                if (title == null)
                {
                    title = context.GetString(Resource.String.app_name);
                }
                message.Data.TryGetValue("ticker", out ticker);
                if (ticker == null)
                {
                    ticker = msg;
                }


                PendingIntent pendingIntent;
                Intent m_intent;
                // A logged push opens PushLogDetailsActivity on top of a synthetic back stack:
                // main, then settings when a tenant is current, then the push log list. Back
                // navigation therefore walks through the app instead of exiting.
                if (id > 0)
                {
                    var tStack = global::Android.App.TaskStackBuilder.Create(context);
                    m_intent = new Intent(context, typeof(PushLogDetailsActivity));
                    m_intent.PutExtra("id", id);
                    tStack.AddNextIntentWithParentStack(m_intent);

                    Intent mainIntent = new Intent(context, typeof(MainActivity));
                    Intent settingIntent = new Intent(context, typeof(SettingsActivity));
                    Intent pushlogIntent = new Intent(context, typeof(PushLogListActivity));
                    if (AppCore.TenantDB.CurrentTenant != null)
                    {
                        tStack.AddNextIntent(mainIntent);
                        tStack.AddNextIntent(settingIntent);
                        tStack.AddNextIntent(pushlogIntent);
                        tStack.AddNextIntent(m_intent);
                    }
                    else
                    {
                        tStack.AddNextIntent(mainIntent);
                        tStack.AddNextIntent(pushlogIntent);
                        tStack.AddNextIntent(m_intent);
                    }
                    Intent[] intents = tStack.GetIntents();
                    // Only the first intent of the stack starts the new task. It is flagged so
                    // that it clears what is above it and returns to the home screen when the user
                    // leaves.
                    intents[0].SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.TaskOnHome);
                    // UpdateCurrent with request code 0 reuses any existing pending intent and
                    // overwrites its extras with this push's.
                    pendingIntent = PendingIntent.GetActivities(context, 0, intents, PendingIntentFlags.UpdateCurrent);
                }
                else
                {
                    m_intent = new Intent(context, typeof(MainActivity));

                    message.Data.TryGetValue("url", out var url);
                    if (url != null)
                    {
                        // Only an absolute, well-formed URL is passed on. Otherwise the tap just
                        // opens MainActivity.
                        if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                        {
                            TraceLog.Warn(TAG, "Push notification url '{0}' is not well formed, notification will only open the application", url);
                        }
                        else
                        {
                            m_intent.PutExtra("url", url);

                            if (exturl == "true" && exturl != "0")
                            {
                                m_intent.PutExtra("exturl", true);
                            }
                        }
                    }
                    m_intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.TaskOnHome);
                    // CancelCurrent cancels the earlier pending intent with request code 0 and
                    // creates a fresh one with this push's extras.
                    pendingIntent = PendingIntent.GetActivity(context, 0, m_intent, PendingIntentFlags.CancelCurrent);
                }

                Notification.Builder builder;

                var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                // From Android O a notification must name a channel. The channel is created on
                // every push, before the builder that references its id.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var audioAttributes = new AudioAttributes.Builder()
                              .SetContentType(AudioContentType.Sonification)
                              .SetUsage(AudioUsageKind.Notification)
                              .Build();
                    var notificationChannel = new NotificationChannel("@PACKAGE_NAME@", "default", NotificationImportance.Default);
                    notificationChannel.EnableLights(true);
                    notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
                    notificationManager.CreateNotificationChannel(notificationChannel);

                    builder = new Notification.Builder(context, notificationChannel.Id);
                }
                else
                {
                    builder = new Notification.Builder(context);
                }

                builder.SetSmallIcon(global::Android.Resource.Drawable.StatNotifyChat);
                builder.SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon));
                builder.SetContentText(msg);
                builder.SetContentTitle(title);
                builder.SetTicker(ticker);
                builder.SetDefaults(NotificationDefaults.Sound);
                builder.SetAutoCancel(true);
                builder.SetContentIntent(pendingIntent);
                var inboxStyleBuilder = new Notification.InboxStyle();
                inboxStyleBuilder.SetBigContentTitle(title);
                // Wraps the message into inbox-style lines of about 40 characters, counting the
                // trailing space after each word. For example, ten-letter words reach 33
                // characters after three words, and 33 + 10 > 40, so each line holds three words.
                int mMaxLine = 40;
                string[] words = msg.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                StringBuilder sb = new StringBuilder();
                foreach (string word in words)
                {
                    if (sb.Length + word.Length > mMaxLine)
                    {
                        inboxStyleBuilder.AddLine(sb.ToString());
                        sb.Clear();
                    }
                    sb.Append(word).Append(" ");
                }
                if (sb.Length > 0)
                    inboxStyleBuilder.AddLine(sb.ToString());

                builder.SetStyle(inboxStyleBuilder);
                var notif = builder.Build();

                // For a logged push, the log entry is fetched from the server before anything is
                // posted. If it comes back null or the fetch throws, the notification is dropped.
                try
                {
                    if (id > 0)
                    {

                        var logDetails = await AppCore.PushLogDB.FetchLogAsync(id);

                        if (logDetails == null)
                            return;
                    }
                }
                catch (Exception ex)
                {
                    TraceLog.Error(TAG, "ERROR fetching the notification log from the server - {0} {1}",
                                          ex.GetType().Name, ex.Message);
                    return;
                }

                // The badge count is read after the fetch, from the local push log database.
                int newLogCount = AppCore.PushLogDB.GetNewLogCount();

                TraceLog.Debug(TAG, "Setting Badge Number {0}", newLogCount);

                ShortcutBadger.ApplyCount(context, newLogCount);

                TraceLog.Verbose(TAG, "!!!!!!!!!!!!!!Posting notification to tray");

                // The fixed notification id 1 means each new push replaces the previous one in the
                // tray.
                notificationManager.Notify(1, notif);

                AppCore.Analytics.SendEvent(Constant.GA_CAT_PUSH, Constant.GA_ACTION_MSG, Constant.GA_ACTION_NOTIFIED);
            }
            catch (Exception e)
            {
                Console.WriteLine("!!!!!!!!!!!!!!!!!!!!Message received exception " + e.Message + "!!!!!!");
            }

        }

        /// <summary>
        /// Returns true only when the message is non-empty, a location permission is granted, an
        /// enabled provider has a last known location, and that location is within Radius of the
        /// push point.
        /// </summary>
        static bool CheckGeo(Context context, GeoPushData geo)
        {
            if (String.IsNullOrWhiteSpace(geo.Message))
                return false;
            double dist = geo.Radius;
            double plat = geo.Latitude;
            double plon = geo.Longitude;

            // Either coarse or fine location permission is enough. The check fails only when both
            // are missing.
            if (ContextCompat.CheckSelfPermission(context,
                    global::Android.Manifest.Permission.AccessCoarseLocation) !=
                Permission.Granted
                && ContextCompat.CheckSelfPermission(context,
                    global::Android.Manifest.Permission.AccessFineLocation) !=
                Permission.Granted)
            {
                TraceLog.Info(TAG, "Location permissions are not enabled, ignoring geo push");
                return false;
            }

            var locationManager = (LocationManager)context.GetSystemService(Context.LocationService);

            var criteria = new Criteria();
            // Passing true restricts the choice to enabled providers. With none enabled, the geo
            // push is dropped.
            var bestProvider = locationManager.GetBestProvider(criteria, true);
            if (bestProvider == null)
                return false;
            var location = locationManager.GetLastKnownLocation(bestProvider);

            if (location == null)
                return false;

            double ulat = location.Latitude;
            double ulon = location.Longitude;

            // Spherical law of cosines: the device is inside when its central angle to the point
            // is below Radius/Re, meaning cos(Radius/Re) < cos(angle). For example, Radius 10
            // gives a1 = cos(10/6371) ≈ 0.9999988, and a device exactly at the point gives a2 = 1,
            // so the check passes.
            double a1 = Math.Cos(dist / Re);
            double a2 = (Math.Sin(plat * TORADIANS) * Math.Sin(ulat * TORADIANS)) + (Math.Cos(plat * TORADIANS) * Math.Cos(ulat * TORADIANS) * Math.Cos((ulon - plon) * TORADIANS));
            return a1 < a2;
        }
    }

    /// <summary>
    /// Instance ID service that receives FCM token refreshes and stores the new token.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FcmIIDService : FirebaseInstanceIdService
    {
        const string TAG = "FcmIIDService";
        const string KEY_TAGS = "tags";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            // The stored token is what RegisterAzure reads, so the hub registration uses it the
            // next time RegisterAzure runs.
            DataPersist.SetPersistedString(StaticValues.FCMToken, refreshedToken);
        }
    }

    /// <summary>
    /// Messaging service that hands every received FCM message to HandleNotification, using the
    /// application context.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FcmService : FirebaseMessagingService
    {
        const string TAG = "FcmService";

        public override void OnMessageReceived(RemoteMessage message)
        {
            // HandleNotification is async void, so this returns before its server fetch and
            // notification posting finish.
            FcmAzure.HandleNotification(Application.Context, message);
        }
    }
}
