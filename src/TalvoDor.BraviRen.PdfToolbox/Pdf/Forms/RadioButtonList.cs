using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    /// <summary>
    /// List of radio button fields, usually obtained by iterating the 'Buttons' property of a RadioButtonGroup object.
    /// </summary>
	public class RadioButtonList : NativeObject, IList<RadioButton>
	{
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.IntPtr PtxPdfForms_RadioButtonList_Get(System.IntPtr handle, System.Int32 index);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern int PtxPdfForms_RadioButtonList_GetCount(System.IntPtr handle);
	
		internal RadioButtonList(System.IntPtr handle) : base(handle)
		{
		}
	
		internal static RadioButtonList CreateDynamicObject(System.IntPtr handle)
		{
			return new RadioButtonList(handle);
		}


		/// <summary>
		/// Always true. Every mutating member below throws NotSupportedException.
		/// </summary>
		public bool IsReadOnly { get { return true; } }

		public IEnumerator<RadioButton> GetEnumerator()
		{
			// The enumerator reads through the indexer, so each element costs one native call and
			// gets a fresh wrapper.
			return new NativeListEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void ICollection<RadioButton>.Add(RadioButton item)
		{
			throw new NotSupportedException("Add is not implemented for this list.");
		}

		void ICollection<RadioButton>.Clear()
		{
			throw new NotSupportedException("Clear is not implemented for this list.");
		}

		public bool Contains(RadioButton item)
		{
			// Linear scan through IndexOf, costing one native call per element until a match is
			// found.
			return IndexOf(item) != -1;
		}

		/// <summary>
		/// Safely copies a range of elements of this list to the specified array.
		/// </summary>
		/// <param name="array">The array.</param>
		/// <param name="arrayIndex">The index in the target array to copy the range to.</param>
		/// <exception cref="PdfToolboxException">Thrown for any exception depending on this list.</exception>
		/// <exception cref="ArgumentNullException">Thrown if the array to copy to is a null argument.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the array index is less than zero.</exception>
		/// <exception cref="ArgumentException">
		/// When copying the contents of this list from the 'arrayIndex',
		/// there exists no valid subrange of the array.
		/// </exception>
		public void CopyTo(RadioButton[] array, int arrayIndex)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}
			if (arrayIndex < 0)
			{
				throw new ArgumentOutOfRangeException("arrayIndex", "arrayIndex can not be less than zero.");
			}
			// Example: arrayIndex 2 with Count 3 needs at least 5 slots, so an array of length 4
			// is rejected.
			if (arrayIndex + Count > array.Length)
			{
				throw new ArgumentException("The number of elements in the list exceeds the size of the array.");
			}
			var nextArrayIndex = arrayIndex;
			// Count is read from the native side on every iteration, not once before the loop.
			for (int i = 0; i < Count; i++)
			{
				array[nextArrayIndex++] = this[i];
			}
		}

		bool ICollection<RadioButton>.Remove(RadioButton item)
		{
			throw new NotSupportedException("Remove is not implemented for this list.");
		}

		public int Count
		{
			get
			{
				var __ret = PtxPdfForms_RadioButtonList_GetCount(Handle);
				// -1 is the native failure sentinel for the count.
				if (__ret == -1)
				{
					NativeBase.ThrowLastError(false);
				}
				return __ret;
			}
		}

		public int IndexOf(RadioButton item)
		{
			// The count is read without the -1 check. A -1 result leaves the loop empty, and the
			// method returns -1 instead of throwing.
			var __size = PtxPdfForms_RadioButtonList_GetCount(Handle);
			for (var i = 0; i < __size; i++)
			{
				// The match is decided by Equals on a newly created wrapper, so it rests on how
				// NativeObject defines equality.
				if (this[i].Equals(item))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Public, unlike the other mutators, but it always throws.
		/// </summary>
		public void Insert(int index, RadioButton item)
		{
			throw new NotSupportedException("Insert is not implemented for this list.");
		}

		void IList<RadioButton>.RemoveAt(int index)
		{
			throw new NotSupportedException("Remove is not implemented for this list.");
		}

		/// <summary>
		/// Safely access an element of this list.
		/// </summary>
		/// <param name="index">Index of the element to retrieve.</param>
		/// <returns>The element at the 'index'-th position.</returns>
		/// <exception cref="PdfToolboxException">Thrown for any exception depending on this list.</exception>
		public RadioButton this[int index]
		{
			get
			{
				// The index is passed on unchecked. Range errors come back as a zero handle and
				// are raised below.
				var __ret = PtxPdfForms_RadioButtonList_Get(Handle, index);
				// The call cannot return null if it succeeded.
				if (__ret == System.IntPtr.Zero)
				{
					NativeBase.ThrowLastError(false);
				}
				return RadioButton.CreateDynamicObject(__ret);
			}
			set
			{
				throw new NotSupportedException("Set is not implemented for this list.");
			}
		}

		private class NativeListEnumerator : IEnumerator<RadioButton>
		{
			private readonly IList<RadioButton> list;
			/// <summary>
			/// Starts at -1 so the first MoveNext moves to element 0.
			/// </summary>
			private int index = -1;

			public NativeListEnumerator(IList<RadioButton> list)
			{
				this.list = list;
			}

			public void Dispose()
			{
			}

			/// <summary>
			/// Count is re-read on every step, so the end of the enumeration follows the current
			/// native size.
			/// </summary>
			public bool MoveNext() { return ++index < list.Count; }
			public void Reset() { index = -1; }

			public RadioButton Current { get { return list[index]; } }
			object IEnumerator.Current { get { return Current; } }
		}
    }
}
