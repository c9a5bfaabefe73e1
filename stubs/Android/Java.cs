// Stand-in for Xamarin.Android's Java bindings: Java.Lang, Java.IO, Java.Interop and Android.Runtime.
using System;
using System.IO;

namespace Java.Lang
{
	public class Object : Android.Runtime.IJavaObject, IDisposable
	{
		internal object Value;
		public Object() { }
		internal Object(object value) { Value = value; }
		public virtual void Dispose() { }
		public override string ToString() => Value?.ToString() ?? base.ToString();
		public static implicit operator Object(string s) => s == null ? null : new String(s);
		public static explicit operator int(Object o) => Convert.ToInt32(o.Value);
	}

	public sealed class String : Object
	{
		public String(string s) : base(s) { }
	}

	public class Throwable : System.Exception
	{
		public Throwable(string message) : base(message) { }
	}

	public class Exception : Throwable
	{
		public Exception(string message) : base(message) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message) { }
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message) { }
	}

}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
		/// <summary>
		/// Java's mkdirs returns false when the directory cannot be made, but here such a failure
		/// throws from Directory.CreateDirectory.
		/// </summary>
		public bool Mkdirs()
		{
			if (Exists()) return false;
			Directory.CreateDirectory(Path);
			return true;
		}
	}

	public class FileDescriptor : Java.Lang.Object { }

	public class FileInputStream : Java.Lang.Object
	{
		public FileInputStream(string name)
		{
			if (!System.IO.File.Exists(name)) throw new FileNotFoundException(name);
			FD = new FileDescriptor();
		}
		public FileDescriptor FD { get; }
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message + " (No such file or directory)") { }
	}
}

namespace Java.Interop
{
	public static class JavaObjectExtensions { }
}

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable { }

	public static class Extensions
	{
		public static T JavaCast<T>(this IJavaObject o) where T : class, IJavaObject => (T)o;
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Xamarin.Android.Net
{
	public class AndroidClientHandler { }
}
