/*
 * Lets the user pick an image from the gallery or take one with the camera, previews it, and then
 * emails or shares it. OnCreate reads a camera action URL from the "url" intent extra to get the
 * recipient, prompt, subject and message. Camera and gallery requests go out through
 * StartActivityForResult and come back in OnActivityResult, which sets CapturedImageURI and loads
 * a downscaled preview; the camera path first needs write-storage permission. The photo file and
 * chosen URI are saved and restored with instance state, and the send and share menu items act
 * only once an image is loaded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GaldaLin.TouchApp.Footer;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// Rotation, keyboard and screen-size changes don't recreate the activity, so its fields
	/// survive them; up navigation returns to MainActivity.
	/// </summary>
	[Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize, ParentActivity = typeof(MainActivity))]
	public class PhotoPreviewActivity : AppCompatActivity
	{
		private const string TAG = "PhotoPreviewActivity";

		#region constants and variables
		const int FILECHOOSER_RESULTCODE_API_16 = 1;
		const int FILECHOOSER_RESULTCODE_API_21 = 2;
		const int GALLERY_RESULTCODE = 5;
		const int TAKEPHOTO_RESULTCODE = 6;
		const int PERMISSION_REQUESTCODE_WRITE_EXTERNAL_CAMERA = 1;
		const string BUNDLESTATE_CAPTUREDURI = "filename";
		const string BUNDLESTATE_CAMERA_FILE_URI = "camera_file";
		/// <summary>
		/// Image to preview, send and share; set from the camera file or the gallery result, or
		/// restored from saved state.
		/// </summary>
		global::Android.Net.Uri CapturedImageURI;

		/// <summary>
		/// Gates the send and share menu items; set to true just before the preview starts loading.
		/// </summary>
		bool IsimageLoaded;
		/// <summary>
		/// File handed to the camera as its output; OnActivityResult turns it into CapturedImageURI
		/// on success and clears it on cancel.
		/// </summary>
		Java.IO.File file = null;
		Button btnCam;
		Button btnGal;
		global::Android.Support.V7.Widget.Toolbar _toolBar;
		#endregion

		#region custom instance properties

		// Custom properties for layout access
		private ImageView Thumbnail { get => FindViewById<ImageView>(Resource.Id.photo_preview_image); }

		#endregion

		#region activity event methods

		protected override void OnCreate(Bundle savedInstanceState)
		{
			StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());

			base.OnCreate(savedInstanceState);

			// Setup the interface.
			SetContentView(Resource.Layout.Viewer_PhotoPreview);
			// The preview stays hidden until an image has been chosen.
			Thumbnail.Visibility = ViewStates.Gone;
			btnCam = FindViewById<Button>(Resource.Id.camera);
			btnGal = FindViewById<Button>(Resource.Id.gallery);

			// Setup the actiobar.
			_toolBar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.app_bar);
			SetSupportActionBar(_toolBar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.Title = String.Empty;

			// Setup some things...
			var btnSend = FindViewById<Button>(Resource.Id.ButtonSend);
			btnCam.Click += OpenCamera;
			btnGal.Click += OpenGallery;

			// InitializeViewText fills Email, Prompt, Subject and Message, so it must run before
			// the prompt text is set below.
			IncomingUrl = Intent.GetStringExtra("url");
			InitializeViewText(IncomingUrl);

			FindViewById<TextView>(Resource.Id.tvPreviewPrompt).Text = Prompt;
		}

		public override bool OnCreateOptionsMenu(global::Android.Views.IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.camera_fragment_menu, menu);
			return base.OnCreateOptionsMenu(menu);
		}
		public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
		{
			// Without a loaded image, send and share only show a toast, since CapturedImageURI
			// would have nothing to attach.
			if (IsimageLoaded)
			{
				if (item?.ItemId == Resource.Id.ButtonSend)
				{
					// Called with null arguments because these handlers are driven from the menu
					// here, not from a click event.
					SendThis(null, null);
				}
				else if (item?.ItemId == Resource.Id.ButtonShare)
				{
					ShareThis(null, null);
				}
			}
			else if (item?.ItemId == Resource.Id.ButtonSend || item?.ItemId == Resource.Id.ButtonShare)
			{
				Toast.MakeText(this, "Please select an image", ToastLength.Short).Show();
			}
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			file = null;
			CapturedImageURI = null;
			btnCam = null;
			btnGal = null;
		}

		protected override void OnStart()
		{
			base.OnStart();
			AppCore.Analytics.SendScreenView("Camera");
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			// Both values are stored as strings so OnRestoreInstanceState can rebuild the URI and
			// the File.
			if (CapturedImageURI != null)
				outState.PutString(BUNDLESTATE_CAPTUREDURI, CapturedImageURI.ToString());
			if (file != null)
				outState.PutString(BUNDLESTATE_CAMERA_FILE_URI, file.AbsolutePath);
		}

		protected override async void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);

			// Reinflate filepath
			var filepath = savedInstanceState.GetString(BUNDLESTATE_CAMERA_FILE_URI, null);
			// Restored so that a camera result arriving after recreation still knows which file
			// the photo was written to.
			if (filepath != null)
			{
				file = new Java.IO.File(filepath);
			}

			// Reinflate image
			if (savedInstanceState.ContainsKey(BUNDLESTATE_CAPTUREDURI) && !string.IsNullOrEmpty(savedInstanceState.GetString(BUNDLESTATE_CAPTUREDURI)))
			{
				// Repeats the steps taken after a fresh result: hide the pick buttons, show the
				// thumbnail, mark the image loaded and decode it again.
				CapturedImageURI = global::Android.Net.Uri.Parse(savedInstanceState.GetString(BUNDLESTATE_CAPTUREDURI));
				FindViewById(Resource.Id.photo_preview_button_group).Visibility = ViewStates.Gone;
				Thumbnail.Visibility = ViewStates.Visible;
				IsimageLoaded = true;
				await LoadImageAsync(CapturedImageURI);
			}
		}

		protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// A result that arrives while the activity is finishing is dropped, as its views may
			// be gone.
			if (IsFinishing) // Sanity check: activity for this might've been destroyed?
				return;

			var processImage = false;

			switch (requestCode)
			{
				case TAKEPHOTO_RESULTCODE:
					switch (resultCode)
					{
						case Result.Ok:
							// The camera writes into the file given as ExtraOutput, so the URI
							// comes from that file and not from data.
							CapturedImageURI = global::Android.Net.Uri.FromFile(file);
							processImage = true;
							break;
						case Result.Canceled:
							file = null;
							break;
					}
					break;
				case GALLERY_RESULTCODE:
					// The gallery's URI comes back in data.Data, so a null data is ignored;
					// unknown request codes leave processImage false.
					if (data != null)
						switch (resultCode)
						{
							case Result.Ok:
								CapturedImageURI = data.Data;
								processImage = true;
								break;
							case Result.Canceled:
								break;
						}
					break;
			}

			// Display the image without triggering a memory overload.
			if (processImage)
			{
				Thumbnail.Visibility = ViewStates.Visible;
				IsimageLoaded = true;
				FindViewById(Resource.Id.photo_preview_button_group).Visibility = ViewStates.Gone;
				await LoadImageAsync(CapturedImageURI);
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
		{
			switch (requestCode)
			{
				case PERMISSION_REQUESTCODE_WRITE_EXTERNAL_CAMERA:
					// An empty grantResults means the request was interrupted and is handled as a
					// denial.
					if (grantResults.Length > 0 && grantResults[0] == global::Android.Content.PM.Permission.Granted)
					{
						TraceLog.Debug(TAG, "WriteExternal permission granted");
						PerformCameraAction();
					}
					else
						TraceLog.Debug(TAG, "WriteExternal permission denied");

					break;
				default:
					TraceLog.Info(TAG, "Ignoring unknown permision request code: {0}", requestCode);
					break;
			}
		}

		#endregion

		#region utility methods

		// Loads the image into the view as an async task.
		private async Task LoadImageAsync(global::Android.Net.Uri uri)
		{
			// Half the screen size is the target, so a 1080x1920 screen gives a 540x960 bound.
			int ScreenWidth = Resources.DisplayMetrics.WidthPixels / 2;
			int ScreenHeight = Resources.DisplayMetrics.HeightPixels / 2;

			// The first pass reads only the width and height, without allocating pixels.
			var options = new BitmapFactory.Options { InJustDecodeBounds = true };
			TraceLog.Verbose(TAG, "Fetching image dimensions");
			// The stream is opened again for the second pass because the first decode has consumed
			// it.
			using (var imgStream = this.ContentResolver.OpenInputStream(uri))
				await BitmapFactory.DecodeStreamAsync(imgStream, null, options);
			if (IsFinishing) // Sanity check: This could happen in theory.
				return;

			var photoW = options.OutWidth;
			var photoH = options.OutHeight;

			var sampleSize = 1;
			if (photoH > ScreenHeight || photoW > ScreenWidth)
			{
				// The ratio is taken on the longer side: a 4000x3000 photo against 540x960 gives
				// 4000/540 = 7 by integer division, which BitmapFactory rounds down to a power of
				// two, 4.
				sampleSize = photoW > photoH ? photoW / ScreenWidth : photoH / ScreenHeight;
			}

			options.InJustDecodeBounds = false; // Go back to full dimensions on actual decode.
			options.InSampleSize = sampleSize; // Scale down by sampling.
			TraceLog.Verbose(TAG, "Image dimensions retrieved, sampling at {0}x smaller", sampleSize);

			// Process the uri and fill into the file display imageview.
			using (var imgStream = this.ContentResolver.OpenInputStream(uri))
				using (var bitmap = await BitmapFactory.DecodeStreamAsync(imgStream, null, options))
			{
				// The second decode can also finish after the activity starts finishing, so the
				// check is repeated before the view is touched.
				if (IsFinishing) // Sanity check: This could happen in theory.
					return;

				Thumbnail.SetImageBitmap(bitmap);
			}
		}

		private void SendThis(object sender, EventArgs e)
		{
			// Send the message/image to email to be processed by the server.
			AppCore.Analytics.SendEvent("Camera", "Send");
			var emailIntent = new Intent(Intent.ActionSend);
			// ExtraEmail takes an array of addresses, even for a single recipient.
			emailIntent.PutExtra(Intent.ExtraEmail, new string[] { Email });
			emailIntent.PutExtra(Intent.ExtraSubject, Subject);
			emailIntent.PutExtra(Intent.ExtraText, Message);
			emailIntent.PutExtra(Intent.ExtraStream, CapturedImageURI);
			// The message/rfc822 type narrows the chooser to apps that handle mail.
			emailIntent.SetType("message/rfc822");
			StartActivity(Intent.CreateChooser(emailIntent, "Send mail"));
		}

		private void ShareThis(object sender, EventArgs e)
		{
			AppCore.Analytics.SendEvent("Camera", "Share");

			var shareIntent = new Intent(Intent.ActionSend);
			shareIntent.SetType("image/*");
			shareIntent.PutExtra(Intent.ExtraStream, CapturedImageURI);
			StartActivity(Intent.CreateChooser(shareIntent, "Share Photo"));
		}

		private void OpenCamera(object sender, EventArgs e)
		{
			AppCore.Analytics.SendEvent("Camera", "Camera");

			// The photo is written to public external storage, so the camera starts only with
			// write permission; otherwise the request goes through the dialog and
			// OnRequestPermissionsResult.
			if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) == global::Android.Content.PM.Permission.Granted)
			{
				PerformCameraAction();
			}
			else
			{
				// The dialog can't be cancelled and offers only OK, so dismissing it always
				// triggers the permission request.
				new global::Android.Support.V7.App.AlertDialog.Builder(this)
					.SetTitle("File Permission")
					.SetMessage("Camera functionality requires permission to write to external storage.")
					.SetPositiveButton(global::Android.Resource.String.Ok, (s, ev) => { ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.WriteExternalStorage }, PERMISSION_REQUESTCODE_WRITE_EXTERNAL_CAMERA); })
					.SetCancelable(false)
					.Show();
			}
		}

		private void PerformCameraAction()
		{
			// Wrapping this in a function improves clarity in the event permissions have to be checked.
			if (IsFinishing) // Should not occur
				return;

			//---use intent to invoke photo camera----
			var intent = new Intent(MediaStore.ActionImageCapture);
			// Photos go into a subfolder of the public Pictures directory, created on first use.
			Java.IO.File fileDirectory = new Java.IO.File(global::Android.OS.Environment.GetExternalStoragePublicDirectory(
				global::Android.OS.Environment.DirectoryPictures), "MyAppCamera");
			if (!fileDirectory.Exists())
			{
				fileDirectory.Mkdirs(); // Create directory if it doesn't exist.
			}
			// The Guid gives each capture a unique file name, so earlier photos are never
			// overwritten.
			file = new Java.IO.File(fileDirectory, String.Format("MyAppPhoto_{0}.jpg", System.Guid.NewGuid()));
			intent.PutExtra(MediaStore.ExtraOutput, global::Android.Net.Uri.FromFile(file));
			StartActivityForResult(intent, TAKEPHOTO_RESULTCODE);
		}

		private void OpenGallery(object sender, EventArgs e)
		{
			AppCore.Analytics.SendEvent("Camera", "Gallery");

			var imageIntent = new Intent();
			imageIntent.SetType("image/*");
			imageIntent.SetAction(Intent.ActionGetContent);
			StartActivityForResult(
				Intent.CreateChooser(imageIntent, "Select Picture"), GALLERY_RESULTCODE);
		}
		#endregion

		// Sets up all intial UI text strings from url.
		protected void InitializeViewText(string url)
		{
			// Each check returns early, leaving the remaining fields at their empty-string
			// defaults.
			if (!FooterNativeUri.IsNativeUri(url))
			{
				TraceLog.Warn(TAG, "Could not parse camera url: {0}", url);
				return;
			}

			var fUri = FooterNativeUri.Parse(url);
			if (fUri.Action != "camera")
			{
				TraceLog.Warn(TAG, "Url is not for a camera action: {0}", url);
				return;
			}

			Email = fUri.QueryValues.GetValue("email");
			// Email is assigned before this check, so a blank value stays in the field and prompt,
			// subject and message are not read.
			if (string.IsNullOrWhiteSpace(Email)) // Email must be specified.
			{
				TraceLog.Warn(TAG, "No email specified for camera action");
				return;
			}

			Prompt = fUri.QueryValues.GetValue("prompt");
			Subject = fUri.QueryValues.GetValue("subject");
			Message = fUri.QueryValues.GetValue("message");
		}

		/// <summary>
		/// Empty-string defaults keep these values non-null when InitializeViewText returns early.
		/// </summary>
		private string IncomingUrl = "";
		private string Prompt = "";
		private string Email = "";
		private string Subject = "";
		private string Message = "";
	}
}
