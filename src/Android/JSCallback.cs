/*
 * Receives a value through Android's IValueCallback and passes its string form to
 * OnReceiveCallback as JSEventArgs.
 */
namespace GaldaLin.TouchApp.Viewer.Android {

	using System;
	using global::Android.Runtime;
	using global::Android.Webkit;

	public class JSCallback : Java.Lang.Object, IValueCallback {

		public EventHandler<JSEventArgs> OnReceiveCallback;

		public void OnReceiveValue(Java.Lang.Object value) {

			var result = value as Java.Lang.String;

			if (OnReceiveCallback != null) {
				OnReceiveCallback(this, new JSEventArgs { Result = result.ToString() });
			}
		}
	}
}
