using System;
using System.Runtime.InteropServices;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// Base class for annotations.
    /// </summary>
    public class Annotation : NativeObject
    {
        /// <summary>
        /// Wraps an existing native handle; instances are made through CreateDynamicObject, so the
        /// wrapper type follows the native annotation type.
        /// </summary>
        internal Annotation(IntPtr handle) : base(handle)
        {
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int PtxPdfAnnots_Annotation_GetType(IntPtr handle);

        /// <summary>
        /// Maps the native type code to the most derived wrapper class. A code with no case here
        /// gives null, not an exception, so callers may get null for kinds this list does not
        /// cover.
        /// </summary>
        internal static Annotation CreateDynamicObject(IntPtr handle)
        {
            // Each case needs the exact native type. A subtype that only shares a base, such as
            // Highlight and TextMarkup, still has its own entry. A new annotation kind needs a
            // case here, or it comes back as null.
            switch ((AnnotationType)PtxPdfAnnots_Annotation_GetType(handle))
            {
                case AnnotationType.Base:
                    return new Annotation(handle);
                case AnnotationType.BaseMarkup:
                    return new MarkupAnnotation(handle);
                case AnnotationType.StickyNote:
                    return new StickyNote(handle);
                case AnnotationType.FileAttachment:
                    return new FileAttachment(handle);
                case AnnotationType.Stamp:
                    return new Stamp(handle);
                case AnnotationType.TextStamp:
                    return new TextStamp(handle);
                case AnnotationType.CustomStamp:
                    return new CustomStamp(handle);
                case AnnotationType.FreeText:
                    return new FreeText(handle);
                case AnnotationType.DrawingAnnotation:
                    return new DrawingAnnotation(handle);
                case AnnotationType.Line:
                    return new LineAnnotation(handle);
                case AnnotationType.Ink:
                    return new InkAnnotation(handle);
                case AnnotationType.Polyline:
                    return new PolyLineAnnotation(handle);
                case AnnotationType.Polygon:
                    return new PolygonAnnotation(handle);
                case AnnotationType.Rectangle:
                    return new RectangleAnnotation(handle);
                case AnnotationType.Ellipse:
                    return new EllipseAnnotation(handle);
                case AnnotationType.BaseTextMarkup:
                    return new TextMarkup(handle);
                case AnnotationType.Highlight:
                    return new Highlight(handle);
                case AnnotationType.Underline:
                    return new Underline(handle);
                case AnnotationType.StrikeThrough:
                    return new StrikeThrough(handle);
                case AnnotationType.Squiggly:
                    return new Squiggly(handle);
                case AnnotationType.TextInsert:
                    return new TextInsert(handle);
            }

            // Only reached for type codes with no case above.
            return null;
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfAnnots_Annotation_GetBoundingBox(
            IntPtr handle,
            ref Rectangle boundingBox);

        /// <summary>
        /// Gets the bounding box of the annotation.
        /// </summary>
        /// <value>
        /// The bounding box.
        /// </value>
        /// <exception cref="System.Exception">Error is thrown if something goes wrong</exception>
        public Rectangle BoundingBox
        {
            get
            {
                // The native call fills this struct in place through the ref parameter. Its
                // starting value only matters if the call fails.
                Rectangle boundingBox = new Rectangle();
                // A false return here only means failure, so the unconditional error check is
                // used.
                if (!PtxPdfAnnots_Annotation_GetBoundingBox(Handle, ref boundingBox))
                    NativeBase.ThrowLastError();
                return boundingBox;
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfAnnots_Annotation_GetHidden(IntPtr handle);

        /// <summary>
        /// Gets the hidden flag of the annotation.
        /// </summary>
        /// <value>
        /// The hidden flag.
        /// </value>
        /// <exception cref="Exception">Error is thrown if something goes wrong</exception>
        public bool Hidden
        {
            get
            {
                // False is both a valid flag value and the failure signal. So the error check with
                // true is used, unlike the bounding box, where false can only mean failure.
                bool hidden = PtxPdfAnnots_Annotation_GetHidden(Handle);
                // Reached for every annotation whose flag is not set, not only on failure.
                if (!hidden)
                    NativeBase.ThrowLastError(true);
                return hidden;
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfAnnots_Annotation_GetNoPrint(IntPtr handle);

        /// <summary>
        /// Gets the no print flag of the annotation.
        /// </summary>
        /// <value>
        /// The no print flag.
        /// </value>
        /// <exception cref="System.Exception">Error is thrown if something goes wrong</exception>
        public bool NoPrint
        {
            get
            {
                // Same ambiguity as Hidden: a false result may be a real "printable" value, so the
                // error check with true is used.
                bool noPrint = PtxPdfAnnots_Annotation_GetNoPrint(Handle);
                if (!noPrint)
                    NativeBase.ThrowLastError(true);
                return noPrint;
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfAnnots_Annotation_GetNoZoom(IntPtr handle);

        /// <summary>
        /// Gets the no zoom flag of the annotation.
        /// </summary>
        /// <value>
        /// The no zoom flag.
        /// </value>
        /// <exception cref="System.Exception">Error is thrown if something goes wrong</exception>
        public bool NoZoom
        {
            get
            {
                // Same ambiguity as Hidden: false may be the real flag value.
                bool noZoom = PtxPdfAnnots_Annotation_GetNoZoom(Handle);
                if (!noZoom)
                    NativeBase.ThrowLastError(true);
                return noZoom;
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfAnnots_Annotation_GetNoRotate(IntPtr handle);

        /// <summary>
        /// Gets the no rotate flag of the annotation.
        /// </summary>
        /// <value>
        /// The no rotate flag.
        /// </value>
        /// <exception cref="System.Exception">Error is thrown if something goes wrong</exception>
        public bool NoRotate
        {
            get
            {
                // Same ambiguity as Hidden: false may be the real flag value.
                bool noRotate = PtxPdfAnnots_Annotation_GetNoRotate(Handle);
                if (!noRotate)
                    NativeBase.ThrowLastError(true);
                return noRotate;
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UIntPtr PtxPdfAnnots_Annotation_GetIdW(
            IntPtr handle,
            StringBuilder idBuffer,
            UIntPtr idSize);

        /// <summary>
        /// Gets ID of the annotation.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        /// <exception cref="Exception">Error is thrown if something goes wrong</exception>
        public string Id
        {
            get
            {
                // Sizing call: with a null buffer and a zero size, the return value is the
                // capacity the second call needs.
                UIntPtr size = PtxPdfAnnots_Annotation_GetIdW(Handle, null, UIntPtr.Zero);
                // Zero means either no ID or a failure. If the error check does not throw, the
                // property yields null rather than an empty string.
                if (size == UIntPtr.Zero)
                {
                    NativeBase.ThrowLastError(true);
                    return null;
                }
                // The capacity comes from the sizing call. An ID that changed between the two
                // calls could be cut short by the buffer.
                StringBuilder builder = new StringBuilder((int)size.ToUInt32());
                // The return value is not checked; the text comes only from what the buffer holds.
                PtxPdfAnnots_Annotation_GetIdW(Handle, builder, size);
                return builder.ToString();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfAnnots_Annotation_Copy(IntPtr targetDocument, IntPtr annotation);

        /// <summary>
        /// Copies the annotation into target document.
        ///
        /// 
        /// WARNING:
        /// Copying annotations containing form fields will result in issues with form fields because of how AcroForm
        /// dictionary is handled internally.
        /// </summary>
        /// <param name="targetDocument">The target document.</param>
        /// <param name="annotation">The annotation.</param>
        /// <returns>new created annotation</returns>
        /// <exception cref="ArgumentNullException">
        /// TargetDocument is required
        /// or
        /// Annotation is required
        /// </exception>

        public static Annotation Copy(Document targetDocument, Annotation annotation)
        {
            // Both arguments are checked before any native call, so a null never reaches the
            // native copy as a zero handle.
            if (targetDocument == null)
                throw new ArgumentNullException("targetDocument");
            if (annotation == null)
                throw new ArgumentNullException("annotation");
            // Initialises the native library first, since this static factory may be the first
            // call into it.
            NativeBase.Init();

            IntPtr ptr = PtxPdfAnnots_Annotation_Copy(targetDocument.Handle, annotation.Handle);
            if (ptr == IntPtr.Zero)
                NativeBase.ThrowLastError();
            // The copy gets its wrapper from its own native type, so copying a Stamp yields a
            // Stamp, not a plain Annotation.
            return CreateDynamicObject(ptr);
        }
    }
}
