/*
 * Adds the Ungrouping setting to ContentExtractor and defines the Iterator that holds a native
 * iterator handle during enumeration. Ungrouping is read and written on the native extractor, and
 * Unspecified from the getter is treated as a possible error. Iterator keeps a reference to its
 * extractor, so MoveNext, Current and Reset all go through the extractor's private native helpers
 * with the iterator's own handle. Dispose releases that handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    public partial class ContentExtractor : NativeObject, IEnumerable<ContentElement>
    {
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern UngroupingSelection PtxPdfContent_ContentExtractor_GetUngrouping(IntPtr handle);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfContent_ContentExtractor_SetUngrouping(IntPtr handle, UngroupingSelection ungrouping);

        /// <summary>
        /// Specifies how to handle groups when iterating over the content elements.
        /// </summary>
        public UngroupingSelection Ungrouping
        {
            get
            {
                var ret =  PtxPdfContent_ContentExtractor_GetUngrouping(Handle);
                // Unspecified is the native getter's failure sentinel and is checked with
                // ThrowLastError(true) before the value is returned.
                if (ret == UngroupingSelection.Unspecified)
                {
                    NativeBase.ThrowLastError(true);
                }

                return ret;
            }
            set
            {
                if (!PtxPdfContent_ContentExtractor_SetUngrouping(Handle, value))
                {
                    NativeBase.ThrowLastError();
                }
            }
        }      

        /// <summary>
        /// Owns one native iterator handle at a time, which Reset replaces and Dispose releases.
        /// </summary>
        private class Iterator : NativeObject, IEnumerator<ContentElement>
        {
            /// <summary>
            /// Needed to reach the extractor's private native helpers, and it keeps the extractor
            /// reachable while the iterator is in use.
            /// </summary>
            private readonly ContentExtractor iterable;

            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] static extern void Ptx_Release(IntPtr handle);

            public Iterator(IntPtr handle, ContentExtractor iterable) : base(handle) 
            { 
                this.iterable = iterable; 
            }

            public bool MoveNext()
            {
                return iterable.NativeMoveNext(Handle);
            }

            /// <summary>
            /// Releases the current native iterator and stores a fresh one from the extractor in
            /// Handle.
            /// </summary>
            public void Reset()
            {
                CloseHandle(Handle);
                Handle = iterable.NativeGetIterator();
            }

            public ContentElement Current
            {
                // Each read of Current queries the native side again and builds a new wrapper, so
                // two reads of the same position give distinct managed objects.
                get { return iterable.NativeGetValue(Handle); }
            }

            object IEnumerator.Current
            {
                get { return iterable.NativeGetValue(Handle); }
            }

            /// <summary>
            /// The finally block suppresses finalization and clears Handle even if the native
            /// release throws.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    Ptx_Release(Handle);
                }
                finally
                {
                    GC.SuppressFinalize(this);
                    Handle = IntPtr.Zero;
                }
            }

            private void CloseHandle(IntPtr handle)
            {
                Ptx_Release(handle);
            }
        }
    }
}
