/*
 * Shows one stored push message, chosen by the integer "id" intent extra, and lets the user open
 * its link, share it or delete it. OnCreate loads the record from AppCore.PushLogDB, parses its
 * JSON Data into LogExtraProperties and marks it read. It then calls PopulateUI, which fills the
 * views and may start an image download; the download's completion handler scales the picture to
 * fit the screen. Whenever the stored record changes, SetRefresh sets an Ok result carrying
 * "action"="refresh" for PushLogListActivity. OnStart clears the launcher badge and sends the user
 * to DisabledAppActivity when the app is disabled.
 */
namespace GaldaLin.TouchApp.Viewer.Android {

	using System;
	using System.Net;
	using global::Android.App;
	using global::Android.Content;
	using global::Android.Graphics;
	using global::Android.Graphics.Drawables;
	using global::Android.OS;
	using global::Android.Support.V7.App;
    using global::Android.Support.V7.Widget;
    using global::Android.Views;
	using global::Android.Widget;

	using Newtonsoft.Json;
	using GaldaLin.TouchApp.PushLog;
	using ME.Leolin.Shortcutbadger;

	using AlertDialog = global::Android.Support.V7.App.AlertDialog;
	using Toolbar = global::Android.Support.V7.Widget.Toolbar;

    [Activity(ParentActivity = typeof(PushLogListActivity))]
	public class PushLogDetailsActivity : AppCompatActivity {

		private const string TAG = "PushLogDetailsActivity";

		private ImageView imgThumb;
		private PushImageDownloader _imgDownloader;
		/// <summary>
		/// Database key of the shown message; an absent extra reads as -1.
		/// </summary>
		private int id;
		private Logs data;
		/// <summary>
		/// Parsed in OnCreate from data.Data; OpenUrl reads IsExternal from it to decide where the
		/// link opens.
		/// </summary>
		private LogExtraProperties extra;

		protected override void OnCreate(Bundle bundle) {

			base.OnCreate(bundle);
			this.SetContentView(Resource.Layout.activity_push_details);

			this.id = Intent.GetIntExtra("id", -1);
			// GetIntExtra returns -1 when "id" is missing, so this check rejects both a missing id
			// and a non-positive one and closes the screen.
			if(this.id <= 0) {

				TraceLog.Error(TAG, "Log Id '{0}' was less than 0", id);
				this.Finish();
				return;
			}

			var urlButton = this.FindViewById<Button>(Resource.Id.txtUrl);

			var toolbar = this.FindViewById<Toolbar>(Resource.Id.toolbar);
			this.SetSupportActionBar(toolbar);
			this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			// Hidden until PopulateUI decides whether the message has a URL.
			urlButton.Visibility = ViewStates.Gone;

			AppCore.Analytics.SendEvent("Push", "Viewed Push", id.ToString());

			data = AppCore.PushLogDB.Get(id);
			if(data == null) {

				TraceLog.Error(TAG, "Message '{0}' Could Not Be Found in PushLogDB", id);
				Toast.MakeText(this, "Message Could Not Be Found", ToastLength.Long).Show();
				this.Finish();
                return;
			}

			extra = JsonConvert.DeserializeObject<LogExtraProperties>(data.Data);

			// The read flag is written only when it changes, and SetRefresh then tells the list to
			// reload so its unread state updates.
			if (!data.IsRead) {
				data.IsRead = true;
				AppCore.PushLogDB.Update(data);
                SetRefresh();
			}

			PopulateUI();
		}

		private async void PopulateUI() {

			// Skips filling the views when Finish has already been called.
			if (IsFinishing) {
				return;
			}

			var dateText = this.FindViewById<TextView>(Resource.Id.txtDate);
			var titleText = this.FindViewById<TextView>(Resource.Id.txtTitle);
			var messageText = this.FindViewById<TextView>(Resource.Id.txtMessage);
			var urlButton = this.FindViewById<Button>(Resource.Id.txtUrl);

			imgThumb = this.FindViewById<ImageView>(Resource.Id.message_image);

			dateText.Text = data.DateSent.ToShortDateString();
			titleText.Text = data.Title;
			messageText.Text = data.Message;

            SupportActionBar.Title = "Push Details";

			urlButton.Click += OpenUrl;
			if(string.IsNullOrEmpty(data.Url)) {

				urlButton.Visibility = ViewStates.Gone;
			} else {

				urlButton.Visibility = ViewStates.Visible;
				urlButton.Text = data.Url;
			}

			var extra = JsonConvert.DeserializeObject<LogExtraProperties>(data.Data);

			Uri imageUri;
			// Only an absolute URI is downloaded; a missing or relative MediaImage leaves the
			// image view untouched.
			if (extra.MediaImage != null && Uri.TryCreate(extra.MediaImage, UriKind.Absolute, out imageUri)) {
				DownloadImage(imageUri);
			}
		}

		private void DownloadImage (Uri imageUri) {
			// The download runs asynchronously, and the WebClient is disposed in the completion
			// handler.
			var webClient = new WebClient();
			webClient.DownloadDataCompleted += ResizeDownloadedImage;
			webClient.DownloadDataAsync(imageUri);
		}

		private void ResizeDownloadedImage(object s, DownloadDataCompletedEventArgs t) {
			(s as WebClient)?.Dispose();

			if(t == null)
				return;

			// Reading Result throws when the download failed or was cancelled, so this probe
			// returns before any decoding.
			try {
				var res = t.Result;
			} catch(Exception ) {
				// Image may not be available at given URI
				return;
            }

			byte[] data = t.Result;

			Drawable drawable = new BitmapDrawable(Resources, BitmapFactory.DecodeByteArray(data, 0, data.Length));

			int height = drawable.IntrinsicHeight;
			int width = drawable.IntrinsicWidth;

			// A zero dimension means nothing usable was decoded, so the image view is left as it
			// is.
			if(height == 0 || width == 0)
				return;

			// The image may take at most 55% of the screen height and 90% of its width.
			double maxHeight = this.Resources.DisplayMetrics.HeightPixels * 0.55;
			double maxWidth = this.Resources.DisplayMetrics.WidthPixels * 0.9;

			// Images within both limits skip scaling and are shown at their decoded size.
			if (height > maxHeight || width > maxWidth) {

				double heightRatio = height / maxHeight;
				double widthRatio = width / maxWidth;

				double newWidth;
				double newHeight;

				// The side that overshoots its limit by more is clamped, and the other side keeps
				// the aspect ratio. For example, a 1080x1920 screen gives maxWidth 972 and
				// maxHeight 1056. A 2000x1000 image then has widthRatio about 2.06 and heightRatio
				// about 0.95, so its width becomes 972 and its height 1000/2000*972 = 486.
				if (heightRatio > widthRatio) {
					newHeight = maxHeight;
					newWidth = ((float)width / height) * newHeight;
				} else {
					newWidth = maxWidth;
					newHeight = ((float)height / width) * newWidth;
				}

				Bitmap resized = Bitmap.CreateScaledBitmap(((BitmapDrawable)drawable).Bitmap, (int)newWidth, (int)newHeight, false);
				drawable = new BitmapDrawable(Resources, resized);
			}

			imgThumb.SetImageDrawable(drawable);
		}

		/// <summary>
		/// PushLogListActivity reads this result intent when this screen returns; it is set after
		/// marking the message read and after a delete.
		/// </summary>
		public void SetRefresh() {

            var i = new Intent(this, typeof(PushLogListActivity));
            i.PutExtra("action", "refresh");
            SetResult(Result.Ok, i);
		}

        public override bool OnCreateOptionsMenu(IMenu menu) {

			this.MenuInflater.Inflate(Resource.Menu.push_log_details, menu);
			return base.OnCreateOptionsMenu(menu);
		}

        public override bool OnOptionsItemSelected(IMenuItem item) {
            if (item?.ItemId == Resource.Id.menuitem_share) {
                AppCore.Analytics.SendEvent("Push", "Shared Push", id.ToString());
                string shareString;
                var message = AppCore.ShareContent;
                string cutMessage;

                // A message over 20 characters is cut to its first 20 plus "...", so a
                // 25-character message becomes 23 characters; an empty one becomes a single space.
                if (!string.IsNullOrEmpty (data.Message)) {
                    if (data.Message.Length > 20) {
                        cutMessage = data.Message.Substring(0, 20);
                        cutMessage += "...";
                    } else {
                        cutMessage = data.Message;
                    }
                } else {
                    cutMessage = " ";
                }
                
                // A null Url leaves out the link line; AppCore.ShareContent comes last in both
                // formats.
                if(data.Url == null) {
                    shareString = string.Format("{0} - {1}\n{2}", data.Title, cutMessage, message);
                } else {
                    shareString = string.Format("{0} - {1}\n{2}\n\n{3}", data.Title, cutMessage, data.Url, message);
                }

                Intent sharingIntent = new Intent(Intent.ActionSend);
                sharingIntent.SetType("text/plain");
                sharingIntent.PutExtra(Intent.ExtraText, shareString);
                this.StartActivity(Intent.CreateChooser(sharingIntent, "Share Message"));
            }

			if(item?.ItemId == Resource.Id.menuitem_delete) {
				new AlertDialog.Builder(this)
					.SetMessage("Are you sure you want to delete the message?")
					.SetPositiveButton(global::Android.Resource.String.Yes, (s, e) => {
                        // The delete waits for the Yes button, then MarkDeleted gets the id, the
                        // list is told to refresh and this screen closes.
                        if (AppCore.PushLogDB == null) return;
                        AppCore.Analytics.SendEvent("Push", "Deleted Push", id.ToString());
						AppCore.PushLogDB.MarkDeleted(this.id);
					
						SetRefresh();
						this.Finish();
                     })
					.SetNegativeButton(global::Android.Resource.String.No, (s, e) => { })
					.Show();
			}

			return base.OnOptionsItemSelected(item);
		}

		protected override void OnStart() {
			base.OnStart();
            AppCore.Analytics.SendScreenView("Push");

            // Viewing any message clears the unread badge count on the launcher icon.
            ShortcutBadger.RemoveCount(this);

            // Runs on every start, so a disabled app is also caught when the user returns to this
            // screen.
            this.HandleDisabled();
		}

		public void OpenUrl(object sender, EventArgs e) {

			if(data == null)
				return;

			var link = data.Url;
			if(string.IsNullOrWhiteSpace (link)) {

				TraceLog.Error(TAG, "Url is invalid for push log id:{0}", id);
                Toast.MakeText(this, "Error with link", ToastLength.Short).Show();
                return;
			}

            AppCore.Analytics.SendEvent("Push", "URL", id.ToString());

            if (!link.Contains(":")) {
				link = "http://" + link;
			}

			// Links flagged IsExternal go to whichever app handles ACTION_VIEW; all others open
			// inside MainActivity.
			if (extra?.IsExternal == true) {

				var uri = global::Android.Net.Uri.Parse(link);
				var intent = new Intent(Intent.ActionView, uri);
				try {

					StartActivity(intent);
				} catch(ActivityNotFoundException) {

					Toast.MakeText(this, "No Activity found to handle link", ToastLength.Long).Show();
					TraceLog.Warn(TAG, "Unable to find an activity to view:{0}", uri);
                }
			} else {

				// MainActivity receives the link in the "url" extra, and this screen finishes
				// after starting it.
				var intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("url", link);

                // if MainActivity is already running should bring it to the front
                intent.AddFlags(ActivityFlags.ClearTop);
                this.StartActivity(intent);

				this.Finish();
			}
		}

        /// <summary>
        /// When the app is disabled, this starts DisabledAppActivity, sets a Canceled result,
        /// finishes and returns true; otherwise it returns false. NoUserAction suppresses the
        /// user-leave hint for this screen.
        /// </summary>
        private bool HandleDisabled() {
            
            if (AppCore.IsDisabled) {

                Intent intent = new Intent(this, typeof(DisabledAppActivity));
                intent.AddFlags(ActivityFlags.NoUserAction);

                this.StartActivity(intent);
                SetResult(Result.Canceled);
                this.Finish();

                return true;
            }

            return false;
        }

    }
}
