using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using GaldaLin.TouchApp.Viewer;
using GaldaLin.TouchApp.Viewer.Android;
using Xunit;

namespace TouchApp.Tests
{
	[Collection ("app")]
	public class PushTests
	{
		readonly TestEnv env;

		public PushTests (TestEnv env)
		{
			this.env = env;
		}

		// The message list opened from the main screen's footer.
		string Messages ()
		{
			env.Phone.Launch (typeof (MainActivity).Assembly);
			PersistentLayer.Instance.Edit ().PutBool ("tour_shown", true).Commit ();
			env.Phone.RunOnUi (() => Application.Context.StartActivity (new Intent (Application.Context, typeof (MainActivity)).AddFlags (ActivityFlags.NewTask | ActivityFlags.ClearTask)));
			env.Phone.Do ("");
			return env.Phone.Do ("link footer_webView native:pushlog");
		}

		static int Row (string screen, string title)
		{
			var row = Regex.Match (screen, @"\[(\d+)\] " + Regex.Escape (title) + " \\|");
			return row.Success ? int.Parse (row.Groups[1].Value) : -1;
		}

		[Fact]
		public void MessagesListTheLogsNewestFirstAndOpenTheirDetails ()
		{
			var screen = Messages ();
			Assert.StartsWith ("== PushLogListActivity \"News\"", screen);
			Assert.Contains ("[" + Row (screen, "Photo contest") + "] Photo contest | See the winning photo. | 05/20/2024", screen);
			Assert.InRange (Row (screen, "Photo contest"), 0, Row (screen, "Spring news") - 1);

			screen = env.Phone.Do ("tap lstPushLog " + Row (screen, "Spring news"));
			Assert.StartsWith ("== PushLogDetailsActivity", screen);
			Assert.Contains ("txtTitle TextView \"Spring news\"", screen);
			Assert.StartsWith ("== PushLogListActivity", env.Phone.Do ("back"));
		}

		[Fact]
		public void ADeletedMessageLeavesTheList ()
		{
			var screen = Messages ();
			int before = AppCore.PushLogDB.GetLatestDecending ().Count ();
			env.Phone.Do ("tap lstPushLog " + Row (screen, "Welcome"));
			env.Phone.Do ("menu Delete");
			screen = env.Phone.Do ("dialog Yes");
			Assert.StartsWith ("== PushLogListActivity", screen);
			Assert.Equal (-1, Row (screen, "Welcome"));
			Assert.Contains ("lstPushLog ListView (" + (before - 1) + " rows)", screen);
			Assert.DoesNotContain ("txtNoMessages", screen);
		}
	}
}
