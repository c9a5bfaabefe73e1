/*
 * Routes link taps inside a footer WebView to app actions rather than letting the footer navigate.
 * Web, map and home links are handed to the owning MainActivity's LoadUrl; tel, mailto and several
 * native actions start Android activities or intents. Footer native URIs are parsed by
 * FooterNativeUri and dispatched by their lower-cased action. Routing is active only after
 * OnPageFinished has set IsLoaded; before that, every navigation is swallowed. Most branches first
 * send a "Footer" analytics event.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Net.Http;
using Android.Webkit;
using Android.Widget;
using GaldaLin.TouchApp.Footer;
using SQLite;
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class FooterWebViewClient : InterceptingWebClient
    {
        /// <summary>
        /// Held weakly so the client does not keep the activity alive; once it is collected,
        /// Activity yields null and link routing stops.
        /// </summary>
        System.WeakReference<MainActivity> wContext;
        const string TAG = "FooterWebView";
        MainActivity Activity
        {
            get
            {
                if (wContext == null)
                    return null;
                
                MainActivity retVal;
                if (wContext.TryGetTarget(out retVal))
                    return retVal;

                return null;
            }
        }

        /// <summary>
        /// Stays false until the first OnPageFinished. While false, ShouldOverrideUrlLoading
        /// returns true without acting, so links fired during the initial load are dropped.
        /// </summary>
        public bool IsLoaded
        {
            get;
            set;
        }

        public FooterWebViewClient()
            : base()
        {
        }

        /// <summary>
        /// Without this constructor wContext stays null, Activity is always null, and every URL is
        /// left to the WebView to load itself.
        /// </summary>
        public FooterWebViewClient(MainActivity context)
            :this()
        {
            this.wContext = new System.WeakReference<MainActivity>(context);
        }

        /// <summary>
        /// Routes footer links to the matching in-app or external action.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="url">URL.</param>
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            // Returning false lets the footer WebView load the URL itself when there is no
            // activity to route it to.
            if (Activity == null)
            {
                return false;
            }

            if (IsLoaded)
            {

                // Plain web links are handed to the activity and true stops the footer from
                // navigating.
                if (url.StartsWith("http:") || url.StartsWith("https:"))
                {
                    AppCore.Analytics.SendEvent("Footer", url, "URL");
                    Activity.LoadUrl(url);

                    return true;
                }
                // Starts with a plain if, but http and https links have already returned above, so
                // only one branch of the chain runs.
                if (url.StartsWith("tel:"))
                {
                    AppCore.Analytics.SendEvent("Footer", "Telephone");

                    var uri = global::Android.Net.Uri.Parse(url);
                    var intent = new Intent(Intent.ActionView, uri);
                    try
                    {
                        view.Context.StartActivity(intent);
                    }
                    catch (ActivityNotFoundException)
                    {
                        Toast.MakeText(view.Context, "No activity found to handle tel: scheme", ToastLength.Short).Show();
                    }
                }
                else if (url.StartsWith("mailto:"))
                {
                    AppCore.Analytics.SendEvent("Footer", "Email");

                    var intent = new Intent(Intent.ActionSend);
                    intent.PutExtra(Intent.ExtraEmail, new String[]{ url.Substring("mailto:".Length).Split('?')[0] });
                    // The message/rfc822 type narrows the chooser toward email apps.
                    intent.SetType("message/rfc822");
                    try
                    {
                        view.Context.StartActivity(intent);
                    }
                    catch (ActivityNotFoundException)
                    {
                        Toast.MakeText(view.Context, "No activity found to handle mailto: link", ToastLength.Short).Show();
                    }
                }
                else if (url.StartsWith("map:"))
                {
                    AppCore.Analytics.SendEvent("Footer", "Map");
                    // The rest of the URL is appended unescaped, e.g. "map:Town+Hall" loads
                    // ".../maps/place/Town+Hall".
                    Activity.LoadUrl("https://www.google.com/maps/place/"+url.Substring("map:".Length));
                }
                else if (url.StartsWith("home:"))
                {
                    AppCore.Analytics.SendEvent("Footer", url, "URL");
                    var home = AppCore.CurrentAppInfo.WebUrl;
                    Activity.LoadUrl(home);
                    return true;
                }
                else if (FooterNativeUri.IsNativeUri(url))
                {
                    var actUrl = FooterNativeUri.Parse(url);
                    var action = actUrl.Action;

                    // The action is lower-cased only for matching, so "TenantList" and
                    // "tenantlist" both reach the same case.
                    switch (action.ToLowerInvariant())
                    {
                        case "home":
                            AppCore.Analytics.SendEvent("Footer", url, "URL");
                            var home = AppCore.CurrentAppInfo.WebUrl;
                            Activity.LoadUrl(home);

                            return true;
                        case "tenantlist":
                            AppCore.Analytics.SendEvent("Footer", "Tenant List");
                            var tenantIntent = new Intent(view.Context, typeof(ChooseTenantActivity));
                            Activity.StartActivity(tenantIntent);
                            break;
                        case "pushlog":
                            AppCore.Analytics.SendEvent("Footer", "Messages");
                            var pushLogIntent = new Intent(view.Context, typeof(PushLogListActivity));
                            Activity.StartActivity(pushLogIntent);
                            break;
                        case "sms":
                            AppCore.Analytics.SendEvent("Footer", "SMS");
                            // "smsto:" has no recipient, so the messaging app asks for one; the
                            // body is the shared app content.
                            var uri = global::Android.Net.Uri.Parse("smsto:");

                            var messageContent = AppCore.ShareContent;
                            var smsSharingIntent = new Intent(Intent.ActionSendto, uri);
                            smsSharingIntent.PutExtra("sms_body", messageContent);
                            try
                            {
                                Activity.StartActivity(smsSharingIntent);
                            }
                            catch (ActivityNotFoundException)
                            {
                                Toast.MakeText(view.Context, "No activity found to handle smsto: scheme", ToastLength.Short).Show();
                            }
                            break;

                        case "share":
                            AppCore.Analytics.SendEvent("Footer", "AppShare");
                            var content = AppCore.ShareContent;
                            // Without content there is nothing to share, so the user gets an error
                            // toast and no chooser opens.
                            if (content == null)
                            {
                                TraceLog.Warn(TAG, "Share button pressed but no content available to share");
                                Toast.MakeText(view.Context, "Error: No Content to share", ToastLength.Short).Show();
                                break;
                            }

                            var sharingIntent = new Intent(Intent.ActionSend);
                            sharingIntent.SetType("text/plain");
                            sharingIntent.PutExtra(Intent.ExtraText, content);

                            Activity.StartActivity(Intent.CreateChooser(sharingIntent, "Share App"));
                            break;

                        case "camera":
                            {
                                AppCore.Analytics.SendEvent("Footer", "Camera");
                                // the sending location CANNOT have capitals
                                var email = actUrl.QueryValues.GetValue("email");
                                // The email value is only checked here; the full original URL goes
                                // to PhotoPreviewActivity, which reads its own parameters from it.
                                if (string.IsNullOrWhiteSpace(email))
                                {
                                    TraceLog.Warn(TAG, "Camera action has no email specified, ignoring");
                                    break;
                                }

                                var cIntent = new Intent(view.Context, typeof(PhotoPreviewActivity));
                                cIntent.PutExtra("url", url);
                                Activity.StartActivity(cIntent);
                            }
                            break;

                        case "browse":
                            {
                                AppCore.Analytics.SendEvent("Footer", actUrl.Data, "Ext URL");
                                // The analytics event above is still sent when the data is empty.
                                if (string.IsNullOrWhiteSpace(actUrl.Data))
                                {
                                    TraceLog.Info(TAG, "Native Browse action given but data string is null/empty/whitespace");
                                    break;
                                }

                                try
                                {
                                    var bIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(actUrl.Data));
                                    view.Context.StartActivity(bIntent);
                                }
                                catch (ActivityNotFoundException)
                                {
                                    Toast.MakeText(view.Context, "No App found to handle link", ToastLength.Short).Show();
                                    TraceLog.Warn(TAG, "No Activity found for {0}", actUrl.Data);
                                }
                            }
                            break;

                        case "pushcat":
                            AppCore.Analytics.SendEvent("Footer", "Notification Categories");
                            Activity.StartActivity(typeof(PushCategoryListActivity));
                            break;

                        case "rate":
                            {
                                AppCore.Analytics.SendEvent("Footer", "Rate");
                                // With no store URL configured the tap is consumed silently.
                                if (string.IsNullOrEmpty(AppCore.CurrentAppInfo.AndroidStoreUrl))
                                {
                                    return true;
                                }

                                var uriUrl = global::Android.Net.Uri.Parse(AppCore.CurrentAppInfo.AndroidStoreUrl);
                                var intent = new Intent(Intent.ActionView, uriUrl);

                                // To count with Play market backstack, After pressing back button, 
                                // to taken back to our application, we need to add following flags to intent. 
                                intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.MultipleTask | ActivityFlags.ClearWhenTaskReset);

                                try
                                {
                                    Activity.StartActivity(intent);
                                }
                                catch (ActivityNotFoundException e)
                                {
                                    // A missing store handler is reported as a non-fatal error,
                                    // with no toast to the user.
                                    AppCore.Analytics.SendError(e.Message, false);
                                    TraceLog.Unexpected(TAG, e, "rateApp");
                                }
                            }
                            break;

                        // Any other native action is treated as a page load of its data. It splits
                        // the original-case action on ':'; the first token is the analytics
                        // category and the remaining tokens are joined without a separator, e.g.
                        // "page:news:top" gives category "page" and action "newstop".
                        default:
                            string[] analyticsTokens = actUrl.Action.Split(':');
                            string analyticsAction = "";
                            for (int i = 1; i < analyticsTokens.Length; ++i)
                            {
                                analyticsAction += analyticsTokens[i];
                            }
                            var loadPath = actUrl.Data;
                            AppCore.Analytics.SendEvent("Footer", analyticsTokens[0], analyticsAction);
                            Activity.LoadUrl(loadPath);
                            break;
                    }
                }
                else
                {
                    // Reached for any URL that matched no scheme above, not only native ones; the
                    // method still returns true so the footer never navigates to it.
                    AppCore.Analytics.SendEvent("Footer", "Unknown Action");
                    Toast.MakeText(Activity, string.Format("Unknown Native Action: {0}", url), ToastLength.Short).Show();
                    TraceLog.Warn(TAG, "Ignoring unknown native command:{0}", url);
                }
            }
            // Every branch that does not return early ends here, so routed and unrecognised URLs
            // are both kept from loading in the footer.
            return true;
        }

        public override void OnPageFinished(global::Android.Webkit.WebView webView, string url)
        {
            base.OnPageFinished(webView, url);
            // Set after the base call; from this point on, taps are routed by
            // ShouldOverrideUrlLoading.
            IsLoaded = true;
        }
    }
}
