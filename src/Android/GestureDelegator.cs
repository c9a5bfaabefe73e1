/*
 * Turns the gesture detector's scroll and fling callbacks into .NET events, so subscribers decide
 * whether a gesture counts as consumed.
 */
namespace GaldaLin.TouchApp.Viewer.Android {

	using System;
	using global::Android.Views;

	public class GestureDelegator : GestureDetector.SimpleOnGestureListener {

		public event EventHandler<GestureDetector.ScrollEventArgs> ScrollEvent;
		public event EventHandler<GestureDetector.FlingEventArgs>  FlingEvent;

		/// <summary>
		/// With no subscriber, the base class result is returned. Otherwise the result is whatever
		/// the handlers leave in Handled, which starts as false.
		/// </summary>
		public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) {

			EventHandler<GestureDetector.ScrollEventArgs> handler = ScrollEvent;
			if (handler == null)
				return base.OnScroll(e1, e2, distanceX, distanceY);

			var args = new GestureDetector.ScrollEventArgs(false, e1, e2, distanceX, distanceY);
			handler(this, args);
			return args.Handled;
		}

		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) {

			EventHandler<GestureDetector.FlingEventArgs> handler = FlingEvent;
			if (handler == null)
				return base.OnFling(e1, e2, velocityX, velocityY);

			var args = new GestureDetector.FlingEventArgs(false, e1, e2, velocityX, velocityY);
			handler(this, args);
			return args.Handled;
		}

	}
}
