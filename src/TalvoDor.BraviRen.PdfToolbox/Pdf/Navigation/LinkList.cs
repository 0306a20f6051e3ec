/*
 * Presents a native link list as an IList<Link> without caching anything on the managed side.
 * Count asks the native library for the current size, and the indexer fetches the item's handle
 * and passes it to Link.CreateDynamicObject, which picks Link, InternalLink, WebLink or
 * EmbeddedPdfLink from the native type code. The enumerator, IndexOf, Contains and CopyTo are all
 * built on Count and the indexer, so they reflect the list as it is at each call. Add is the only
 * change the list supports; the other mutators throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox
{
    namespace Pdf.Navigation
    {
        using PdfToolbox;

        /// <summary> An ordered collection of links. </summary>
        public class LinkList : PdfToolbox.Internal.NativeObject, IList<TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link>
        {
            /// <summary>
            /// Walks the list by position through the list's own Count and indexer, so it holds no
            /// snapshot of the items.
            /// </summary>
            private class NativeListEnumerator : IEnumerator<TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link>
            {
                private readonly IList<TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link> list;
                /// <summary>
                /// Starts before the first item, so the first MoveNext moves to index 0.
                /// </summary>
                private int index = -1;

                public NativeListEnumerator(IList<TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link> list)
                {
                    this.list = list;
                }

                public void Dispose()
                { 
                }

                /// <summary>
                /// Count is read again on every step, so links added during the loop are still
                /// visited; with an empty list the first call returns false.
                /// </summary>
                public bool MoveNext()
                {
                    return ++index < list.Count;
                }

                public void Reset()
                {
                    index = -1;
                }

                /// <summary>
                /// Each access goes back to the indexer, so reading Current twice gives two
                /// separately created wrapper objects for the same item.
                /// </summary>
                public TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link Current
                {
                    get { return list[index]; }
                }

                object System.Collections.IEnumerator.Current
                {
                    get { return Current; }
                }
            }

            /// <summary>Obtains an object with information about the specified item in the list.</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern IntPtr PtxPdfNav_LinkList_Get(IntPtr handle, int index);

            /// <summary>Obtains the number of items in the list.</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern int PtxPdfNav_LinkList_GetCount(IntPtr handle);

            /// <summary>Adds one item to the list.</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern bool PtxPdfNav_LinkList_Add(IntPtr handle, IntPtr obj);

            internal LinkList(IntPtr handle) : base(handle) { }
            internal static LinkList CreateDynamicObject(IntPtr handle)
            {
                return new LinkList(handle);
            }

            #region IEnumerator
            /// <summary>
            /// The enumerator keeps a reference to this list and reads it live, not a copy.
            /// </summary>
            public IEnumerator<TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link> GetEnumerator()
            {
                return new NativeListEnumerator(this);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            #endregion

            #region ICollection
            /// <summary>
            /// Passes the link's native handle to the native list. A false result is reported
            /// through ThrowLastError.
            /// </summary>
            public void Add(TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }

                if (!PtxPdfNav_LinkList_Add(Handle, item.Handle))
                {
                    PdfToolbox.Internal.NativeBase.ThrowLastError(false);
                }
            }

            /// <summary>
            /// Clear, Remove, RemoveAt and Insert are not supported. The explicit interface forms
            /// keep Clear, Remove and RemoveAt off the class's public members.
            /// </summary>
            void ICollection<TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link>.Clear()
            {
                throw new NotSupportedException("Clear is not implemented for this list.");
            }

            public bool Contains(TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link item)
            {
                return IndexOf(item) != -1;
            }

            /// <summary>
            /// Copies in index order, starting at arrayIndex in the target array.
            /// </summary>
            public void CopyTo(TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link[] array, int arrayIndex)
            {
                if (array == null)
                {
                    throw new ArgumentNullException("array");
                }
                if (arrayIndex < 0)
                    throw new ArgumentOutOfRangeException("arrayIndex", "arrayIndex can not be less than zero.");
                // Example: with an array of length 5, arrayIndex 3 and Count 2, 3 + 2 = 5 is not
                // greater than 5, so slots 3 and 4 are filled.
                if (arrayIndex + Count > array.Length)
                    throw new ArgumentException("The number of elements in the list exceeds the size of the array.");

                int ind = arrayIndex;
                for (int i = 0; i < Count; ++i)
                    array[ind++] = this[i];
            }

            bool ICollection<TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link>.Remove(TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link item)
            {
                throw new NotSupportedException("Remove is not implemented for this list.");
            }

            #endregion

            #region IList
            public int Count
            {
                get
                {
                    // The native call returns -1 to signal failure, so -1 is never a real size.
                    var returnValue = PtxPdfNav_LinkList_GetCount(Handle);
                    if (returnValue == -1)
                    {
                        PdfToolbox.Internal.NativeBase.ThrowLastError(false);
                    }
                    return returnValue;
                }
            }

            public bool IsReadOnly
            {
                get;
                set;
            }

            /// <summary>
            /// Matches with Link.Equals on a freshly created wrapper for each position. The native
            /// count is read again on every pass.
            /// </summary>
            public int IndexOf(TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link item)
            {
                for (int i = 0; i < PtxPdfNav_LinkList_GetCount(Handle); i++)
                    if (this[i].Equals(item)) return i;

                return -1;
            }

            public void Insert(int index, TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link item)
            {
                throw new NotSupportedException("Insert is not implemented for this list.");
            }

            void IList<TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link>.RemoveAt(int index)
            {
                throw new NotSupportedException("Remove is not implemented for this list.");
            }

            public TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link this[int index]
            {
                get
                {
                    // Index checking is left to the native side, which returns a zero handle on
                    // failure.
                    var returnValue = PtxPdfNav_LinkList_Get(Handle, index);
                    if (returnValue == IntPtr.Zero)
                    {
                        PdfToolbox.Internal.NativeBase.ThrowLastError(false);
                    }
                    // Returns null when the native type code is not one that
                    // Link.CreateDynamicObject recognises.
                    return TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Link.CreateDynamicObject(returnValue);
                }
                // Items cannot be replaced by index; only Add changes the list.
                set
                {
                    throw new NotSupportedException("Set is not implemented for this list.");
                }
            }
            #endregion
        }
    }
}
