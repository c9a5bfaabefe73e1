/*
 * Static helpers that read and write single values in one private SharedPreferences file, named by
 * StaticValues.GlobalPersistedStringName and opened from the application context on each call.
 * Writes use Apply, so the in-memory preferences change at once and the disk write happens
 * asynchronously. Each getter supplies its own default when the key is absent, and these defaults
 * differ by type.
 */
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using Android.Support.Design.Widget;
using Newtonsoft.Json;
using GaldaLin.TouchApp.Viewer.Android.Push;

namespace GaldaLin.TouchApp.Viewer.Android.Util
{
    public static class DataPersist
    {
        public static void SetPersistedString(string key, string value)
        {
            Application.Context.GetSharedPreferences(StaticValues.GlobalPersistedStringName, FileCreationMode.Private)
               .Edit().PutString(key, value).Apply();
        }
        public static string GetPersistedString(string key)
        {
            // A missing key reads as an empty string.
            return Application.Context.GetSharedPreferences(StaticValues.GlobalPersistedStringName, FileCreationMode.Private)
               .GetString(key, "");        }
        //this is the persisted boolean
        public static void SetPersistedBool(string key, bool value)
        {
            Application.Context.GetSharedPreferences(StaticValues.GlobalPersistedStringName, FileCreationMode.Private)
                .Edit().PutBoolean(key, value).Apply();
        }
        public static bool GetPersistedBool(string key)
        {
            // A missing key reads as true, not false, so an unset flag looks the same as one
            // stored as true.
            return Application.Context.GetSharedPreferences(StaticValues.GlobalPersistedStringName, FileCreationMode.Private)
                .GetBoolean(key, true);
        }

        public static void SetPersistedInt(string key, int value)
        {
            Application.Context.GetSharedPreferences(StaticValues.GlobalPersistedStringName, FileCreationMode.Private)
                .Edit().PutInt(key, value).Apply();
        }
        public static int GetPersistedInt(string key)
        {
            // A missing key reads as 0, which cannot be told apart from a stored 0.
            return Application.Context.GetSharedPreferences(StaticValues.GlobalPersistedStringName, FileCreationMode.Private)
                .GetInt(key, 0);
        }
        public static ICollection<string> GetPersistedStringSet(string key)
        {
            // Unlike the other getters, a missing key yields null, so callers must check before
            // using the set.
            return Application.Context.GetSharedPreferences(StaticValues.GlobalPersistedStringName, FileCreationMode.Private)
                .GetStringSet(key, null);
        }
        public static void SetPersistedStringSet(string key, ICollection<string> value)
        {
            Application.Context.GetSharedPreferences(StaticValues.GlobalPersistedStringName, FileCreationMode.Private)
                .Edit().PutStringSet(key, value).Apply();
        }
    }
}
