using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// The MarkupAnnotation class is the base class for annotations which can have markup information.
    /// </summary>
    public class MarkupAnnotation : Annotation
    {
        #region External function declarations
        //-------------------------------------
        // Declarations of external unmanaged functions. The declared functions map one-zu-one to the exported
        // C functions of the unmanaged PDF Toolbox native library. Parameters and return values are marshaled
        // according to the .NET Framework PInvoke interop marshaling rules.
        //-------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfAnnots_MarkupAnnotation_GetLocked(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_MarkupAnnotation_GetInfo(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_MarkupAnnotation_GetReplies(IntPtr handle);

        //----------------------------------------------------
        // Type resolution for creating dynamic object types.
        //----------------------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern int PtxPdfAnnots_MarkupAnnotation_GetType(IntPtr handle);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MarkupAnnotation"/> class.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal MarkupAnnotation(IntPtr handle)
            : base(handle)
        { }


        /// <summary>
        /// Returns dynamic object based on native type.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal static new MarkupAnnotation CreateDynamicObject(IntPtr handle)
        {
            // Codes 0 to 19 cover every markup subtype. They are numbered for this class and
            // differ from DrawingAnnotation's codes, for example a line is 8 here and 1 there. A
            // change in the native numbering must be mirrored in both switches.
            switch (PtxPdfAnnots_MarkupAnnotation_GetType(handle))
            {
                // Code 0 is an annotation with markup but no more specific kind, so it is wrapped
                // as the base class.
                case 0:
                    return new MarkupAnnotation(handle);
                case 1:
                    return new StickyNote(handle);
                case 2:
                    return new FileAttachment(handle);
                case 3:
                    return new Stamp(handle);
                case 4:
                    return new TextStamp(handle);
                case 5:
                    return new CustomStamp(handle);
                case 6:
                    return new FreeText(handle);
                // Intermediate classes such as drawing annotation and text markup have their own
                // codes, used for native objects that are not of a more specific kind.
                case 7:
                    return new DrawingAnnotation(handle);
                case 8:
                    return new LineAnnotation(handle);
                case 9:
                    return new InkAnnotation(handle);
                case 10:
                    return new PolyLineAnnotation(handle);
                case 11:
                    return new PolygonAnnotation(handle);
                case 12:
                    return new RectangleAnnotation(handle);
                case 13:
                    return new EllipseAnnotation(handle);
                case 14:
                    return new TextMarkup(handle);
                case 15:
                    return new Highlight(handle);
                case 16:
                    return new Underline(handle);
                case 17:
                    return new StrikeThrough(handle);
                case 18:
                    return new Squiggly(handle);
                case 19:
                    return new TextInsert(handle);
                // An unrecognised code yields null, not an exception.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets a value whether this <see cref="MarkupAnnotation"/> is locked or not.
        /// </summary>
        public bool Locked
        {
            get
            {
                bool res = PtxPdfAnnots_MarkupAnnotation_GetLocked(Handle);
                // False is both a valid value and the failure signal, so every unlocked annotation
                // goes through the error check. The true argument lets an unlocked one return
                // false without throwing.
                if (res == false)
                {
                    // No successful result. Check for error.
                    NativeBase.ThrowLastError(true);
                }
                return res;
            }
        }

        /// <summary>
        /// Gets the markup information for this <see cref="MarkupAnnotation"/>.
        /// </summary>
        public MarkupInfo Info
        {
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_MarkupAnnotation_GetInfo(Handle);
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError();
                }
                // MarkupInfo's factory builds the wrapper from the native handle.
                return MarkupInfo.CreateDynamicObject(nativeObject);
            }
        }

        /// <summary>
        /// Gets the comments for this <see cref="MarkupAnnotation"/>.
        /// </summary>
        public MarkupInfoList Replies
        {
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_MarkupAnnotation_GetReplies(Handle);
                // Unlike Popup, a zero handle here goes to the error check without the true flag,
                // and no null result is offered.
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError();
                }
                return MarkupInfoList.CreateDynamicObject(nativeObject);
            }
        }


    }
}
