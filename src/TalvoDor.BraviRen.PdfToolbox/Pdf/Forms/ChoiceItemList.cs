/*
 * Exposes a native list of choice items as IList<ChoiceItem>. Reads go through the native count
 * and indexed get. Each access to this[i] wraps the returned handle in a new ChoiceItem. Contains
 * and Remove locate items with IndexOf, which walks the list comparing with Equals. Insert and the
 * indexer setter throw NotSupportedException. Enumeration uses a private enumerator that reads
 * Count and this[i] through the IList interface, so it sees the list as it is at each step.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	/// <summary>
	/// Represents a list of <see cref="ChoiceItem"/>s.
	/// </summary>
	public class ChoiceItemList : NativeObject, IList<ChoiceItem>
	{
		/// <summary>
		/// Native list operations take the list handle plus an index or an item handle, and report
		/// failure by return value.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfForms_ChoiceItemList_Get(IntPtr handle, int index);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern int PtxPdfForms_ChoiceItemList_GetCount(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfForms_ChoiceItemList_Clear(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfForms_ChoiceItemList_Remove(IntPtr handle, int index);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfForms_ChoiceItemList_Add(IntPtr handle, IntPtr obj);

		internal ChoiceItemList(IntPtr handle) : base(handle) { }

		internal static new ChoiceItemList CreateDynamicObject(IntPtr handle)
		{
			return new ChoiceItemList(handle);
		}

		/// <summary>
		/// Returns a new enumerator over this list; it starts before the first element.
		/// </summary>
		public IEnumerator<ChoiceItem> GetEnumerator()
		{
			return new NativeListEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Add(ChoiceItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			// Adds by passing the item's native handle; a false result raises the native error.
			if (!PtxPdfForms_ChoiceItemList_Add(Handle, item.Handle))
			{
				NativeBase.ThrowLastError(false);
			}
		}

		public void Clear()
		{
			if (!PtxPdfForms_ChoiceItemList_Clear(Handle))
			{
				NativeBase.ThrowLastError(false);
			}
		}

		public bool Contains(ChoiceItem item)
		{
			// Depends on IndexOf, which returns -1 when no element matches.
			return IndexOf(item) != -1;
		}

		public void CopyTo(ChoiceItem[] array, int arrayIndex)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}
			if (arrayIndex < 0)
			{
				throw new ArgumentOutOfRangeException("arrayIndex", "arrayIndex can not be less than zero.");
			}
			// With 3 items, arrayIndex 2 and an array of length 4, the check 2 + 3 > 4 fails the
			// copy before anything is written.
			if (arrayIndex + Count > array.Length)
			{
				throw new ArgumentException("The number of elements in the list exceeds the size of the array.");
			}
			int j = arrayIndex;
			// Count and this[i] both call into native code on every iteration, and each element
			// copied is a freshly created wrapper.
			for (int i = 0; i < Count; i++)
			{
				array[j++] = this[i];
			}
		}

		public bool Remove(ChoiceItem item)
		{
			// Removal is by position, so the item is located first; when it is not found, false is
			// returned without any native call.
			var index = IndexOf(item);
			if (index == -1)
			{
				return false;
			}
			if (!PtxPdfForms_ChoiceItemList_Remove(Handle, index))
			{
				NativeBase.ThrowLastError(false);
			}
			return true;
		}

		public int Count
		{
			get
			{
				var count = PtxPdfForms_ChoiceItemList_GetCount(Handle);
				// The native count returns -1 on failure.
				if (count == -1)
				{
					NativeBase.ThrowLastError(false);
				}
				return count;
			}
		}

		public bool IsReadOnly { get; set; }

		public int IndexOf(ChoiceItem item)
		{
			// The loop reads the native count directly on each pass and compares new wrappers with
			// Equals against the given item.
			for (int i = 0; i < PtxPdfForms_ChoiceItemList_GetCount(this.Handle); i++)
			{
				if (this[i].Equals(item))
				{
					return i;
				}
			}
			return -1;
		}

		public void Insert(int index, ChoiceItem item)
		{
			throw new NotSupportedException("Insert is not supported for this list.");
		}

		public void RemoveAt(int index)
		{
			// The index goes straight to native code without any managed range check; a false
			// result raises the native error.
			if (!PtxPdfForms_ChoiceItemList_Remove(Handle, index))
			{
				NativeBase.ThrowLastError(false);
			}
		}

		public ChoiceItem this[int index]
		{
			get
			{
				// A zero handle from the native get raises the native error.
				var item = PtxPdfForms_ChoiceItemList_Get(Handle, index);
				if (item == IntPtr.Zero)
				{
					NativeBase.ThrowLastError(false);
				}
				return ChoiceItem.CreateDynamicObject(item);
			}
			set
			{
				throw new NotSupportedException("Set is not implemented for this list.");
			}
		}

		/// <summary>
		/// Used to enable IEnumerable of interface for simple enumeration.
		/// </summary>
		private class NativeListEnumerator : IEnumerator<ChoiceItem>
		{
			/// <summary>
			/// Holds the list through IList, so MoveNext and Current go through Count and the
			/// indexer.
			/// </summary>
			private readonly IList<ChoiceItem> list;
			/// <summary>
			/// Starts at -1 so that the first MoveNext moves to index 0.
			/// </summary>
			private int index = -1;

			public NativeListEnumerator(IList<ChoiceItem> list)
			{
				this.list = list;
			}

			public void Dispose() { }

			public bool MoveNext()
			{
				// Pre-increments and then compares, so for a list of 2 it returns true at 0 and 1
				// and false at 2.
				return ++index < list.Count;
			}

			public void Reset()
			{
				index = -1;
			}

			public ChoiceItem Current
			{
				// Each read of Current fetches the element again through the indexer and returns a
				// new wrapper.
				get { return list[index]; }
			}

			object System.Collections.IEnumerator.Current
			{
				get { return this.Current; }
			}
		}

	}
}
