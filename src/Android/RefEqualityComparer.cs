/*
 * Compares objects by identity and hashes them with the runtime identity hash, ignoring any
 * overridden Equals or GetHashCode.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GaldaLin.TouchApp.Viewer.Android
{
	public class RefEqualityComparer<T> : IEqualityComparer<T> where T : class
	{
		public bool Equals (T x, T y) => ReferenceEquals (x, y);

		public int GetHashCode (T obj) => RuntimeHelpers.GetHashCode (obj);
	}
}
