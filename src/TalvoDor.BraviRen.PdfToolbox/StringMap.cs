/*
 * Exposes a map of strings held by the native library as an IDictionary<string, string>. Every
 * access goes through integer positions that the native side hands out: a begin position, the next
 * position after a given one, an end sentinel, and lookup by key, which yields a position or -1.
 * The enumerators and the Keys and Values collections do not copy entries; they keep a reference
 * to the map and read keys and values from the native side each time. The private Native* helpers
 * turn native failure codes into exceptions, except that a lookup miss comes back as -1.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox
{
#pragma warning disable 1591

	public class StringMap : NativeObject, IDictionary<string, string>
	{

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern int Ptx_StringMap_GetCount(IntPtr handle);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern int Ptx_StringMap_GetBegin(IntPtr handle);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern int Ptx_StringMap_GetEnd(IntPtr handle);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern int Ptx_StringMap_GetNext(IntPtr handle, int it);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern int Ptx_StringMap_GetW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string key);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr Ptx_StringMap_GetKeyW(IntPtr handle, int it, StringBuilder buffer, UIntPtr size);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern bool Ptx_StringMap_Clear(IntPtr handle);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern bool Ptx_StringMap_Remove(IntPtr handle, int it);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr Ptx_StringMap_GetValueW(IntPtr handle, int it, StringBuilder buffer, UIntPtr size);

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern bool Ptx_StringMap_SetW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] String key, [MarshalAs(UnmanagedType.LPWStr)] String value);

		/**
		 * Only used internally, do not use
		 */
		internal StringMap(IntPtr handle) : base(handle)
		{
		}

		/**
		 * Only used internally, do not use
		 */
		internal static StringMap CreateDynamicObject(IntPtr handle)
		{
			return new StringMap(handle);
		}

		/// <summary>
		/// Walks key and value pairs by native position; it holds -1 until the first MoveNext,
		/// which means the walk has not started.
		/// </summary>
		private class NativeMapEnumerator : IEnumerator<KeyValuePair<string, string>>
		{
			private readonly StringMap map;
			private int it;
			private int end;

			public NativeMapEnumerator(StringMap map)
			{
				this.map = map;
				this.it = -1;
				// The end position is captured once, when the enumerator is created, and every
				// later MoveNext compares against that captured value.
				this.end = map.NativeGetEnd();
			}

			public void Dispose()
			{
				// no explicit actions necessary
			}

			public bool MoveNext()
			{
				// Once the walk has reached end, it stays finished until Reset, and no further
				// native calls are made.
				if (it == end)
					return false;

				// For an empty map, begin equals end, so the first call sets it to end and returns
				// false.
				if (it == -1)
					it = map.NativeGetBegin();
				else
					it = map.NativeGetNext(it);

				return it != end;
			}

			public void Reset()
			{
				it = -1;
			}

			public KeyValuePair<string, string> Current
			{
				get
				{
					// Current is only meaningful after MoveNext has returned true, and each read
					// makes two native calls, one for the key and one for the value.
					return new KeyValuePair<string, string>(map.NativeGetKey(it), map.NativeGetValue(it));
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return this.Current;
				}
			}
		}

		private class ValueCollection : ICollection<string>
		{
			private readonly StringMap map;

			public ValueCollection(StringMap map)
			{
				this.map = map;
			}

			public int Count
			{
				get
				{
					return this.map.Count;
				}
			}

			bool ICollection<string>.IsReadOnly
			{
				get
				{
					return true;
				}
			}

			public void Clear()
			{
				throw new NotImplementedException();
			}

			void ICollection<string>.Add(string item)
			{
				throw new NotImplementedException();
			}

			bool ICollection<string>.Contains(string item)
			{
				// Checks membership by scanning every value through the enumerator, so the cost
				// grows with the size of the map.
				foreach (string otherItem in (ICollection<string>)this)
				{
					if (otherItem.Equals(item))
						return true;
				}
				return false;
			}

			void ICollection<string>.CopyTo(string[] array, int arrayIndex)
			{
				throw new NotImplementedException();
			}

			IEnumerator<string> IEnumerable<string>.GetEnumerator()
			{
				return new ValueCollectionEnumerator(this.map);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<string>)this).GetEnumerator();
			}

			bool ICollection<string>.Remove(string item)
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Uses the same position walk as NativeMapEnumerator but yields only the values.
		/// </summary>
		private class ValueCollectionEnumerator : IEnumerator<string>
		{
			private readonly StringMap map;
			private int it;
			private int end;

			public ValueCollectionEnumerator(StringMap map)
			{
				this.map = map;
				this.it = -1;
				this.end = map.NativeGetEnd();
			}

			public string Current
			{
				get
				{
					return map.NativeGetValue(it);
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return this.Current;
				}
			}

			public void Dispose()
			{
				// no explicit actions necessary
			}

			public bool MoveNext()
			{
				if (it == end)
					return false;

				if (it == -1)
					it = map.NativeGetBegin();
				else
					it = map.NativeGetNext(it);

				return it != end;
			}

			public void Reset()
			{
				it = -1;
			}
		}

		private class KeyCollection : ICollection<string>
		{
			private readonly StringMap map;

			public KeyCollection(StringMap map)
			{
				this.map = map;
			}

			public int Count
			{
				get
				{
					return this.map.Count;
				}
			}

			bool ICollection<string>.IsReadOnly
			{
				get
				{
					return true;
				}
			}

			public void Clear()
			{
				throw new NotImplementedException();
			}

			void ICollection<string>.Add(string item)
			{
				throw new NotImplementedException();
			}

			bool ICollection<string>.Contains(string item)
			{
				// Unlike the value check, a key check is a single native lookup with no scan.
				return this.map.ContainsKey(item);
			}

			void ICollection<string>.CopyTo(string[] array, int arrayIndex)
			{
				throw new NotImplementedException();
			}

			IEnumerator<string> IEnumerable<string>.GetEnumerator()
			{
				return new KeyCollectionEnumerator(this.map);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<string>)this).GetEnumerator();
			}

			bool ICollection<string>.Remove(string item)
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Uses the same position walk as NativeMapEnumerator but yields only the keys.
		/// </summary>
		private class KeyCollectionEnumerator : IEnumerator<string>
		{
			private readonly StringMap map;
			private int it;
			private int end;

			public KeyCollectionEnumerator(StringMap map)
			{
				this.map = map;
				this.it = -1;
				this.end = map.NativeGetEnd();
			}

			public string Current
			{
				get
				{
					return map.NativeGetKey(it);
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return this.Current;
				}
			}

			public void Dispose()
			{
				// no explicit actions necessary
			}

			public bool MoveNext()
			{
				if (it == end)
					return false;

				if (it == -1)
					it = map.NativeGetBegin();
				else
					it = map.NativeGetNext(it);

				return it != end;
			}

			public void Reset()
			{
				it = -1;
			}
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return new NativeMapEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
		{
			// Goes through the checked Add, so adding a pair whose key already exists throws.
			this.Add(item.Key, item.Value);
		}

		public void Clear()
		{
			if (!Ptx_StringMap_Clear(this.Handle))
				NativeBase.ThrowLastError(false);
		}

		bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
		{
			string value;
			// The static Equals treats two nulls as equal, so a pair with a null value matches a
			// stored entry whose value reads back as null.
			return TryGetValue(item.Key, out value) && Equals(value, item.Value);
		}

		void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException("array");
			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException("arrayIndex", "arrayIndex can not be less than zero.");
			// Rejects the call up front if the entries would run past the end of the array, before
			// anything is written.
			if (arrayIndex + this.Count > array.Length)
				throw new ArgumentException("The number of elements in the list is greater than the number of elements that the array can contain.");

			int currArrayIndex = arrayIndex;
			int begin = NativeGetBegin();
			int end = this.NativeGetEnd();
			// Entries are copied in native position order, from begin up to but not including end.
			while (begin != end)
			{
				array[currArrayIndex++] = new KeyValuePair<string, string>(NativeGetKey(begin), NativeGetValue(begin));
				begin = NativeGetNext(begin);
			}
		}

		bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
		{
			string value;
			// Because of short-circuiting, the entry is removed only when the key exists and its
			// stored value equals the given one.
			return TryGetValue(item.Key, out value) && Equals(value, item.Value) && Remove(item.Key);
		}

		public int Count
		{
			get
			{
				int count = Ptx_StringMap_GetCount(this.Handle);
				// A negative count is the native failure signal.
				if (count < 0)
					NativeBase.ThrowLastError(false);
				return count;
			}
		}

		private int NativeGetBegin()
		{
			int begin = Ptx_StringMap_GetBegin(this.Handle);
			// For these position helpers, -1 is the error sentinel; other values are positions
			// passed back to the native side as they are.
			if (begin == -1)
				NativeBase.ThrowLastError(false);
			return begin;
		}

		private int NativeGetEnd()
		{
			int end = Ptx_StringMap_GetEnd(this.Handle);
			if (end == -1)
				NativeBase.ThrowLastError(false);
			return end;
		}

		private int NativeGetNext(int it)
		{
			int next = Ptx_StringMap_GetNext(this.Handle, it);
			if (next == -1)
				NativeBase.ThrowLastError(false);
			return next;
		}

		private int NativeGet(string key)
		{
			int it = Ptx_StringMap_GetW(this.Handle, key);
			// A -1 result with ItemNotFound as the last error is an ordinary miss and is returned
			// as -1. A -1 with any other error code throws.
			if (it == -1 && NativeBase.Ptx_GetLastError() != (int)ErrorCode.ItemNotFound)
				NativeBase.ThrowLastError(false);
			return it;
		}

		public bool IsReadOnly
		{
			get;
			set;
		}

		public bool ContainsKey(string key)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			return NativeGet(key) != -1;
		}

		public void Add(string key, string value)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			// Add checks for an existing key before calling SetW, whereas the indexer setter calls
			// SetW without this check.
			if (ContainsKey(key))
				throw new ArgumentException(string.Format("The key {0} already exists.", key), "key");
			if (!Ptx_StringMap_SetW(this.Handle, key, value))
				NativeBase.ThrowLastError(false);
		}

		public bool Remove(string key)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			// Removal takes two steps: look up the key's position, then remove the entry at that
			// position. A miss returns false without a native remove.
			int it = NativeGet(key);
			if (it == -1)
				return false;
			if (!Ptx_StringMap_Remove(this.Handle, it))
				NativeBase.ThrowLastError(false);
			return true;
		}

		private string NativeGetKey(int it)
		{
			// Uses the same size-then-fill pattern as Sdk.Version, applied to the key at position
			// it.
			UIntPtr size = Ptx_StringMap_GetKeyW(this.Handle, it, null, UIntPtr.Zero);
			if (size == UIntPtr.Zero)
				NativeBase.ThrowLastError(false);
			StringBuilder strBuilder = new StringBuilder((int)size.ToUInt32());
			Ptx_StringMap_GetKeyW(this.Handle, it, strBuilder, size);
			return strBuilder.ToString();
		}

		private string NativeGetValue(int it)
		{
			UIntPtr size = Ptx_StringMap_GetValueW(this.Handle, it, null, UIntPtr.Zero);
			if (size == UIntPtr.Zero)
			{
				// If ThrowLastError(true) returns instead of throwing, the value is reported as
				// null, which is how a missing value surfaces.
				NativeBase.ThrowLastError(true);
				return null;
			}
			StringBuilder strBuilder = new StringBuilder((int)size.ToUInt32());
			Ptx_StringMap_GetValueW(this.Handle, it, strBuilder, size);
			return strBuilder.ToString();
		}

		public bool TryGetValue(string key, out string value)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			int it = NativeGet(key);
			if (it == -1)
			{
				// On a miss, value is set to null and false is returned; exceptions come only from
				// a null key or a native error.
				value = null;
				return false;
			}
			value = NativeGetValue(it);
			return true;
		}

		public string this[string key]
		{
			get
			{
				if (key == null)
					throw new ArgumentNullException("key");
				int it = NativeGet(key);
				// Unlike TryGetValue, the getter throws KeyNotFoundException when the key is
				// missing.
				if (it == -1)
					throw new KeyNotFoundException();
				return NativeGetValue(it);
			}
			set
			{
				if (key == null)
					throw new ArgumentNullException("key");
				// No existence check is made here, so the setter sends both new and existing keys
				// straight to SetW.
				if (!Ptx_StringMap_SetW(this.Handle, key, value))
					NativeBase.ThrowLastError(false);
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				// A new view is created on each call, and it reflects the map's current contents
				// rather than a snapshot.
				return new KeyCollection(this);
			}
		}

		public ICollection<string> Values
		{
			get
			{
				return new ValueCollection(this);
			}
		}
	}

#pragma warning restore 1591
}
