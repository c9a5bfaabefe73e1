// Stand-in for Android.Graphics (Bitmap decoding of sizes, Color), Android.Graphics.Drawables and Android.Media (what is played is recorded).
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height, string source) { Width = width; Height = height; Source = source; }
		public int Width { get; }
		public int Height { get; }
		internal string Source;
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.Source);
		public override string ToString() => $"{Source} {Width}x{Height}";
	}

	// Decodes only what an image header tells: PNG, GIF, BMP and JPEG sizes.
	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; internal set; }
			public int OutHeight { get; internal set; }
		}

		static (int w, int h)? Size(byte[] b, int off, int len)
		{
			int U16(int i) => b[off + i] << 8 | b[off + i + 1];
			int U32(int i) => U16(i) << 16 | U16(i + 2);
			if (len > 24 && b[off] == 0x89 && b[off + 1] == 'P') return (U32(16), U32(20));
			if (len > 10 && b[off] == 'G' && b[off + 1] == 'I') return (b[off + 6] | b[off + 7] << 8, b[off + 8] | b[off + 9] << 8);
			if (len > 26 && b[off] == 'B' && b[off + 1] == 'M') return (BitConverter.ToInt32(b, off + 18), Math.Abs(BitConverter.ToInt32(b, off + 22)));
			if (len > 4 && b[off] == 0xFF && b[off + 1] == 0xD8)
				for (int i = 2; i + 9 < len; i += 2 + U16(i + 2))
				{
					if (b[off + i] != 0xFF) return null;
					int m = b[off + i + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) return (U16(i + 7), U16(i + 5));
				}
			return null;
		}

		static Bitmap Decode(byte[] b, int off, int len, string source, Options o = null)
		{
			var s = Size(b, off, len);
			if (o != null) { o.OutWidth = s?.w ?? -1; o.OutHeight = s?.h ?? -1; }
			if (s == null || o?.InJustDecodeBounds == true) return null;
			int sample = Math.Max(1, o?.InSampleSize ?? 1);
			// The sample size is used as given, while Android rounds it down to a power of two.
			// With InSampleSize 3, a 300x300 image gives 100x100 here but 150x150 on Android.
			return new Bitmap(s.Value.w / sample, s.Value.h / sample, source);
		}

		public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length, Path.GetFileName(pathName)) : null;
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(data, offset, length, "bytes");
		static Bitmap DecodeByteArray(byte[] data, int offset, int length, string source) => Decode(data, offset, length, source);
		/// <summary>
		/// Every resource decodes to 192x192 here, whatever image it holds.
		/// </summary>
		public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(192, 192, "@drawable/" + res.Name(id));
		static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			var ms = new MemoryStream();
			stream.CopyTo(ms);
			return Decode(ms.GetBuffer(), 0, (int)ms.Length, "stream", opts);
		}
		public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options opts) => Task.Run(() => DecodeStream(stream, outPadding, opts));
	}

	public class Rect : Java.Lang.Object { }

	public struct Color
	{
		public static Color Black => new Color();
		public static Color Gray => new Color();
		/// <summary>
		/// Every color is the same default value. ParseColor never throws, where Android throws
		/// IllegalArgumentException for a string it cannot parse.
		/// </summary>
		public static Color ParseColor(string colorString) => new Color();
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public virtual int IntrinsicHeight => -1;
		public virtual int IntrinsicWidth => -1;
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
		public override int IntrinsicHeight => Bitmap.Height;
		public override int IntrinsicWidth => Bitmap.Width;
		public override string ToString() => Bitmap.ToString();
	}
}

namespace Android.Support.V4.Graphics.Drawable
{
	public static class DrawableCompat
	{
	}
}

namespace Android.Media
{
	public enum AudioContentType { Sonification = 4 }
	public enum AudioUsageKind { Notification = 5 }
	public enum MediaError { Unknown = 1 }

	public class AudioAttributes : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			public Builder SetContentType(AudioContentType contentType) => this;
			public Builder SetUsage(AudioUsageKind usage) => this;
			public AudioAttributes Build() => new AudioAttributes();
		}
	}

	public class MediaPlayer : Java.Lang.Object
	{
		internal bool Playing;
		public void Reset() => Playing = false;
		public void SetDataSource(Java.IO.FileDescriptor fd) { }
		public void Prepare() { }
		public void Start() => Playing = true;
		public void SeekTo(int msec) { }

		public interface IOnErrorListener : Runtime.IJavaObject
		{
			bool OnError(MediaPlayer mp, [Runtime.GeneratedEnum] MediaError what, int extra);
		}
	}
}
