// Stand-in for Android.Net (Uri, ConnectivityManager), Android.Net.Http, Android.Net.Wifi and Android.Locations.
using System;
using TouchPhone;

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object, OS.IParcelable
	{
		sealed class StringUri : Uri { }
		string text;
		public static Uri Parse(string uriString) => new StringUri { text = uriString };
		public static Uri FromFile(Java.IO.File file) => Parse("file://" + file.AbsolutePath);
		public override string ToString() => text;
		/// <summary>
		/// The scheme is lowercased here, where Android's Uri returns it as written.
		/// </summary>
		public string Scheme => text.Contains(":") ? text.Substring(0, text.IndexOf(':')).ToLowerInvariant() : null;
		public string Path => Scheme == "file" ? System.Uri.UnescapeDataString(text.Substring(7)) : System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.AbsolutePath : text;
		public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.Host : null;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
		public NetworkInfo ActiveNetworkInfo => Phone.Current.Network ? new NetworkInfo() : null;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnectedOrConnecting => true;
	}
}

namespace Android.Net.Http
{
	public enum SslErrorType { Untrusted = 3 }

	public class SslError : Java.Lang.Object
	{
		internal SslError(SslErrorType error, string url) { PrimaryError = error; Url = url; }
		public SslErrorType PrimaryError { get; }
		public string Url { get; }
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object { }
}

namespace Android.Locations
{
	public class Criteria : Java.Lang.Object { }

	public class Location : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	// Knows the last position given with the phone's `location` command.
	public class LocationManager : Java.Lang.Object
	{
		/// <summary>
		/// This always returns "gps", whatever the criteria and even when enabledOnly is set, where
		/// Android may return null.
		/// </summary>
		public string GetBestProvider(Criteria criteria, bool enabledOnly) => "gps";
		public Location GetLastKnownLocation(string provider) => Phone.Current.LastLocation;
	}
}
