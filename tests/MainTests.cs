/*
 * UI tests that start MainActivity and drive it with env.Phone text commands such as link, tap,
 * type, menu, back, network, push and notification. Each command returns a text dump of the
 * screen, whose lines give a view id, its type and, for web views, the URL and quoted title; the
 * asserts search that dump. Pages come from the server's sites/normal folder or are written into
 * sites/maintest. Main marks the tour as seen and restarts the activity with its task cleared, so
 * a test does not depend on the screen the previous one left.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Android.App;
using Android.Content;
using GaldaLin.TouchApp.Viewer;
using GaldaLin.TouchApp.Viewer.Android;
using Xunit;

namespace TouchApp.Tests
{
	[Collection ("app")]
	public class MainTests
	{
		readonly TestEnv env;

		public MainTests (TestEnv env)
		{
			this.env = env;
		}

		string Site (string page) => env.Server.BaseUrl + "sites/normal/" + page;

		// A page of the customer's site, written into the server's copy of its data.
		string Page (string name, string body)
		{
			string file = Path.Combine (env.ServerDataDir, "sites", "maintest", name);
			Directory.CreateDirectory (Path.GetDirectoryName (file));
			// The same text becomes both title and body, so the title in the screen dump shows
			// which version of the page is loaded.
			File.WriteAllText (file, "<html><head><title>" + body + "</title></head><body>" + body + "</body></html>");
			return env.Server.BaseUrl + "sites/maintest/" + name;
		}

		// The app started afresh on its main screen (tour already seen), as an intent from outside would start it.
		string Start (Intent intent)
		{
			env.Phone.Launch (typeof (MainActivity).Assembly);
			// NewTask is needed to start from the application context, and ClearTask drops any
			// activities left from before. The empty command then just returns the current screen.
			env.Phone.RunOnUi (() => Application.Context.StartActivity (intent.AddFlags (ActivityFlags.NewTask | ActivityFlags.ClearTask)));
			return env.Phone.Do ("");
		}

		string Main (string url = null)
		{
			// Marking the tour as shown makes the start land on the main screen; a given url is
			// passed in the url extra.
			PersistentLayer.Instance.Edit ().PutBool ("tour_shown", true).Commit ();
			var intent = new Intent (Application.Context, typeof (MainActivity));
			return Start (url == null ? intent : intent.PutExtra ("url", url));
		}

		[Fact]
		public void StartShowsTheSiteWithItsFooterAndFollowsPageLinks ()
		{
			var screen = Main ();
			Assert.Contains ("main_webView WebView " + Site ("index.html") + " \"Normal Demo\"", screen);
			Assert.Contains ("footer_webView WebView " + Site ("footer.html") + " \"Footer\"", screen);

			// Following a link in the start page opens About us, and back returns to the start
			// page.
			Assert.Contains ("\"About us\"", env.Phone.Do ("link main_webView 1"));
			Assert.Contains ("\"Normal Demo\"", env.Phone.Do ("back"));
		}

		/// <summary>
		/// Each footer link is paired with a fragment of the screen that follows it: a page title,
		/// another activity's header, a toast, or a line naming the app handed the intent.
		/// </summary>
		[Theory]
		[InlineData ("home:", "\"Normal Demo\"")]
		[InlineData ("{site}news.html", "\"Spring news\"")]
		[InlineData ("tel:+15550100", "another app (dialer)")]
		[InlineData ("mailto:info@normal.example", "EMAIL=[info@normal.example]")]
		[InlineData ("native:home", "\"Normal Demo\"")]
		[InlineData ("native:tenantlist", "== ChooseTenantActivity")]
		[InlineData ("native:pushlog", "== PushLogListActivity")]
		[InlineData ("native:sms", "another app (messages)")]
		[InlineData ("native:share", "another app (chooser)")]
		[InlineData ("native:camera?email=photos@normal.example&prompt=Send%20a%20photo", "tvPreviewPrompt TextView \"Send a photo\"")]
		[InlineData ("native:browse?data=https%3A%2F%2Fwww.example.org%2F", "another app (browser): Intent { act=android.intent.action.VIEW dat=https://www.example.org/ }")]
		[InlineData ("native:pushcat", "== PushCategoryListActivity")]
		[InlineData ("native:rate", "dat=https://play.google.com/store/apps/details?id=com.example.normaldemo")]
		[InlineData ("native:page:About?data={escaped}about.html", "\"About us\"")]
		[InlineData ("whatever:thing", "toast: Unknown Native Action: whatever:thing")]
		public void FooterLinksRunTheirActions (string link, string expected)
		{
			// Starting on news.html means a link back home shows as a change of page.
			Main (Site ("news.html"));
			Assert.Contains (expected, env.Phone.Do ("link footer_webView " + link.Replace ("{site}", Site ("")).Replace ("{escaped}", Uri.EscapeDataString (Site ("")))));
		}

		[Fact]
		public void OfflineASeenPageIsShownAndAnUnseenOneAsksForTheNetworkUntilRefreshed ()
		{
			string seen = Page ("seen.html", "Seen online"), unseen = Page ("unseen.html", "Seen later");
			// Loading the page once while online is what lets it be shown later with the network
			// off.
			Main (seen);
			try
			{
				env.Phone.Do ("network off");
				Assert.Contains ("\"Seen online\"", Main (seen));

				// The unseen page has no stored copy, so the offline error and a refresh button
				// are expected.
				var screen = env.Phone.Do ("link main_webView " + unseen);
				Assert.Contains ("tvErrorMessage TextView \"No internet connection. Check your connection and try again.\"", screen);
				Assert.Contains ("btnRefresh Button", screen);

				env.Phone.Do ("network on");
				screen = env.Phone.Do ("tap btnRefresh");
				Assert.Contains ("\"Seen later\"", screen);
				Assert.DoesNotContain ("tvErrorMessage", screen);
			}
			finally
			{
				// The network is turned back on even on failure; otherwise every later test would
				// run offline.
				env.Phone.Do ("network on");
			}
		}

		[Fact]
		public void AFailingSiteGivesTheGeneralPromptWhoseHomeGoesHome ()
		{
			// Nothing is expected to answer on loopback port 1, so the load fails with the general
			// message naming the host.
			var screen = Main ("http://127.0.0.1:1/shop.html");
			Assert.Contains ("tvErrorMessage TextView \"Sorry, the page from 127.0.0.1 could not be loaded.\"", screen);
			Assert.Contains ("\"Normal Demo\"", env.Phone.Do ("tap btnErrHome"));
		}

		[Fact]
		public void ABadCertificateGivesTheSslPromptWhoseBrowserButtonHandsTheLinkOn ()
		{
			// A self-signed certificate for CN=localhost (PKCS#12, password "x").
			var cert = new X509Certificate2 (Convert.FromBase64String (SelfSigned), "x");
			// Port 0 lets the system choose a free port, which is read back from LocalEndpoint to
			// build the URL.
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			// A background thread accepts each connection and runs a server TLS handshake with the
			// certificate. A failed handshake is ignored so the next connection is still served,
			// and the outer catch ends the loop once Stop makes AcceptTcpClient throw.
			new Thread (() =>
			{
				try
				{
					while (true)
						using (var client = listener.AcceptTcpClient ())
							try { new SslStream (client.GetStream ()).AuthenticateAsServer (cert); } catch (Exception) { }
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start ();
			try
			{
				var url = "https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
				var screen = Main (url);
				Assert.Contains ("tvErrorMessage TextView \"The security certificate of 127.0.0.1 is not valid, so the page was not loaded.\"", screen);
				Assert.Contains ("another app (browser): Intent { act=android.intent.action.VIEW dat=" + url + " }", env.Phone.Do ("tap btnErrOpenBrowser"));
			}
			finally
			{
				listener.Stop ();
			}
		}

		[Fact]
		public void ThePasswordPageAsksForALoginAndCancelLeavesItClosed ()
		{
			Assert.Contains ("LoginButton Button", Main (Site ("members/index.html")));
			env.Phone.Do ("type username member");
			env.Phone.Do ("type password touchapp");
			Assert.Contains ("Signed in.", env.Phone.Do ("tap LoginButton"));

			// A second start asks for a login again. Cancel closes the prompt without signing in,
			// and following the link again brings the prompt back.
			Assert.Contains ("LoginButton Button", Main (Site ("members/index.html")));
			var screen = env.Phone.Do ("tap cancelButton");
			Assert.DoesNotContain ("LoginButton", screen);
			Assert.DoesNotContain ("Signed in.", screen);
			Assert.Contains ("LoginButton Button", env.Phone.Do ("link main_webView " + Site ("members/index.html")));
		}

		[Fact]
		public void TheLocationPromptAnswersNoOnceAndAlways ()
		{
			// Each pass starts afresh: after no or once the prompt appears again on the next
			// start, but after always the final start shows no prompt.
			foreach (var (button, state) in new[] { ("btn_prompt_no", "denied"), ("btn_prompt_once", "allowed"), ("btn_prompt_always", "allowed") })
			{
				Assert.Contains ("txt_prompt TextView \"" + env.Server.BaseUrl + " wants to use your location.\"", Main (Site ("map.html")));
				var screen = env.Phone.Do ("tap " + button);
				Assert.Contains ("geolocation: " + state, screen);
				Assert.DoesNotContain ("txt_prompt", screen);
			}
			Assert.DoesNotContain ("txt_prompt", Main (Site ("map.html")));
		}

		[Fact]
		public void AddFavoriteStoresThePageOnceAndItsIdOpensIt ()
		{
			var url = Page ("favorite.html", "Favorite page");
			Main (url);
			Assert.Contains ("toast: Added to Favorites", env.Phone.Do ("menu Add Favorite"));
			Assert.Contains ("toast: Already in Favorites", env.Phone.Do ("menu Add Favorite"));

			// The stored favorite takes the page title as its name, and its id in the FavId extra
			// reopens the page from a fresh start.
			var favorite = AppCore.FavoriteDB.FindFavoriteByUrl (url);
			Assert.Equal ("Favorite page", favorite.Name);
			Main ();
			Assert.Contains ("main_webView WebView " + url, Start (new Intent (Application.Context, typeof (MainActivity)).PutExtra ("FavId", favorite.Id)));
		}

		[Fact]
		public void TheTourShowsOnceOnAFreshStart ()
		{
			Main ();
			// Removing tour_shown after a normal start makes the next start show the tour. Tapping
			// through it marks the tour seen again, so the start after that skips it.
			PersistentLayer.Instance.Edit ().RemoveKey ("tour_shown").Commit ();
			Assert.StartsWith ("== SingleTour", Start (new Intent (Application.Context, typeof (MainActivity))));
			Assert.StartsWith ("== MainActivity", env.Phone.Do ("tap btnClick"));
			Assert.StartsWith ("== MainActivity", Start (new Intent (Application.Context, typeof (MainActivity))));
		}

		[Fact]
		public void APushLinkMarkedExternalOpensTheInAppBrowser ()
		{
			Main ();
			// The push carries exturl=true, so tapping its notification opens the page in
			// WebBrowserActivity rather than the main web view.
			env.Phone.Do ("push msg=Partners url=" + Site ("news.html") + " exturl=true");
			var screen = env.Phone.Do ("notification");
			Assert.StartsWith ("== WebBrowserActivity", screen);
			Assert.Contains (Site ("news.html") + " \"Spring news\"", screen);
		}

		[Fact]
		public void ACacheUpdateInSettingsReloadsThePageOnce ()
		{
			var url = Page ("refresh.html", "Before");
			Main (url);
			// The server copy now says After while the loaded page still shows Before.
			Page ("refresh.html", "After");
			env.Phone.Do ("menu Settings");
			// Returning from Settings alone does not reload the page.
			Assert.Contains ("\"Before\"", env.Phone.Do ("back"));

			// With KEY_WEBVIEW_REFRESH set, the return from Settings reloads the page once and
			// clears the flag.
			PersistentLayer.Instance.Edit ().PutBool ("KEY_WEBVIEW_REFRESH", true).Commit ();
			env.Phone.Do ("menu Settings");
			Assert.Contains ("\"After\"", env.Phone.Do ("back"));
			Assert.False (PersistentLayer.Instance.GetBool ("KEY_WEBVIEW_REFRESH", false));
		}

		const string SelfSigned = "MIIGAQIBAzCCBccGCSqGSIb3DQEHAaCCBbgEggW0MIIFsDCCAq8GCSqGSIb3DQEHBqCCAqAwggKcAgEAMIIClQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIYyBnixxjsLoCAggAgIICaI3rkuCNGQWGR1O5x/s+Vv/nf51yvNnKtVg1/A+yhljvD4/JXGLAa52y3wlaYgkUEgSPmF29jJAnqZXTyLqCJiz5SzpJzW+YsVzXsWP8n/ssFwxZHPWvZqjy0xqy/j6DBHpG6sdVYXe6XLQsmw5ggxK3cgLV0Nnckjkeqhz0SDW7BHtAhTrKiwBf9FLYzuzC0nlcHtActdAuSVexNqMlsidfp568E8LYQcRUT5H14HbIceXJsb66J7O33wNL8w/QerlOjDoQvgVs33rchHF8v4/SMT/1TpATVOn3Ne4q0UlYT1jy0sws2/CNMM8RPBI0Tw58JSEDy61CuBNfKWgB0rS5qdkxonQGlcR7c3lDywK/AAeHgMhFvNqPK04TFs06kYkYcJa9/pEU0De4JBDBFT6PCZnN8H2fm30CLJkI+X7lFbbSKEpRLMuK1Un9ld4yrL8OV5Iix/GJSt6KK3zuMpvrUgR/b8LH8k017lam827C53BwcOV32wGZdIdBPjBM1CfxIpDN7M7RnZ2r/2AKjT3gG4DwFNnCU8CFPSqYvTh6qDb5Ae+8pSrnkE4roLdKtny1ChkRGK+c80U+rUA4y8L/ZAu+eq7ZEzQbTThRjUUux+Q13u46Ylogwwe11WaiWbabi60h38sEofTFcTnMMrzVy//h/2Jooo3QeHhBrakX7/pkvUixRFgfiw31TSo5kG8py5L7HJXL8hRFMqMD3km3kPwLxHUxPsykanTuSeCeGkKT501GBRBH7c92h35sq6eWVQFCbb2kDjKSt5lHVdeXJtSsZByQbQqCss4DxQ9U7oKHZ6Qn3fUwggL5BgkqhkiG9w0BBwGgggLqBIIC5jCCAuIwggLeBgsqhkiG9w0BDAoBAqCCAqYwggKiMBwGCiqGSIb3DQEMAQMwDgQIZCRh7i1aTHsCAggABIICgJtrNT+FvEk2ew7bIVPdcHRWh2CufRGsPOBDUTQV4Wvt6ZpQdeXr/J6/+ylrk1mgG1E4ZB43CoKO9cg8luMlBGfu0dtcL7j/W9QIZOhiuHxCcaDNPIuMeZqjtGaWn11sfGcIycj0kPXe9DPTown8Ao97oKRBTm6Cxy0lDX0ahcCaOJjIqOBxEt8s9dA4HHI/ntX9A1ca0bquz01XXqmN6nKBq43j3o4+gyptGOvs3iNAUrD6gFAxPS45Bkl/To6A8ZJNSpKz028eSFoGKrBA/o7TmR82oowdZGWITY4ZUK8USXZY2qbRcGSt8+kZzaY90+iLhSOufqpHWiFs/w+hHUVNFod2TUv/+nTp+/EUxKnYvqDrmOyo03jl/KLeLuPf29KG9zcsuKWklSsHP1GwUweF6Ko3Gr/dQKP+tOtbhDjSItiw2hZIW3gSgGBIbygmZq/Ozormfi5SjzDS0nZRWawYZMqrO+bZUtIL3VHigjDTvHuPL1L7MNfJx36PItN3fZDj2sw3mUS1SYhldHS3Skq12DYClslADeh1jcd8UvRj5CAYqYSIjAIFlU5IxgeiJHmGgXhRUJasZgeRgzP+D82Wl42Csq5Pd82wn8dok0zl7/+0BMY51v34qQi2VhgzI2CYE2GiYIWbCsRakv3m/wGpUF7NAr6JvswZ8stG93CpzxbeRiQfeu5bLR3TyjmPy/VBK8gbIxmi+V/Cduxgwla4AKD0LxjPacNDTe0kK40Rvphgz4t2V5U564gADf6WAE8dk0Xb50OWGpzDmsFfDAcIBNFU8JniT4HUlR7IV7L+gnSjdZB20C31m5T7j8KwX6MuxTECrm12CDj0XoFbr6oxJTAjBgkqhkiG9w0BCRUxFgQUnFug3ieJKLsME7NhbIqS8Z/jHaQwMTAhMAkGBSsOAwIaBQAEFIEAkVcUANOcEJeyroGgQ1Q1SyN6BAj9Oi3qgNKXJgICCAA=";
	}
}
