/*
 * Holds the preferences file name that DataPersist opens and the string FCMToken, both as mutable
 * static fields rather than constants.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using Android.Support.Design.Widget;
using Newtonsoft.Json;

namespace GaldaLin.TouchApp.Viewer.Android.Util
{
    public static class StaticValues { 
        public static string GlobalPersistedStringName = "TouchAppViewer";
        public static string FCMToken = "FCMToken";
    }
}
