using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace GaldaLin.TouchApp.Viewer.Android
{
	public class ErrorPromptFragment : Fragment
	{
		private const string TAG = "ErrorPrompt";

		// Some very spartan accessors to the arguments so we don't unintentionally do something we weren't supposed to.
		public string Prompt => Arguments.GetString("prompt");

		public ErrorPromptType ErrorType => (ErrorPromptType)Arguments.GetInt("errType");

		public string ErrorUrl => Arguments.GetString("errUrl");

		public static ErrorPromptFragment NewInstance()
		{
			return new ErrorPromptFragment { Arguments = new Bundle() };
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Inflate the layout for this fragment
			var view = inflater.Inflate(Resource.Layout.Viewer_ErrorPrompt, container, false);

			SetupUI(view);

			// Start wiring up required functionality.
			var btnRefresh = (Button)view.FindViewById(Resource.Id.btnRefresh);
			var btnHome = (Button)view.FindViewById(Resource.Id.btnErrHome);
			var btnOpenBrowser = (Button)view.FindViewById(Resource.Id.btnErrOpenBrowser);
			btnRefresh.Click += RefreshClick;
			btnHome.Click += HomeClick;
			btnOpenBrowser.Click += OpenBrowserClick;

			return view;
		}

		// Setup the UI according to the arguments we're given.
		private void SetupUI(View v)
		{
			if (v == null)
				return; // It's possible to setup arguments prior to the UI being ready. On click, args are set before UI inflation.
			var tvMessage = (TextView)v.FindViewById(Resource.Id.tvErrorMessage);
			var ivImg = (ImageView)v.FindViewById(Resource.Id.ivErrorImg);


			// Relevant buttons
			var btnRefresh = v.FindViewById<Button>(Resource.Id.btnRefresh);
			var btnHome = v.FindViewById<Button>(Resource.Id.btnErrHome);
			var btnOpenBrowser = v.FindViewById<Button>(Resource.Id.btnErrOpenBrowser);

			// Setup default state for ui components.
			btnRefresh.Visibility = btnHome.Visibility = btnOpenBrowser.Visibility = ViewStates.Gone;
			tvMessage.Text = Prompt;

			switch (ErrorType)
			{
				case ErrorPromptType.NoConnection:
					btnRefresh.Visibility = ViewStates.Visible;
					ivImg.SetImageResource(Resource.Drawable.cloud);
					break;

				case ErrorPromptType.SSL:
					ivImg.SetImageResource(Resource.Drawable.warning);

					if (ErrorUrl != null)
						btnOpenBrowser.Visibility = ViewStates.Visible;

					break;

				default: // Generic fallback.
					btnHome.Visibility= ViewStates.Visible;
					ivImg.SetImageResource(Resource.Drawable.lens);
					break;
			}
		}

		// Sets up arguments for showing a general or no-connection error. Displayed for web errors.
		public void SetupForWebViewError(WebViewErrorEventArgs args, bool hasConnection = true)
		{
			// Determine the domain name of the failing site if possible.
			var domain = args.FailingUrl;
			if (Uri.TryCreate(args.FailingUrl, UriKind.Absolute, out Uri parsed))
			{
				domain = parsed.Host;
			}

			var errType = ErrorPromptType.General;
			string errPrompt;
			if (hasConnection)
			{
				errType = ErrorPromptType.General;
				errPrompt = args.WebView.Resources.GetString(Resource.String.viewer_error_general_prompt, domain);
			}
			else
			{
				errType = ErrorPromptType.NoConnection;
				errPrompt = args.WebView.Resources.GetString(Resource.String.viewer_error_noconn_prompt);
			}

			SetArgumentValues(errType, errPrompt);
		}

		// Sets up arguments for showing an SSL Failure. Displayed for SSL errors
		public void SetupForSSLError(WebViewPageSSLErrorEventArgs sslErrorArgs)
		{
			// Determine the domain name of the bad site if possible.
			var domain = "<UNKNOWN>";
			if (Uri.TryCreate(sslErrorArgs.SslError.Url, UriKind.Absolute, out Uri parsed))
			{
				domain = parsed.Host;
			}

			var errPrompt = sslErrorArgs.WebView.Resources.GetString(Resource.String.viewer_error_sslerr_prompt, domain);

			SetArgumentValues(ErrorPromptType.SSL, errPrompt, sslErrorArgs.SslError.Url);
		}

		// Gives validation and organization to setting up the arguments bundle. Meant to be util function.
		public void SetArgumentValues(ErrorPromptType errType, string prompt, string url = null)
		{
			Arguments.PutInt("errType", (int)errType);
			Arguments.PutString("prompt", prompt);
			if (url != null)
				Arguments.PutString("errUrl", url);
			else
				Arguments.Remove("errUrl");

			if (View != null)
				SetupUI(View); // It's possible the UI has already been setup. Update the UI,
		}

		/* UI Actions */
		protected void HomeClick(object sender, EventArgs e)
		{
			(Activity as MainActivity).LoadHomePage();
		}

		protected void RefreshClick(object sender, EventArgs e)
		{
			(Activity as MainActivity).ReloadPage();
		}

		protected void OpenBrowserClick(object sender, EventArgs e)
		{
			try
			{
				var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(ErrorUrl));
				StartActivity(intent);
			}
			catch (ActivityNotFoundException)
			{
				Toast.MakeText(Activity, "No App Found to handle link", ToastLength.Long).Show();
				TraceLog.Warn(TAG, "Unable to find an app to open link: {0}", ErrorUrl);
			}
		}

		protected void Dismiss()
		{
			(Activity as MainActivity).RemoveFragment(this);
		}
	}
}
