/*
 * Exposes a native map from string keys to form field nodes as a .NET IDictionary, sending every
 * read and write to PdfToolbox entry points through the handle held by NativeObject. Lookup, the
 * indexer, TryGetValue, ContainsKey and Add work on single keys. Enumeration, CopyTo and the Keys
 * and Values views walk native integer iterators, starting at GetBegin and calling GetNext until
 * the position equals GetEnd. Nothing is cached on the managed side, so each read of a key or
 * value makes fresh native calls and each value comes back as a new FieldNode wrapper. Clear and
 * Remove throw NotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	public class FieldNodeMap : NativeObject, IDictionary<string, FieldNode>
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern IntPtr PtxPdfForms_FieldNodeMap_LookupW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string identifierPath);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern int PtxPdfForms_FieldNodeMap_GetCount(IntPtr handle);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern int PtxPdfForms_FieldNodeMap_GetBegin(IntPtr handle);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern int PtxPdfForms_FieldNodeMap_GetEnd(IntPtr handle);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern int PtxPdfForms_FieldNodeMap_GetNext(IntPtr handle, int it);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern int PtxPdfForms_FieldNodeMap_GetW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string key);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern UIntPtr PtxPdfForms_FieldNodeMap_GetKeyW(IntPtr handle, int it, StringBuilder? buffer, UIntPtr size);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern IntPtr PtxPdfForms_FieldNodeMap_GetValue(IntPtr handle, int it);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_FieldNodeMap_SetW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string key, IntPtr obj);

		internal FieldNodeMap(IntPtr handle) : base(handle)
		{
		}

		internal static FieldNodeMap CreateDynamicObject(IntPtr handle)
		{
			return new FieldNodeMap(handle);
		}

		/// <summary>
		/// Resolves an identifier path through its own native call rather than the keyed get used
		/// by the indexer. A zero pointer means failure and is passed to ThrowLastError.
		/// </summary>
		public FieldNode Lookup(string identifierPath)
		{
			IntPtr retPtr = PtxPdfForms_FieldNodeMap_LookupW(this.Handle, identifierPath);

			if (retPtr == IntPtr.Zero)
				NativeBase.ThrowLastError();

			return FieldNode.CreateDynamicObject(retPtr);
		}

		public IEnumerator<KeyValuePair<string, FieldNode>> GetEnumerator()
		{
			return new NativeMapEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void ICollection<KeyValuePair<string, FieldNode>>.Add(KeyValuePair<string, FieldNode> item)
		{
			this.Add(item.Key, item.Value);
		}

		void ICollection<KeyValuePair<string, FieldNode>>.Clear()
		{
			throw new NotSupportedException("Clear is not implemented for this map.");
		}

		bool ICollection<KeyValuePair<string, FieldNode>>.Contains(KeyValuePair<string, FieldNode> item)
		{
			// Matches only when the key is present and the stored node, freshly wrapped by
			// NativeGetValue, equals item.Value under FieldNode.Equals.
			return TryGetValue(item.Key, out FieldNode? value) && value!.Equals(item.Value);
		}

		void ICollection<KeyValuePair<string, FieldNode>>.CopyTo(KeyValuePair<string, FieldNode>[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(arrayIndex), "arrayIndex can not be less than zero.");
			// Room check: with arrayIndex 3, Count 2 and an array of length 4, 3 + 2 = 5 exceeds
			// 4, so the method throws before anything is written.
			if (arrayIndex + Count > array.Length)
				throw new ArgumentException("The number of elements in the list is greater than the number of elements that the array can contain.");

			int idx = arrayIndex;
			// Walks the native iterator directly instead of using the enumerator, copying entries
			// in native order starting at arrayIndex.
			int it = this.NativeGetBegin();
			int end = this.NativeGetEnd();
			while (it != end)
			{
				array[idx++] = new KeyValuePair<string, FieldNode>(NativeGetKey(it)!, NativeGetValue(it)!);
				it = this.NativeGetNext(it);
			}
		}

		bool ICollection<KeyValuePair<string, FieldNode>>.Remove(KeyValuePair<string, FieldNode> item)
		{
			throw new NotSupportedException("Remove is not implemented for this map.");
		}

		public int Count
		{
			get
			{
				// A negative count signals a native failure, while zero is a valid empty map.
				int count = PtxPdfForms_FieldNodeMap_GetCount(this.Handle);

				if (count < 0)
					NativeBase.ThrowLastError();

				return count;
			}
		}

		public bool IsReadOnly { get; set; }

		public bool ContainsKey(string key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			// NativeGet returns -1 for a missing key without throwing, so this is a plain presence
			// test.
			return NativeGet(key) != -1;
		}

		public void Add(string key, FieldNode value)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			// The duplicate check runs before the value null check, so an existing key is reported
			// even when value is null.
			if (this.ContainsKey(key))
				throw new ArgumentException(string.Format("The key {0} already exists.", key), nameof(key));

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			// A false result from the native set is treated as failure and reported through
			// ThrowLastError.
			if (!PtxPdfForms_FieldNodeMap_SetW(this.Handle, key, value.Handle))
				NativeBase.ThrowLastError();
		}

		bool IDictionary<string, FieldNode>.Remove(string key)
		{
			throw new NotSupportedException("Remove is not implemented for this map.");
		}

		public bool TryGetValue(string key, out FieldNode? value)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			// NativeGet has already raised any error other than ItemNotFound, so -1 here stands
			// for an absent key.
			int it = NativeGet(key);

			if (it == -1)
			{
				value = null;
				return false;
			}

			value = NativeGetValue(it);
			return true;
		}

		public FieldNode this[string key]
		{
			get
			{
				if (key == null)
					throw new ArgumentNullException(nameof(key));

				int it = NativeGet(key);
				// A missing key raises KeyNotFoundException, whereas TryGetValue reports the same
				// case by returning false.
				if (it == -1)
					throw new KeyNotFoundException();

				return NativeGetValue(it)!;

			}
			set
			{
				if (key == null)
					throw new ArgumentNullException(nameof(key));
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				// Unlike Add, the setter makes no ContainsKey check and passes any key straight to
				// the native set call.
				if (!PtxPdfForms_FieldNodeMap_SetW(this.Handle, key, value.Handle))
					NativeBase.ThrowLastError();
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				// Returns a new live view over this map on each access. The view holds no copy of
				// the keys.
				return new KeyCollection(this);
			}
		}

		public ICollection<FieldNode> Values
		{
			get
			{
				return new ValueCollection(this);
			}
		}

		/// <summary>
		/// Native iterator positions are plain ints with -1 reserved for failure, and all three
		/// iterator helpers share that check.
		/// </summary>
		private int NativeGetBegin()
		{
			int it = PtxPdfForms_FieldNodeMap_GetBegin(this.Handle);

			if (it == -1)
				NativeBase.ThrowLastError();

			return it;
		}

		private int NativeGetEnd()
		{
			int it = PtxPdfForms_FieldNodeMap_GetEnd(this.Handle);

			if (it == -1)
				NativeBase.ThrowLastError();

			return it;
		}

		private int NativeGetNext(int it)
		{
			int it2 = PtxPdfForms_FieldNodeMap_GetNext(this.Handle, it);

			if (it2 == -1)
				NativeBase.ThrowLastError();

			return it2;
		}

		private int NativeGet(string key)
		{
			int it = PtxPdfForms_FieldNodeMap_GetW(this.Handle, key);

			// A result of -1 alone is ambiguous. When the last error is ItemNotFound it means an
			// absent key and is returned to the caller as -1, and any other error code is raised.
			if (it == -1 && NativeBase.Ptx_GetLastError() != (int)ErrorCode.ItemNotFound)
				NativeBase.ThrowLastError();

			return it;
		}

		private string? NativeGetKey(int it)
		{
			// Two-step read: the first call, with no buffer and size zero, yields the needed
			// length, and a zero length signals an error. The second call fills a StringBuilder
			// created with that capacity.
			UIntPtr length = PtxPdfForms_FieldNodeMap_GetKeyW(this.Handle, it, null, UIntPtr.Zero);

			if (length == UIntPtr.Zero)
				NativeBase.ThrowLastError();

			StringBuilder text = new StringBuilder((int)length.ToUInt32());
			PtxPdfForms_FieldNodeMap_GetKeyW(this.Handle, it, text, length);

			return text.ToString();
		}

		private FieldNode? NativeGetValue(int it)
		{
			IntPtr retPtr = PtxPdfForms_FieldNodeMap_GetValue(this.Handle, it);

			if (retPtr == IntPtr.Zero)
				NativeBase.ThrowLastError();

			return FieldNode.CreateDynamicObject(retPtr);
		}

		/// <summary>
		/// Walks the map lazily. The position starts at -1, meaning not started, and the end
		/// position is read once at construction. Current turns the current position into a key and
		/// a fresh FieldNode on every access.
		/// </summary>
		private class NativeMapEnumerator : IEnumerator<KeyValuePair<string, FieldNode>>
		{
			readonly FieldNodeMap map;
			int it;
			readonly int end;

			public NativeMapEnumerator(FieldNodeMap map)
			{
				this.map = map;

				it = -1;
				this.end = map.NativeGetEnd();
			}

			public void Dispose()
			{
			}

			/// <summary>
			/// The first call fetches the begin position and later calls advance with GetNext. Once
			/// the end is reached the position stays there and every further call returns false.
			/// For a map with two entries the calls return true, true, false. For an empty map,
			/// begin equals end, so the first call returns false.
			/// </summary>
			public bool MoveNext()
			{
				if (it == end)
					return false;

				if (it == -1)
					it = map.NativeGetBegin();
				else
					it = map.NativeGetNext(it);

				if (it == end)
					return false;
				else
					return true;
			}

			public void Reset()
			{
				// Going back to -1 makes the next MoveNext start again from GetBegin.
				it = -1;
			}

			public KeyValuePair<string, FieldNode> Current
			{
				get
				{
					return new KeyValuePair<string, FieldNode>(map.NativeGetKey(it)!, map.NativeGetValue(it)!);
				}
			}

			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}
		}

		/// <summary>
		/// Read-only view of the map's values. Count and enumeration go to the map on each use, and
		/// Clear, Add, CopyTo and Remove throw NotSupportedException.
		/// </summary>
		private class ValueCollection : ICollection<FieldNode>
		{
			readonly FieldNodeMap map;

			public ValueCollection(FieldNodeMap map)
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

			bool ICollection<FieldNode>.IsReadOnly { get { return true; } }

			public void Clear()
			{
				throw new NotSupportedException();
			}

			void ICollection<FieldNode>.Add(FieldNode item)
			{
				throw new NotSupportedException();
			}

			bool ICollection<FieldNode>.Contains(FieldNode item)
			{
				// Linear scan over every value, comparing each with FieldNode.Equals.
				foreach (FieldNode val in this)
				{
					if (val.Equals(item))
						return true;
				}
				return false;
			}

			void ICollection<FieldNode>.CopyTo(FieldNode[] array, int arrayIndex)
			{
				throw new NotSupportedException();
			}

			IEnumerator<FieldNode> IEnumerable<FieldNode>.GetEnumerator()
			{
				return new ValueCollectionEnumerator(this.map);
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<FieldNode>)this).GetEnumerator();
			}

			bool ICollection<FieldNode>.Remove(FieldNode item)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Uses the same iterator scheme as NativeMapEnumerator, but Current reads only the value
		/// at the current position.
		/// </summary>
		private class ValueCollectionEnumerator : IEnumerator<FieldNode>
		{
			readonly FieldNodeMap map;
			int it;
			readonly int end;

			public ValueCollectionEnumerator(FieldNodeMap map)
			{
				this.map = map;

				this.it = -1;
				this.end = map.NativeGetEnd();
			}

			public FieldNode Current
			{
				get
				{
					return map.NativeGetValue(it)!;
				}
			}

			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				if (it == end)
					return false;

				if (it == -1)
					it = map.NativeGetBegin();
				else
					it = map.NativeGetNext(it);

				if (it == end)
					return false;
				else
					return true;
			}

			public void Reset()
			{
				it = -1;
			}
		}

		/// <summary>
		/// Read-only view of the keys. Contains uses the map's keyed lookup instead of scanning, so
		/// a null item throws ArgumentNullException.
		/// </summary>
		private class KeyCollection : ICollection<string>
		{
			readonly FieldNodeMap map;

			public KeyCollection(FieldNodeMap map)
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

			bool ICollection<string>.IsReadOnly { get { return true; } }

			public void Clear()
			{
				throw new NotSupportedException();
			}

			void ICollection<string>.Add(string item)
			{
				throw new NotSupportedException();
			}

			bool ICollection<string>.Contains(string item)
			{
				return this.map.ContainsKey(item);
			}

			void ICollection<string>.CopyTo(string[] array, int arrayIndex)
			{
				throw new NotSupportedException();
			}

			IEnumerator<string> IEnumerable<string>.GetEnumerator()
			{
				return new KeyCollectionEnumerator(this.map);
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<string>)this).GetEnumerator();
			}

			bool ICollection<string>.Remove(string item)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Uses the same iterator scheme as NativeMapEnumerator, reading only the key through the
		/// two-step NativeGetKey.
		/// </summary>
		private class KeyCollectionEnumerator : IEnumerator<string>
		{
			readonly FieldNodeMap map;
			int it;
			readonly int end;

			public KeyCollectionEnumerator(FieldNodeMap map)
			{
				this.map = map;

				this.it = -1;
				this.end = map.NativeGetEnd();
			}

			public string Current
			{
				get
				{
					return map.NativeGetKey(it)!;
				}
			}

			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				if (it == end)
					return false;

				if (it == -1)
					it = map.NativeGetBegin();
				else
					it = map.NativeGetNext(it);

				if (it == end)
					return false;
				else
					return true;
			}

			public void Reset()
			{
				it = -1;
			}
		}
	}
}
