using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
   /// <summary>
   /// List of markup information
   /// </summary>
   public class MarkupInfoList : NativeObject, IList<MarkupInfo>
   {
      #region PInvoke

      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr PtxPdfAnnots_MarkupInfoList_Get(IntPtr handle, int index);

      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern int PtxPdfAnnots_MarkupInfoList_GetCount(IntPtr handle);

      #endregion

      internal MarkupInfoList(IntPtr handle) : base(handle) { }

      internal static MarkupInfoList CreateDynamicObject(IntPtr handle)
      {
         return new MarkupInfoList(handle);
      }

      #region IEnumerable

      /// <summary>
      /// Returns an enumerator for this list.
      /// </summary>
      /// <returns>The enumerator.</returns>
      public IEnumerator<MarkupInfo> GetEnumerator()
      {
         return new NativeListEnumerator(this);
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      #endregion

      #region ICollection<MarkupInfo>

      void ICollection<MarkupInfo>.Add(MarkupInfo item)
      {
         throw new NotSupportedException("Add is not implemented for this list.");
      }

      void ICollection<MarkupInfo>.Clear()
      {
         throw new NotSupportedException("Clear is not implemented for this list.");
      }

      /// <summary>
      /// Checks whether this list contains an item.
      /// </summary>
      /// <param name="item">The MarkupInfo to look for. May be null.</param>
      /// <returns>true if found, false otherwise.</returns>
      public bool Contains(MarkupInfo item)
      {
         // If not found, the index is -1.
         return IndexOf(item) != -1;
      }

      /// <summary>
      /// Copies the elements of this list into an array, starting at a particular index.
      /// </summary>
      /// <param name="array">An array. It must have enough space after the given arrayIndex to hold all elements in this list.</param>
      /// <param name="arrayIndex">The starting index in the target array.</param>
      public void CopyTo(MarkupInfo[] array, int arrayIndex)
      {
         if (array == null)
            throw new ArgumentNullException(nameof(array));
         if (arrayIndex < 0)
            throw new ArgumentOutOfRangeException(nameof(arrayIndex), "arrayIndex can not be less than zero.");
         if (arrayIndex + Count > array.Length) // eg count == 5, arrayIndex == 4 -> array.Length must have at least 9 indexes
            throw new ArgumentException("The number of elements in the list exceeds the size of the array.");

         for (var i = arrayIndex; i < arrayIndex + Count; i++)
         {
            array[i] = this[i - arrayIndex];
         }
      }

      /// <summary>
      /// Gets the number of elements in this list.
      /// </summary>
      public int Count
      {
         get
         {
            var result = PtxPdfAnnots_MarkupInfoList_GetCount(Handle);
            if (result == -1) NativeBase.ThrowLastError(false);
            return result;
         }
      }

      /// <summary>
      /// Gets a flag indicating whether this is a read-only list. 
      /// This is always true, as it is not possible to change the elements in a native list from the managed code.
      /// </summary>
      public bool IsReadOnly { get { return true; } }

      bool ICollection<MarkupInfo>.Remove(MarkupInfo item)
      {
         throw new NotSupportedException("Remove is not implemented for this list.");
      }

      #endregion

      #region IList<MarkupInfo>

      /// <summary>
      /// Returns the position of a particular element in this list.
      /// </summary>
      /// <param name="item">The element to locate. May be null.</param>
      /// <returns>The position of the element in the list, or -1 if the element is not found.</returns>
      public int IndexOf(MarkupInfo item)
      {
         for (var i = 0; i < PtxPdfAnnots_MarkupInfoList_GetCount(Handle); i++)
         {
            if (this[i].Equals(item))
               return i;
         }
         return -1;
      }

      /// <summary>
      /// Not supported.
      /// </summary>   
      public void Insert(int index, MarkupInfo item)
      {
         throw new NotSupportedException("Insert is not implemented for this list.");
      }

      void IList<MarkupInfo>.RemoveAt(int index)
      {
         throw new NotSupportedException("Remove is not implemented for this list.");
      }

      /// <summary>
      /// Gets the element at a given index.
      /// </summary>
      /// <param name="index">The index in the list.</param>
      /// <returns>The element at the index.</returns>
      public MarkupInfo this[int index]
      {
         get
         {
            var item = PtxPdfAnnots_MarkupInfoList_Get(Handle, index);
            if (item == IntPtr.Zero)
               NativeBase.ThrowLastError(false);
            return MarkupInfo.CreateDynamicObject(item);
         }
         set
         {
            throw new NotSupportedException("Set is not implemented for this list.");
         }
      }

      #endregion

      private class NativeListEnumerator : IEnumerator<MarkupInfo>
      {
         private readonly IList<MarkupInfo> list;
         private int index = -1;

         public NativeListEnumerator(IList<MarkupInfo> list)
         {
            this.list = list;
         }

         public void Dispose()
         {
            // nothing to be disposed
         }

         public bool MoveNext()
         {
            return ++index < list.Count;
         }

         public void Reset()
         {
            index = -1;
         }

         public MarkupInfo Current
         {
            get { return list[index]; }
         }

         object System.Collections.IEnumerator.Current
         {
            get { return this.Current; }
         }
      }
   }
}
