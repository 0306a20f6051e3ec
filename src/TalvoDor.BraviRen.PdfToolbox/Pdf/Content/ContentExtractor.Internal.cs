/*
 * Creates a ContentExtractor over a Content object's native handle and enumerates its elements
 * through a native iterator. The public constructor runs NewHelper first to check the content and
 * create the native extractor, then chains to the handle constructor. The static constructor
 * initializes the native layer before any native call on this type. GetEnumerator gets an iterator
 * handle from the extractor and wraps it in Iterator, which calls back into NativeMoveNext and
 * NativeGetValue with that handle. Each value is turned into the matching ContentElement subclass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    public partial class ContentExtractor
    {
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern IntPtr PtxPdfContent_ContentExtractor_New(IntPtr document);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern IntPtr PtxPdfContent_ContentExtractor_GetIterator(IntPtr handle);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern IntPtr PtxPdfContent_ContentExtractorIterator_GetValue(IntPtr handle);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfContent_ContentExtractorIterator_MoveNext(IntPtr handle);

        internal ContentExtractor(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Runs once before the type is first used, so the native call in NewHelper happens after
        /// initialization.
        /// </summary>
        static ContentExtractor()
        {
            NativeBase.Init();
        }

        internal static ContentExtractor CreateDynamicObject(IntPtr handle)
        {
            return new ContentExtractor(handle);
        }

        /// <summary>
        /// Creates an extractor for the content elements of <paramref name="content"/>.
        /// </summary>
        public ContentExtractor(Content content) : this(NewHelper(content)) { }

        /// <summary>
        /// A static helper is needed because the null check and the native creation must finish
        /// before the base constructor can receive the handle.
        /// </summary>
        private static IntPtr NewHelper(Content content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // The extractor is created from the content's handle, and a zero result marks failure.
            var handle = PtxPdfContent_ContentExtractor_New(content.Handle);
            if (handle == IntPtr.Zero)
            {
                NativeBase.ThrowLastError();
            }

            return handle;
        }

        /// <summary>
        /// Each call requests its own iterator handle from the native extractor and hands the
        /// extractor to the Iterator for later callbacks.
        /// </summary>
        public System.Collections.Generic.IEnumerator<ContentElement> GetEnumerator()
        {
            return new Iterator(NativeGetIterator(), this);
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private IntPtr NativeGetIterator()
        {
            // A zero handle means the native extractor could not provide an iterator.
            var ret = PtxPdfContent_ContentExtractor_GetIterator(Handle);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError();
            }

            return ret;
        }

        private ContentElement NativeGetValue(IntPtr iteratorHandle)
        {
            // The handle passed here is the iterator's, not the extractor's.
            var ret = PtxPdfContent_ContentExtractorIterator_GetValue(iteratorHandle);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError();
            }

            // A null result here means the element's native type code was outside 0 to 6.
            return ContentElement.CreateDynamicObject(ret);
        }

        private bool NativeMoveNext(IntPtr iteratorHandle)
        {
            // False covers both the normal end of the sequence and a failure. ThrowLastError(true)
            // is consulted, and if it returns, enumeration ends with false.
            if(!PtxPdfContent_ContentExtractorIterator_MoveNext(iteratorHandle))
            {
                NativeBase.ThrowLastError(true);
                return false;
            }

            return true;
        }
    }
}
