using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// The DrawingAnnotation class is the base class for annotations which are drawn into a document.
    /// </summary>
    public class DrawingAnnotation : MarkupAnnotation
    {
        #region External function declarations
        //-------------------------------------
        // Declarations of external unmanaged functions. The declared functions map one-zu-one to the exported
        // C functions of the unmanaged PDF Toolbox native library. Parameters and return values are marshaled
        // according to the .NET Framework PInvoke interop marshaling rules.
        //-------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_DrawingAnnotation_GetPaint(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_DrawingAnnotation_GetPopup(IntPtr handle);

        //----------------------------------------------------
        // Type resolution for creating dynamic object types.
        //----------------------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern int PtxPdfAnnots_DrawingAnnotation_GetType(IntPtr handle);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingAnnotation"/> class.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal DrawingAnnotation(IntPtr handle)
            : base(handle)
        { }


        /// <summary>
        /// Returns dynamic object based on native type.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal static new DrawingAnnotation CreateDynamicObject(IntPtr handle)
        {
            // The native type code decides which wrapper is built, so a handle read as a
            // DrawingAnnotation still surfaces as its most specific managed type. These codes are
            // numbered for this class alone and differ from the codes in MarkupAnnotation.
            switch (PtxPdfAnnots_DrawingAnnotation_GetType(handle))
            {
                // Code 0 means the native object is no more specific than a drawing annotation, so
                // the base wrapper itself is returned.
                case 0:
                    return new DrawingAnnotation(handle);
                case 1:
                    return new LineAnnotation(handle);
                case 2:
                    return new InkAnnotation(handle);
                case 3:
                    return new PolyLineAnnotation(handle);
                case 4:
                    return new PolygonAnnotation(handle);
                case 5:
                    return new RectangleAnnotation(handle);
                case 6:
                    return new EllipseAnnotation(handle);
                // An unrecognised code yields null instead of an exception, so callers must be
                // ready for a null wrapper.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the paint of this annotation.
        /// </summary>
        public Paint Paint
        {
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_DrawingAnnotation_GetPaint(Handle);
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError();
                }
                // Paint's own factory picks the concrete paint wrapper from the native type.
                return Paint.CreateDynamicObject(nativeObject);
            }
        }

        /// <summary>
        /// Gets the popup of this annotation, or null if it has none.
        /// </summary>
        public Popup Popup
        {
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_DrawingAnnotation_GetPopup(Handle);
                // A zero handle is not by itself a failure here. ThrowLastError is called with
                // true so that an annotation without a popup can fall through to the null result
                // below.
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError(true);
                }
                // The handle is tested again because reaching this line with zero means no error
                // was raised, and so there is simply no popup.
                return nativeObject != IntPtr.Zero ? Popup.CreateDynamicObject(nativeObject) : null;
            }
        }


    }
}
