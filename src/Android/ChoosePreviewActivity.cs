/*
 * Lets a user enter an email and app id, checks them against the server and sets the app up as a
 * preview before handing off to MainActivity. Submitting runs SetupPreviewer in order: fetch the
 * app info and view through AppInfoCache, download the splash image, clear the cache, then save
 * the info as a Preview build. The Demo button skips all of this and opens FeaturesActivity. The
 * email and app id are kept in default shared preferences, but only after a setup succeeds.
 * SubmitPressed creates the shared progress dialog before SetupPreviewer runs, because
 * SetupPreviewer writes its step messages into it.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Web.Services.Protocols;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Net.Http;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;

using GaldaLin.TouchApp.Viewer.Android.Webservice;
using GaldaLin.TouchApp.Viewer.Android.Push;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// SingleTop means that relaunching this activity while it is on top reaches OnNewIntent
	/// instead of creating a second instance.
	/// </summary>
	[Activity (Icon = "@drawable/icon", LaunchMode=LaunchMode.SingleTop)]
	public class ChoosePreviewActivity : Activity
	{
		/// <summary>
		/// TAG is passed to every TraceLog call in this class.
		/// </summary>
		const string TAG = "ChoosePreview";
		/// <summary>
		/// Both preference keys are written by SavePrefillData and read back by PrefillData.
		/// </summary>
		const string PREF_KEY_EMAIL = "KEY_PREVIEW_EMAIL";
		const string PREF_KEY_APPID = "KEY_PREVIEW_APPID";

		Button btnPreview;
		Button btnDemo;
		EditText txtEmail;
		EditText txtAppId;
		TextView lblStatus;
		ProgressBar progressBar;
		/// <summary>
		/// Created anew for each submit and nulled after it is dismissed, so it is only non-null
		/// while a SetupPreviewer call is in flight.
		/// </summary>
		ProgressDialog progress;

        /// <summary>
        /// The registration is awaited before any view lookup, so click handlers are attached and
        /// the fields are prefilled only after it completes.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ChoosePreview);

            await FcmAzure.RegisterAzureAsync(this);

			btnPreview = FindViewById<Button>(Resource.Id.btnPreview);
			btnDemo = FindViewById<Button>(Resource.Id.btnDemo);

			txtEmail = FindViewById<EditText>(Resource.Id.txtEmail);
			txtAppId = FindViewById<EditText>(Resource.Id.txtAppId);

			lblStatus = FindViewById<TextView> (Resource.Id.lblStatus);
			progressBar = FindViewById<ProgressBar> (Resource.Id.progressBar);
			// Stays hidden here, and SetUIEnabled hides it again whichever way it is toggled.
			progressBar.Visibility = ViewStates.Gone;

			btnPreview.Click += SubmitPressed;
			btnDemo.Click += DemoPressed;

			PrefillData ();
		}

		/// <summary>
		/// After these fields are nulled, the btnPreview check in SetUIEnabled turns later UI
		/// toggles into no-ops.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			btnPreview = null;
			btnDemo = null;
			txtEmail = null;
			txtAppId = null;
			progressBar = null;
		}

		protected override void OnStart()
		{
			base.OnStart ();
			AppCore.Analytics.SendScreenView ("Choose Preview");
		}

		/// <summary>
		/// Only btnPreview is checked, since OnCreate sets all these fields and OnDestroy clears
		/// them together.
		/// </summary>
		void SetUIEnabled(bool enable)
		{
			if (btnPreview != null) {
				btnPreview.Enabled = enable;
				btnDemo.Enabled = enable;
				txtEmail.Enabled = enable;
				txtAppId.Enabled = enable;
				progressBar.Visibility = ViewStates.Gone;
			}
		}

        /// <summary>
        /// Apply writes the edit to disk in the background and does not wait for the write.
        /// </summary>
        void SavePrefillData(string email, string appid)
        {
            ISharedPreferencesEditor prefsEdit = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            prefsEdit.PutString(PREF_KEY_EMAIL, email);
            prefsEdit.PutString(PREF_KEY_APPID, appid);
            prefsEdit.Apply();
        }

        /// <summary>
        /// A missing key gives an empty string, so the first launch shows blank fields.
        /// </summary>
        void PrefillData()
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);

            txtEmail.Text = prefs.GetString(PREF_KEY_EMAIL, "");
            txtAppId.Text = prefs.GetString(PREF_KEY_APPID, "");
        }

		/// <summary>
		/// Calls to this method are removed at compile time unless the DEEPLINK symbol is defined.
		/// </summary>
		[Conditional("DEEPLINK")]
		void LoadDeepLink(Intent intent)
		{
		}

		/// <summary>
		/// Reached when the activity is relaunched while on top; it only passes the intent to the
		/// base class.
		/// </summary>
		protected override void OnNewIntent (Intent intent)
		{
			base.OnNewIntent (intent);
		}

		/// <summary>
		/// Needs no email or app id and leaves the saved preferences as they are.
		/// </summary>
		void DemoPressed(object sender, EventArgs evArgs)
		{
			AppCore.Analytics.SendEvent ("Choose Preview", "Demo");
			var intent = new Intent (this, typeof(FeaturesActivity));
			this.StartActivity (intent);
		}

		/// <summary>
		/// Only one field error is shown per press: if both fields are blank, just the email error
		/// appears because of the else-if.
		/// </summary>
		async void SubmitPressed(object sender, EventArgs evArgs)
		{
			string email = txtEmail.Text.Trim ();
			string appid = txtAppId.Text.Trim ();

			bool doContinue = true;

			if (string.IsNullOrWhiteSpace (email)) {
				txtEmail.SetError ("Email is required", null);
				doContinue = false;
			}
			else if (string.IsNullOrWhiteSpace (appid)) {
				txtAppId.SetError ("AppId is required", null);
				doContinue = false;
			}

			if (doContinue == false) {
				return;
			}

			// Not cancelable so the user cannot dismiss it mid-setup; it has to exist before
			// SetupPreviewer calls SetMessage on it.
			progress = new ProgressDialog (this);
			progress.SetCancelable (false);
			progress.SetProgressStyle (ProgressDialogStyle.Spinner);
			progress.Show ();

            AppCore.Analytics.SendEvent ("Choose Preview", "Submit", appid);

            // Disables the inputs during the await so the same values cannot be submitted twice.
            SetUIEnabled(false);

            bool result = await SetupPreviewer(email, appid);
           
            // Dismissed on success and failure alike; on failure, lblStatus already holds the
            // message SetupPreviewer set.
            progress.Dismiss();
            progress = null;

            SetUIEnabled(true);

            if (result == true)
            {
                var manager = GetSystemService (Context.NotificationService) as NotificationManager;

                //clear any existing notifications
                manager.CancelAll ();

                AppCore.PushLogDB.ResetRefreshTimeout();

                // Saved only after success, so the prefilled values are always the last pair that
                // worked.
                SavePrefillData(email, appid);
			    lblStatus.Text = "";

			    // For multi-tenant apps, the non-cancelable dialog means its OK button is the only
			    // way on to MainActivity.
			    if (AppCore.CurrentAppInfo.IsMultiTenant)
			    {
				    new global::Android.App.AlertDialog.Builder (this)
					    .SetMessage ("Full Multitenant support is not yet available, Contact Support")
					    .SetTitle ("Master App Only")
					    .SetIcon (global::Android.Resource.Drawable.IcDialogAlert)
					    .SetPositiveButton (global::Android.Resource.String.Ok, (s, e) => LaunchMainActivity ())
					    .SetCancelable (false)
					    .Show ();
			    }
			    else
			    {
				    LaunchMainActivity ();
			    }
            }
		}

        /// <summary>
        /// ClearTask with NewTask makes MainActivity the root of a fresh task, so Back cannot
        /// return to this screen.
        /// </summary>
        void LaunchMainActivity()
        {
			var intent = new Intent (this, typeof(MainActivity));
            intent.AddFlags (ActivityFlags.ClearTask | ActivityFlags.NewTask);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Returns false after setting lblStatus on any failure, and true only after the app info
        /// is saved as a Preview build.
        /// </summary>
        async Task<bool> SetupPreviewer(string email, string appid)
        {
            progress.SetMessage("Fetching App Information..");

            AppInfo info;
            ApplicationView appView;

            try
            {
                // A null result is read as a wrong email/app id pair, not as a network failure.
                info = await AppInfoCache.GetAppInfoAsync(email, appid);

                if (info == null)
                {
                    AppCore.Analytics.SendEvent("Choose Preview", "Submit", "Invalid Email And/Or App Id");
                    txtEmail.SetError("Invalid Email and/or App Id", null);
                    txtAppId.SetError("Invalid Email and/or App Id", null);
                    lblStatus.Text = string.Empty;

                    return false;
                }
                
                if (info.CanPreview == false)
                {
                    lblStatus.Text = "This app has been disabled. Please contact support for further information.";
                    return false;
                }

                appView = await AppInfoCache.GetAppViewAsync(email, appid);
            }
            catch (AggregateException ae)
            {
                // Inner exceptions that are SoapException or WebException are treated as expected
                // and not logged one by one; only the others are logged as unhandled.
                lblStatus.Text = "Error getting information, check Email and AppId info, as well as your connection";

                TraceLog.Error(TAG, "ERROR Fetching App Info");
                foreach (Exception ex in ae.Flatten().InnerExceptions)
                {
                    if ((ex is SoapException) == false && (ex is WebException) == false) {
                        TraceLog.Error(TAG, "Fetch App Info - UNHANDLED {0} {1}", ex.GetType().Name, ex.Message);
                    }
                }

                return false;
            }
            catch (SoapException sex)
            {
				AppCore.Analytics.SendError (string.Format ("Soap Exception from app, screen - {0} - {1}", appid, "Choose Preview"));

                lblStatus.Text = "Error getting information, check your connection";
                TraceLog.Error(TAG, "{0} Getting app information - {1}", sex.GetType().Name, sex.Message);

                return false;
            }
            catch (WebException wex)
            {
				AppCore.Analytics.SendError (string.Format ("Web Exception from app, screen - {0} - {1}", appid, "Choose Preview"));

                lblStatus.Text = "Error getting information, check Email and AppId info, as well as your connection";
                TraceLog.Error(TAG, "{0} Getting app information - {1}", wex.GetType().Name, wex.Message);
                return false;
            }
            catch (Exception ex)
            {
				AppCore.Analytics.SendError (string.Format ("{0} - {1} - {2}", appid, "Choose Preview", "Submit"), true);

                TraceLog.Error(TAG, "ERROR fetching App Info - {0} - {1}", ex.GetType().Name, ex.Message);
                lblStatus.Text = "An unknown error occurred getting the information";
                return false;
            }

            // Every catch above returns, so reaching here means the try finished and appView was
            // assigned, though it may still be null.
            if (appView == null) {
                lblStatus.Text = "Invalid Application info specified";
                return false;
            }

            progress.SetMessage("Downloading files..");

            // This source is cancelled only by the AggregateException handler below.
            using (var cancelSource = new CancellationTokenSource())
            {
                if (progressBar != null)
                {
                    progressBar.Progress = 0;
                    progressBar.Visibility = ViewStates.Gone;
                }

                try
                {
                    // DownloadSpashImage returns null for most failures, so a missing splash image
                    // does not stop setup and SplashImgName becomes null.
                    Task<string> splashImageTask = DownloadSpashImage(appView.Properties.AndroidProperties.ImageSplash, cancelSource.Token);

                    info.MemberEmail = email;
                    // A non-numeric app id such as "12a" throws here and ends up in the final
                    // catch, which shows the connection message.
                    info.AppId = Int32.Parse(appid);
                    info.SplashImgName = await (splashImageTask);

                    // The cache is cleared only after the splash image is on disk, so a failed
                    // download leaves the existing cache as it was.
                    Cache.Instance.ClearTemp();
                    Cache.Instance.Clear();
                    Cache.Instance.UpdateAssetsFile();
                }
                catch (OperationCanceledException)
                {
                    lblStatus.Text = "Download was cancelled";
                    return false;
                }
                catch (AggregateException ae)
                {
                    // likely all the same type of error, but loop anyway
                    cancelSource.Cancel();

                    bool hasErrorSet = false;
                    foreach (Exception ex in ae.Flatten().InnerExceptions)
                    {
                        if (ex is WebException)
                        {
                            var response = ((WebException)ex).Response;

                            // if response is null, assume local call
                            if (response != null)
                            {
                                if (response is HttpWebResponse)
                                {
                                    HttpWebResponse httpResponse = response as HttpWebResponse;
                                    TraceLog.Error(TAG, "HTTP ERROR {0:D} ({1}) downloading: {2}", httpResponse.StatusCode, httpResponse.StatusDescription, httpResponse.ResponseUri);
                                }
                                else
                                {
                                    TraceLog.Error(TAG, "ERROR downloading: {0}", response.ResponseUri);
                                }
                            }

                            if (! hasErrorSet)
                            {
                                hasErrorSet = true;
                                lblStatus.Text = "Error downloading file(s): " + ex.Message;
                            }
                        }
                        else if (ex is IOException)
                        {
                            if (! hasErrorSet)
                            {
                                hasErrorSet = true;
                                lblStatus.Text = "Error writing file(s): " + ex.Message;
                            }
                        }
                        else if (ex is OperationCanceledException)
                        {
                            // Cancellation leaves hasErrorSet false, so a later WebException in
                            // the same batch replaces "Download cancelled" with its own message.
                            if (! hasErrorSet)
                            {
                                lblStatus.Text = "Download cancelled";
                            }
                        }
                        else
                        {
                            TraceLog.Error(TAG, "Unknown Exception when downloading files: {0} {1}", ex.GetType().Name, ex.Message);
                            if (! hasErrorSet)
                            {
                                hasErrorSet = true;
                                lblStatus.Text = "Error(s) downloading: " + ex.GetType().Name + " " + ex.Message;
                            }
                        }
                    }

                    return false;
                }
                catch (WebException ex)
                {
                    lblStatus.Text = "Error downloading files, check your connection";
                    TraceLog.Error(TAG, "{0} while downloading files for app ({1}): {2}", ex.GetType().Name, appid, ex.Message);
                    return false;
                }
                catch (SoapException sex)
                {
                    lblStatus.Text = "Error downloading files, check your connection";
                    TraceLog.Error(TAG, "{0} while downloading files for app ({1}): {2}", sex.GetType().Name, appid, sex.Message);
                    return false;
                }                
                catch (Exception ex)
                {
                    lblStatus.Text = "Error downloading files, check your connection";
                    TraceLog.Error(TAG, "UNEXPECTED - {0} while downloading files for app ({1}): {2}", ex.GetType().Name, appid, ex.Message);
                    return false;
                }                
            }

            // Marked as Preview here, after every failure path has returned, so only a complete
            // setup is saved with this build type.
            info.Build = AppInfo.BuildType.Preview;

			AppCore.Analytics.SetAppId (appid);
			
            await AppCore.SaveAppInfo(info);
            
            lblStatus.Text = "Finished";

			// Cleared after the new app info is saved, so push log entries from the previous app
			// do not carry over.
			AppCore.PushLogDB.DeleteAll ();

			//save tags - required for preview purposes
			Task.Run (() => FcmAzure.RegisterAzureAsync (this, new[] { "appId_" + appid }))
				.ContinueWith ((t) => TraceLog.Error (TAG, "Exception registering preview app tags with Azure\n{0}", t.Exception.GetBaseException ()), 
				               TaskContinuationOptions.OnlyOnFaulted);
	
			return true;
        }

        /// <summary>
        /// Returns the local file path, or null when the URL is missing or invalid or the download
        /// fails with a web or IO error; the default token is never cancelled.
        /// </summary>
        async Task<string> DownloadSpashImage(string splashUrlstr, CancellationToken cancelToken = new CancellationToken())
        {
            if (String.IsNullOrWhiteSpace(splashUrlstr))
            {
                TraceLog.Warn(TAG, "No Splash Image Url specified by app to download");
                return null;
            }

            Uri splashUrl;

            // Relative URLs such as "images/splash.png" are rejected because UriKind.Absolute is
            // required.
            if (Uri.TryCreate(splashUrlstr, UriKind.Absolute, out splashUrl) == false)
            {
                TraceLog.Error(TAG, "Invalid or relative Url specified for Splash Image: {0}", splashUrlstr);
                return null;
            }

            // This check sits outside the try, so a cancellation here goes straight to the caller
            // without being logged.
            cancelToken.ThrowIfCancellationRequested();

			try
			{
				HttpWebRequest req = HttpWebRequest.CreateHttp(splashUrl);

				// A fixed file name, so each preview setup writes to the same splash.png.
				string localFile = Path.Combine(AppCore.DataPath, "splash.png");

				// ConfigureAwait(false) lets the rest run off the UI thread, which is fine because
				// nothing below touches views.
				WebResponse resp = await req.GetResponseAsync().ConfigureAwait(false);

				using (HttpWebResponse httpResp = resp as HttpWebResponse)
				using (Stream stream = httpResp.GetResponseStream())
				{
                    // Checked again after the response arrives so a cancelled setup does not write
                    // the file; the exception thrown here is caught by the final catch below,
                    // logged and rethrown.
                    cancelToken.ThrowIfCancellationRequested();

					using (Stream fs = AppCore.FileSys.OpenWrite(localFile))
					{
						await stream.CopyToAsync(fs).ConfigureAwait(false);
					}
				}
				
				return localFile;
			}
			catch (AggregateException bex)
			{
                // Handle swallows WebException and IOException; if any other inner exception is
                // present, Handle throws a new AggregateException holding those.
                bex.Handle(ex =>
                    {
                        WebException webEx = ex as WebException;
                        if (webEx != null) {
                            Uri respUri = null;
                            if (webEx.Response != null)
                            {
                                respUri = webEx.Response.ResponseUri;
                            }
                            TraceLog.Error(TAG, "Web Error downloading splash img - {0} {1} req:{2} resp:{3}", 
                                                 webEx.Status, webEx.Message, splashUrl, respUri);                           
                            return true;
                        }
                        else
                        {
                            TraceLog.Error(TAG, "Error downloading/writing splash img - {0} {1}", ex.GetType().Name , ex.Message);
                            if (ex is IOException) {
                                return true;
                            }
                            return false;
                        }
                    } 
                );

                return null;
			}
			catch (WebException webEx)
			{
				TraceLog.Error(TAG, "Web Error downloading splash img - {0} {1} req:{2} resp:{3}", webEx.Status, webEx.Message, splashUrl, webEx.Response?.ResponseUri);
				return null;
			}
			catch (Exception ex) when (ex is UriFormatException || ex is NotSupportedException)
			{
				// not http or https
				TraceLog.Error (TAG, "Uri for Splash Image is invalid (probably doesn't contain http or https): {0}", splashUrl);
				return null;
			}
            catch (IOException ioe)
            {
                TraceLog.Error(TAG, "Error writing splash Image {0} {1}", ioe.GetType().Name , ioe.Message);
                return null;
            }
			catch (Exception ex)
			{
				// shouldn't get here other than programming error
				TraceLog.Error (TAG, "EXCEPTION downloading splash Image {0} - {1} {2}", splashUrl, ex.GetType().ToString(), ex.Message);
				// Rethrows so the caller's catch blocks decide the status text; a cancellation
				// from the check above reaches the caller's OperationCanceledException handler
				// this way.
				throw;
			}
		}
	}
}
