/*
 * Wraps a private shared-preferences file behind the app's persistence interfaces. Getters read
 * the file directly. Edits go through an editor whose calls chain and take effect only on Commit.
 * Dates are kept as UTC tick counts in long entries.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;

namespace GaldaLin.TouchApp.Viewer
{
	/// <summary>
	/// The app's preferences, kept in the phone's shared preferences so they outlive a restart.
	/// </summary>
	public static class PersistentLayer
	{
		/// <summary>
		/// Each read builds a new wrapper; the values live in the preferences file, not in the
		/// wrapper.
		/// </summary>
		public static IPersistanceLayer Instance =>
			new SharedPreferencesLayer (Application.Context.GetSharedPreferences ("TouchAppViewer.Settings", FileCreationMode.Private));

		class SharedPreferencesLayer : IPersistanceLayer
		{
			readonly ISharedPreferences _prefs;

			public SharedPreferencesLayer (ISharedPreferences prefs)
			{
				_prefs = prefs;
			}

			public int GetInt (string key, int defVal) => _prefs.GetInt (key, defVal);
			public long GetLong (string key, long defVal) => _prefs.GetLong (key, defVal);
			public string GetString (string key, string defVal) => _prefs.GetString (key, defVal);
			public bool GetBool (string key, bool defVal) => _prefs.GetBoolean (key, defVal);
			public ICollection<string> GetStringSet (string key, ICollection<string> defVal) => _prefs.GetStringSet (key, defVal);
			public bool HasKey (string key) => _prefs.Contains (key);

			public DateTime GetDateTime (string key, DateTime defVal = default (DateTime))
			{
				// A missing key returns defVal, which defaults to DateTime.MinValue, so a missing
				// next-fetch time counts as already passed.
				return HasKey (key) ? new DateTime (_prefs.GetLong (key, 0), DateTimeKind.Utc) : defVal;
			}

			public IPersistanceLayerEditor Edit () => new Editor (_prefs.Edit ());
		}

		class Editor : IPersistanceLayerEditor
		{
			readonly ISharedPreferencesEditor _editor;

			public Editor (ISharedPreferencesEditor editor)
			{
				_editor = editor;
			}

			public IPersistanceLayerEditor PutInt (string key, int val) { _editor.PutInt (key, val); return this; }
			public IPersistanceLayerEditor PutLong (string key, long val) { _editor.PutLong (key, val); return this; }
			public IPersistanceLayerEditor PutString (string key, string val) { _editor.PutString (key, val); return this; }
			public IPersistanceLayerEditor PutStringSet (string key, ICollection<string> values) { _editor.PutStringSet (key, values); return this; }
			public IPersistanceLayerEditor PutBool (string key, bool val) { _editor.PutBoolean (key, val); return this; }
			/// <summary>
			/// Converts to UTC before storing the ticks, so a local time reads back as the same
			/// instant in UTC.
			/// </summary>
			public IPersistanceLayerEditor PutDateTime (string key, DateTime val) { _editor.PutLong (key, val.ToUniversalTime ().Ticks); return this; }
			public IPersistanceLayerEditor RemoveKey (string key) { _editor.Remove (key); return this; }

			/// <summary>
			/// Writes the batched changes synchronously; none of the puts or removals above are
			/// stored without this call.
			/// </summary>
			public void Commit () => _editor.Commit ();
		}
	}
}
