/*
 * Tracks whether a network is connected or connecting, and notifies registered listeners only when
 * that state changes. Listeners are held as weak references in a list locked on itself, so
 * registration does not keep a listener alive. Dead entries are pruned each time Listeners is
 * read. RegisterSelf and UnregisterSelf hook the receiver into a context for connectivity
 * broadcasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Net;
using Android.Net.Wifi;


namespace GaldaLin.TouchApp.Viewer.Android
{
	public class ConnectivityReceiver : BroadcastReceiver
	{
		const string TAG = "ConnectivityReceiver";

		/// <summary>
		/// Starting state, true unless the constructor says otherwise; listeners are first notified
		/// only when an observed state differs from it.
		/// </summary>
		protected bool isAvailable = false;
		protected static readonly RefEqualityComparer<IConnectivityListener> s_refEquality = new RefEqualityComparer<IConnectivityListener>();
		protected List<WeakReference> mListeners = new List<WeakReference>();

		public IEnumerable<IConnectivityListener> Listeners
		{
			get
			{
				lock (mListeners)
				{
					mListeners.RemoveAll(t => t.IsAlive == false);
					// Returns a copied list, so callers can iterate it after the lock is released.
					return mListeners.Where(w => w.IsAlive).Select(w => w.Target as IConnectivityListener).ToList();
				}
			}
		}


		public ConnectivityReceiver() : this(true) { }
		public ConnectivityReceiver(bool available) : this(available, null) { }
		public ConnectivityReceiver(params IConnectivityListener[] listeners) : this(true, listeners) { }

		public ConnectivityReceiver(bool available, params IConnectivityListener[] listeners)
		{
			isAvailable = available;

			if (listeners == null || listeners.Length == 0)
				return;

			// Monitor locks are re-entrant, so AddListener can take the same lock again inside
			// this loop.
			lock (mListeners)
			{
				foreach (var listener in listeners)
				{
					if (listener != null)
						AddListener(listener);
				}
			}
		}


		public override void OnReceive(Context context, Intent intent)
		{
			if (intent == null)
				return;
			if (intent.Action != ConnectivityManager.ConnectivityAction)
				return;

			var connMgr = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
			// This local shadows the field; with no active network the state is reported as false.
			var isAvailable = false;
			if (connMgr != null && connMgr.ActiveNetworkInfo != null)
            {
                isAvailable = connMgr.ActiveNetworkInfo.IsConnectedOrConnecting;
               
            }
            SetNetworkAvailability(isAvailable);
		}

		public void AddListener(IConnectivityListener listener)
		{
			if (listener == null)
				throw new ArgumentNullException(nameof(listener));

			lock(mListeners)
			{
				// already there?
				if (Listeners.Contains(listener, s_refEquality))
					return;
				mListeners.Add(new WeakReference(listener));
			}
		}

		public bool RemoveListener(IConnectivityListener listener)
		{
			if (listener == null)
				throw new ArgumentNullException(nameof(listener));

			lock (mListeners)
			{
				// no list or empty
				if (mListeners.Count == 0)
					return false;

				// Returns true when at least one live entry pointing at this listener was removed.
				return mListeners.RemoveAll(w => w.IsAlive && w.Target == listener) > 0;
			}
		}

		public void ClearListeners()
		{
			lock (mListeners)
			{
				mListeners.Clear();
			}
		}

		/// <summary>
		/// Notifies listeners only when the state changes: going from true to false notifies each
		/// listener with false, and a repeated false does nothing.
		/// </summary>
		public void SetNetworkAvailability(bool connectivity)
		{
			// is there a change in state?
			if (connectivity != isAvailable)
			{
				isAvailable = connectivity;

				// copy to the stack, in case the collection changes
				var list = Listeners.ToList();
				list.ForEach(l =>
				{
					l?.ConnectivityChanged(connectivity);
				});
			}
		}


		public void RegisterSelf(Context ctx)
		{
			var filter = new IntentFilter(ConnectivityManager.ConnectivityAction);

			ctx.RegisterReceiver(this, filter);
		}

		public void UnregisterSelf(Context ctx)
		{
			try
			{
				// Android throws when the receiver is not registered; that exception is swallowed,
				// so calling this twice does no harm.
				ctx.UnregisterReceiver(this);
			}
			catch (Exception) { }
		}
	}
}
