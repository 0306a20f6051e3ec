/*
 * Presents a native outline item list as a read-only IList<OutlineItem>. Count and the indexer
 * each call the native library and throw its last error on failure. Enumeration, IndexOf, Contains
 * and CopyTo are all built on those two, so each of their steps calls into the library again.
 * Members that would change the list throw NotSupportedException, and most of them are explicit
 * interface implementations, so they stay off the class's public surface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
	/// <summary> A read-only ordered collection of outline items (bookmarks). </summary>
	public class OutlineItemList : NativeObject, IList<OutlineItem>
	{
		private class NativeListEnumerator : IEnumerator<OutlineItem>
		{
			private readonly IList<OutlineItem> list;
			/// <summary>
			/// Starts before the first item; MoveNext increments first, so its first call moves to
			/// index 0.
			/// </summary>
			private int index = -1;

			public NativeListEnumerator(IList<OutlineItem> list)
			{
				this.list = list;
			}

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				// Count is read again on each call, e.g. with 2 items MoveNext returns true for 0
				// and 1 and false at 2.
				return ++index < list.Count;
			}

			public void Reset()
			{
				index = -1;
			}

			public OutlineItem Current
			{
				// Reads through the list indexer each time, so every access yields a new
				// OutlineItem wrapper.
				get { return list[index]; }
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}
		}

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern IntPtr PtxPdfNav_OutlineItemList_Get(IntPtr handle, int index);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern int PtxPdfNav_OutlineItemList_GetCount(IntPtr handle);

		internal OutlineItemList(IntPtr handle) : base(handle) { }

		internal static OutlineItemList CreateDynamicObject(IntPtr handle)
		{
			return new OutlineItemList(handle);
		}

		public IEnumerator<OutlineItem> GetEnumerator()
		{
			return new NativeListEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void ICollection<OutlineItem>.Add(OutlineItem item)
		{
			throw new NotSupportedException("The outline is read only.");
		}

		void ICollection<OutlineItem>.Clear()
		{
			throw new NotSupportedException("The outline is read only.");
		}

		public bool Contains(OutlineItem item)
		{
			// Uses IndexOf, so membership is decided by NativeObject.Equals, which asks the
			// library whether both handles stand for the same PDF object.
			return IndexOf(item) != -1;
		}

		public void CopyTo(OutlineItem[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException("array");
			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException("arrayIndex", "arrayIndex can not be less than zero.");
			// Example: Count 3, arrayIndex 2 and an array of length 4 give 5 > 4, so it throws
			// before anything is written.
			if (arrayIndex + Count > array.Length)
				throw new ArgumentException("The number of elements in the list exceeds the size of the array.");
			for (int i = 0; i < Count; ++i)
				array[arrayIndex++] = this[i];
		}

		bool ICollection<OutlineItem>.Remove(OutlineItem item)
		{
			throw new NotSupportedException("The outline is read only.");
		}

		public int Count
		{
			get
			{
				var returnValue = PtxPdfNav_OutlineItemList_GetCount(Handle);
				// -1 is the native failure value.
				if (returnValue == -1)
					NativeBase.ThrowLastError(false);
				return returnValue;
			}
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public int IndexOf(OutlineItem item)
		{
			// A linear scan; each pass calls Count and this[i] natively, and a null item never
			// matches because Equals returns false for null.
			for (int i = 0; i < Count; i++)
				if (this[i].Equals(item)) return i;
			return -1;
		}

		void IList<OutlineItem>.Insert(int index, OutlineItem item)
		{
			throw new NotSupportedException("The outline is read only.");
		}

		void IList<OutlineItem>.RemoveAt(int index)
		{
			throw new NotSupportedException("The outline is read only.");
		}

		public OutlineItem this[int index]
		{
			get
			{
				var returnValue = PtxPdfNav_OutlineItemList_Get(Handle, index);
				// A zero handle means failure; ThrowLastError(false) always throws, so a zero
				// handle is never wrapped.
				if (returnValue == IntPtr.Zero)
					NativeBase.ThrowLastError(false);
				return OutlineItem.CreateDynamicObject(returnValue);
			}
			set
			{
				throw new NotSupportedException("The outline is read only.");
			}
		}
	}
}
