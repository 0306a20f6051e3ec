/*
 * Presents a native page list as an IList<Page> whose reads always go through native calls: Count,
 * the indexer and the enumerator query the native list each time, and the indexer builds a fresh
 * Page wrapper per access. Only Add and AddRange change the list; Clear, Remove, RemoveAt, Insert
 * and the indexer setter throw NotSupportedException. Copy is the static entry that copies a page
 * list into a target document and returns the new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
  public class PageList : NativeObject, IList<Page>
  {
    internal PageList(IntPtr handle) : base(handle)
    {
    }

    internal static PageList CreateDynamicObject(IntPtr handle)
    {
      return new PageList(handle);
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern IntPtr PtxPdf_PageList_Copy(IntPtr targetDocument, IntPtr pageList, IntPtr options);

    /// <summary>
    /// Null options are passed as IntPtr.Zero, while null document or list arguments throw.
    /// NativeBase.Init runs before the native call, since a static method triggers no instance
    /// setup.
    /// </summary>
    public static PageList Copy(Document targetDocument, PageList pageList, PageCopyOptions options)
    {
      if (targetDocument == null)
        throw new ArgumentNullException(nameof(targetDocument));
      if (pageList == null)
        throw new ArgumentNullException(nameof(pageList));

      NativeBase.Init();
      var result = PtxPdf_PageList_Copy(targetDocument.Handle, pageList.Handle, options != null ? options.Handle : IntPtr.Zero);
      if (result == IntPtr.Zero)
        NativeBase.ThrowLastError(false);
      return CreateDynamicObject(result);
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern IntPtr PtxPdf_PageList_Get(IntPtr handle, int index);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int PtxPdf_PageList_GetCount(IntPtr handle);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern IntPtr PtxPdf_PageList_GetRange(IntPtr handle, int startIndex, int count);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageList_AddRange(IntPtr handle, IntPtr handleInput);

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern bool PtxPdf_PageList_Add(IntPtr handle, IntPtr obj);

    public IEnumerator<Page> GetEnumerator() { return new NativeListEnumerator(this); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    public void Add(Page item)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));

      if (!PtxPdf_PageList_Add(Handle, item.Handle))
        NativeBase.ThrowLastError(false);
    }

    void ICollection<Page>.Clear() { throw new NotSupportedException("Clear is not implemented for this list."); }
    /// <summary>
    /// Linear search through IndexOf, costing one native Get and one new Page wrapper per page
    /// checked.
    /// </summary>
    public bool Contains(Page item) { return IndexOf(item) != -1; }

    public void CopyTo(Page[] array, int arrayIndex)
    {
      if (array == null)
        throw new ArgumentNullException(nameof(array));
      if (arrayIndex < 0)
        throw new ArgumentOutOfRangeException(nameof(arrayIndex), "arrayIndex can not be less than zero.");
      // With Count 3 and an array of length 5, arrayIndex 2 fills slots 2 to 4, while arrayIndex 3
      // throws because 3 + 3 exceeds 5.
      if (arrayIndex + Count > array.Length)
        throw new ArgumentException("The number of elements in the list exceeds the size of the array.");

      var i = arrayIndex;
      // Count is re-read from native code on every pass of this loop.
      for (var j = 0; j < Count; j++)
        array[i++] = this[j];
    }

    bool ICollection<Page>.Remove(Page item) { throw new NotSupportedException("Remove is not implemented for this list."); }

    public int Count
    {
      get
      {
        var result = PtxPdf_PageList_GetCount(Handle);
        // -1 is the native error return; zero is a valid count for an empty list.
        if (result == -1)
          NativeBase.ThrowLastError(false);

        return result;
      }
    }

    public bool IsReadOnly { get; set; }

    public int IndexOf(Page item)
    {
      // Count is read once before the scan; a match depends on Page.Equals, since each this[i] is
      // a new wrapper rather than a stored instance.
      var count = PtxPdf_PageList_GetCount(Handle);
      for (var i = 0; i < count; i++)
        if (this[i].Equals(item))
          return i;
      return -1;
    }

    public void Insert(int index, Page item) { throw new NotSupportedException("Insert is not implemented for this list."); }
    void IList<Page>.RemoveAt(int index) { throw new NotSupportedException("Remove is not implemented for this list."); }

    public Page this[int index]
    {
      get
      {
        var result = PtxPdf_PageList_Get(Handle, index);
        if (result == IntPtr.Zero)
          NativeBase.ThrowLastError(false);

        return Page.CreateDynamicObject(result);
      }
      set { throw new NotSupportedException("Set is not implemented for this list."); }
    }

    public PageList GetRange(int index, int count)
    {
      // Range checks on index and count are left to the native call; a zero handle calls
      // ThrowLastError(false).
      var result = PtxPdf_PageList_GetRange(Handle, index, count);
      if (result == IntPtr.Zero)
        NativeBase.ThrowLastError(false);
      return CreateDynamicObject(result);
    }

    public void AddRange(PageList list)
    {
      if (list == null)
        throw new ArgumentNullException(nameof(list));

      if (!PtxPdf_PageList_AddRange(Handle, list.Handle))
        NativeBase.ThrowLastError(false);
    }

    /// <summary>
    /// Walks the list by index; index starts at -1 so the first MoveNext lands on 0, and each
    /// MoveNext re-reads Count, so pages added during enumeration are visited too.
    /// </summary>
    private class NativeListEnumerator : IEnumerator<Page>
    {
      private readonly IList<Page> list;
      private int index = -1;

      public NativeListEnumerator(IList<Page> list)
      {
        this.list = list;
      }

      public void Dispose() { }

      public bool MoveNext()
      {
        return ++index < list.Count;
      }

      public void Reset()
      {
        index = -1;
      }

      /// <summary>
      /// Reads the page through the list's indexer on every access, so repeated reads make repeated
      /// native calls.
      /// </summary>
      public Page Current => list[index];

      object IEnumerator.Current => Current;
    }
  }
}
