/*
 * Presents a native list of form widgets as an IList<Widget>. Reads, Count and Add go to the
 * native library, while Clear, Remove, RemoveAt, Insert and the indexer setter throw
 * NotSupportedException. Each indexer read builds a new Widget wrapper for the native handle at
 * that position, so Contains and IndexOf depend on how Widget.Equals compares wrappers.
 * Enumeration uses NativeListEnumerator, which walks indices through Count and the indexer rather
 * than a native iterator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    public class WidgetList : NativeObject, IList<Widget>
    {
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern IntPtr PtxPdfForms_WidgetList_Get(IntPtr handle, int index);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern int PtxPdfForms_WidgetList_GetCount(IntPtr handle);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfForms_WidgetList_Add(IntPtr handle, IntPtr obj);
        
        public IEnumerator<Widget> GetEnumerator()
        {
            return new NativeListEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A null item is rejected before any native call, and then only the widget's handle is
        /// passed to the native list.
        /// </summary>
        public void Add(Widget item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!PtxPdfForms_WidgetList_Add(Handle, item.Handle))
            {
                NativeBase.ThrowLastError();
            }
        }

        void ICollection<Widget>.Clear()
        {
            throw new NotSupportedException("Clear is not implemented for this list.");
        }

        public bool Contains(Widget item)
        {
            // True when IndexOf finds a position whose wrapper equals item by Widget.Equals.
            return IndexOf(item) != -1;
        }

        public void CopyTo(Widget[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(arrayIndex), "arrayIndex can not be less than zero.");
            }

            // Example: copying 3 widgets into an array of length 4 at index 2 would need slots 2
            // to 4. Since 2 + 3 = 5 exceeds 4, this throws.
            if ((arrayIndex + Count) > array.Length)
            {
                throw new ArgumentException("The number of elements in the list exceeds the size of the array.");
            }

            int n = arrayIndex;
            // Count is read from the native side at every loop test, and each this[i] creates a
            // new wrapper.
            for (int i = 0; i < Count; ++i)
            {
                array[n++] = this[i];
            }
        }

        bool ICollection<Widget>.Remove(Widget item)
        {
            throw new NotSupportedException("Remove is not implemented for this list.");
        }

        public int Count
        {
            get
            {
                var ret = PtxPdfForms_WidgetList_GetCount(Handle);
                // -1 is the native failure sentinel for the count.
                if (ret == -1)
                {
                    NativeBase.ThrowLastError();
                }

                return ret;
            }
        }

        public bool IsReadOnly { get; set; }

        public int IndexOf(Widget item)
        {
            // The raw native count is fetched on every pass, so a failing count of -1 ends the
            // loop at once and the method returns -1 without an exception.
            for (var i = 0; i < PtxPdfForms_WidgetList_GetCount(Handle); ++i)
            {
                if (this[i].Equals(item))
                {
                    return i;
                }
            }

            return -1;
        }

        public void Insert(int index, Widget item)
        {
            throw new NotSupportedException("Insert is not implemented for this list.");
        }

        void IList<Widget>.RemoveAt(int index)
        {
            throw new NotSupportedException("Remove is not implemented for this list.");
        }

        public Widget this[int index]
        {
            get
            {
                // A zero handle is the native failure sentinel for this index.
                var ret = PtxPdfForms_WidgetList_Get(Handle, index);
                if (ret == IntPtr.Zero)
                {
                    NativeBase.ThrowLastError();
                }

                // A new Widget wrapper is created on every read, even for the same index.
                return Widget.CreateDynamicObject(ret);
            }
            set
            {
                throw new NotSupportedException("Set is not implemented for this list.");
            }
        }

        internal WidgetList(IntPtr handle) : base(handle) { }

        internal static WidgetList CreateDynamicObject(IntPtr handle)
        {
            return new WidgetList(handle);
        }

        /// <summary>
        /// Walks the list by index through Count and the indexer. With Count 2, MoveNext returns
        /// true for indices 0 and 1 and false once index reaches 2.
        /// </summary>
        private class NativeListEnumerator : IEnumerator<Widget>
        {
            private readonly IList<Widget> list;
            /// <summary>
            /// Starts at -1, so the first MoveNext moves to index 0.
            /// </summary>
            private int index = -1;

            public NativeListEnumerator(IList<Widget> list)
            {
                this.list = list;
            }

            /// <summary>
            /// Holds no native resource, so there is nothing to release.
            /// </summary>
            public void Dispose()
            { }

            public bool MoveNext()
            {
                return ++index < list.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public Widget Current
            {
                // Reading Current before the first MoveNext or after the end passes -1 or Count to
                // the indexer, and the outcome then rests on the native Get for that index.
                get { return list[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }
        }
    }
}
