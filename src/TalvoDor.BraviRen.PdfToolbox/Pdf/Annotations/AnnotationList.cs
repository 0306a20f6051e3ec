using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// List of Annotations.
    /// </summary>
    public class AnnotationList : NativeObject, IList<Annotation>
    {
        /// <summary>
        /// Wraps a native list handle. Items are fetched from native code on each access, never
        /// cached here.
        /// </summary>
        internal AnnotationList(IntPtr handle) : base(handle)
        {
        }

        internal static AnnotationList CreateDynamicObject(IntPtr handle)
        {
            return new AnnotationList(handle);
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfAnnots_AnnotationList_Get(IntPtr handle, int index);

        /// <summary>
        /// Returns annotation at specified index.
        /// </summary>
        /// <value>
        /// Annotation at index.
        /// </value>
        public Annotation this[int index]
        {
            get
            {
                // The index goes to native code unchecked. An out-of-range index shows up as a
                // zero handle and the error check.
                IntPtr ptr = PtxPdfAnnots_AnnotationList_Get(Handle, index);
                if (ptr == IntPtr.Zero)
                    NativeBase.ThrowLastError();
                // Each access builds a new wrapper, so two reads of the same index give two
                // distinct objects.
                return Annotation.CreateDynamicObject(ptr);
            }
            // Only the getter is supported; assigning through the indexer always throws.
            set => throw new NotSupportedException("Set is not implemented for this list.");
        }

        /// <summary>
        /// Returns an enumerator over the list of annotations.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Collections.Generic.IEnumerator{Annotation}" /> over the list of annotations.
        /// </returns>
        public IEnumerator<Annotation> GetEnumerator()
        {
            // The enumerator reads Count and the indexer on every step, so it follows changes made
            // to the list while iterating.
            return new NativeListEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int PtxPdfAnnots_AnnotationList_GetCount(IntPtr handle);

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get
            {
                // -1 is the failure signal; an empty list gives 0.
                int count = PtxPdfAnnots_AnnotationList_GetCount(Handle);
                if (count == -1)
                    NativeBase.ThrowLastError();
                return count;
            }
        }


        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfAnnots_AnnotationList_Add(IntPtr handle, IntPtr obj);

        /// <summary>
        /// Adds an item to the <see cref="AnnotationList" />.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="AnnotationList" />.</param>
        public void Add(Annotation item)
        {
            // Rejected here so no zero handle is passed to the native add.
            if (item == null)
                throw new ArgumentNullException("item");

            if (!PtxPdfAnnots_AnnotationList_Add(
                Handle,
                item.Handle))
                NativeBase.ThrowLastError();
        }

        void ICollection<Annotation>.Clear()
        {
            throw new NotSupportedException("Clear is not implemented for this list.");
        }

        /// <summary>
        /// Determines whether the <see cref="AnnotationList" /> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="AnnotationList" />.</param>
        /// <returns>
        /// true if item is found in the list;
        ///  otherwise, false.
        /// </returns>
        public bool Contains(Annotation item)
        {
            // Uses the same search as IndexOf, so it matches on Equals against freshly created
            // wrappers.
            return !(IndexOf(item) == -1);
        }

        /// <summary>
        /// Copies the elements of the <see cref="AnnotationList" /> to an <see cref="System.Array" />,
        /// starting at a particular <see cref="System.Array" /> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="System.Array" /> that is the destination of the elements
        /// copied from the member collection. The <see cref="System.Array" /> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="array" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="arrayIndex" /> is less than zero.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// The number of elements in the <see cref="AnnotationList" />
        /// is greater than the available space from <paramref name="arrayIndex" /> to the end of the destination <paramref name="array" />.
        /// </exception>
        public void CopyTo(Annotation[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            // Both bounds are checked before copying, so a too-small array throws without writing
            // any element.
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException("arrayIndex", "arrayIndex can not be less than zero.");
            if (arrayIndex + Count > array.Length)
                throw new ArgumentException(
                    "The number of elements in the list exceeds the size of the array.");

            var j = arrayIndex;
            // Count is read again on each pass; each element is a new wrapper from the indexer.
            for (var i = 0; i < Count; i++)
            {
                array[j++] = this[i];
            }
        }

        bool ICollection<Annotation>.Remove(Annotation item)
        {
            throw new NotSupportedException("Remove is not implemented for this list.");
        }

        /// <summary>
        /// Gets a value indicating whether this list is read-only
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="AnnotationList" />.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="AnnotationList" />.</param>
        /// <returns>
        /// The index of <paramref name="item" /> if found in the list;
        /// otherwise, -1.
        /// </returns>
        public int IndexOf(Annotation item)
        {
            // The native count is fetched on every pass, unlike the Count property; its -1 failure
            // value ends the loop at once.
            for (var i = 0; i < PtxPdfAnnots_AnnotationList_GetCount(Handle); i++)
            {
                // Compares a new wrapper for each index with the item, so the result depends on
                // how Equals treats two wrappers.
                if (this[i].Equals(item))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Inserting is not supported for this list.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        public void Insert(int index, Annotation item)
        {
            throw new NotSupportedException("Insert is not implemented for this list.");
        }

        void IList<Annotation>.RemoveAt(int index)
        {
            throw new NotSupportedException("Remove is not implemented for this list.");
        }

        private class NativeListEnumerator : IEnumerator<Annotation>
        {
            private readonly IList<Annotation> list;
            /// <summary>
            /// Starts before the first item; MoveNext moves to 0 before Current is first read.
            /// </summary>
            private int index = -1;

            public NativeListEnumerator(IList<Annotation> list)
            {
                this.list = list;
            }

            public void Dispose()
            {
                // nothing to dispose here
            }

            public bool MoveNext()
            {
                // Checks against the live count each time, so growth during enumeration is seen.
                return ++index < list.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            /// <summary>
            /// Fetches from the list on every read; repeated reads give different wrapper objects.
            /// </summary>
            public Annotation Current => list[index];

            object IEnumerator.Current => Current;
        }
    }
}
