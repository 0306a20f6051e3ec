/*
 * Reads a content element's bounding box, reads and writes its transform, and copies elements into
 * another document, each through one native call. A false or zero native result is passed to
 * NativeBase.ThrowLastError. The getters pass a default-initialized struct by reference for the
 * native side to fill, while the transform setter passes its value by read-only reference with in.
 * Copy checks both arguments, initializes the native layer, and then rebuilds the result through
 * CreateDynamicObject, so the returned object is the subclass that matches the copy's native type
 * code.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    public partial class ContentElement
    {
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfContent_ContentElement_GetBoundingBox(IntPtr handle, ref Geometry.Real.Rectangle boundingBox);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfContent_ContentElement_GetTransform(IntPtr handle, ref Geometry.Real.AffineTransform transform);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfContent_ContentElement_SetTransform(IntPtr handle, in Geometry.Real.AffineTransform transform);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern IntPtr PtxPdfContent_ContentElement_Copy(IntPtr targetDocument, IntPtr contentElement);

        /// <summary>
        /// Gets the bounding box of this content element.
        /// </summary>
        public Geometry.Real.Rectangle BoundingBox
        {
            get
            {
                Geometry.Real.Rectangle ret = new Geometry.Real.Rectangle();
                // The native call fills ret in place. A false return marks failure and is reported
                // before ret is returned.
                if (!PtxPdfContent_ContentElement_GetBoundingBox(Handle, ref ret))
                {
                    NativeBase.ThrowLastError();
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets or sets the transformation matrix applied to this content element when it is drawn into a PDF document.
        /// </summary>
        public Geometry.Real.AffineTransform Transform
        {
            get
            {
                Geometry.Real.AffineTransform ret = new Geometry.Real.AffineTransform();
                // Same fill-by-reference pattern as BoundingBox. The native side overwrites the
                // default identity-less struct created just above.
                if (!PtxPdfContent_ContentElement_GetTransform(Handle, ref ret))
                {
                    NativeBase.ThrowLastError();
                }

                return ret;
            }
            set
            {
                // The value goes by read-only reference, and a false return is the native failure
                // signal.
                if (!PtxPdfContent_ContentElement_SetTransform(Handle, value))
                {
                    NativeBase.ThrowLastError();
                }
            }
        }

        /// <summary>
        /// Create a copy of <paramref name="contentElement"/> and associates it with the <paramref name="targetDocument"/>.
        /// </summary>
        /// <returns>A content element that is equal to the source content element.</returns>
        public static ContentElement Copy(Document targetDocument, ContentElement contentElement)
        {
            // Both arguments are checked before any native work, so a null never reaches the
            // native copy call.
            if (targetDocument == null)
            {
                throw new ArgumentNullException(nameof(targetDocument));
            }

            if (contentElement == null)
            {
                throw new ArgumentNullException(nameof(contentElement));
            }

            // This static path initializes the native layer before its first native call, which
            // the instance members here do not do.
            NativeBase.Init();
            var ret = PtxPdfContent_ContentElement_Copy(targetDocument.Handle, contentElement.Handle);
            // A zero handle means the native copy failed.
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError();
            }

            // The copy's own type code decides the subclass, so copying an ImageElement yields an
            // ImageElement. An unrecognized code makes Copy return null.
            return ContentElement.CreateDynamicObject(ret);
        }
    }
}
