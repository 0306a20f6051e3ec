using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// The EllipseAnnotation class represents ellipses or circles on a page.
    /// </summary>
    public class EllipseAnnotation : DrawingAnnotation
    {
        #region External function declarations
        //-------------------------------------
        // Declarations of external unmanaged functions. The declared functions map one-zu-one to the exported
        // C functions of the unmanaged PDF Toolbox native library. Parameters and return values are marshaled
        // according to the .NET Framework PInvoke interop marshaling rules.
        //-------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_EllipseAnnotation_GetFill(IntPtr handle);

        /// <summary>
        /// The bounding box is passed by reference through the in modifier, so the managed
        /// Rectangle layout must match the native struct.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_EllipseAnnotation_Create(IntPtr targetDocument, in Rectangle boundingBox, IntPtr stroke, IntPtr fill);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="EllipseAnnotation"/> class.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal EllipseAnnotation(IntPtr handle)
            : base(handle)
        { }


        /// <summary>
        /// Returns dynamic object based on native type.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal static new EllipseAnnotation CreateDynamicObject(IntPtr handle)
        {
            // EllipseAnnotation has no subtypes, so no native type query is needed and the wrapper
            // is built directly.
            return new EllipseAnnotation(handle);
        }

        /// <summary>
        /// Gets the paint used to fill the ellipse.
        /// </summary>
        public Paint Fill 
        { 
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_EllipseAnnotation_GetFill(Handle);
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError();
                }
                return Paint.CreateDynamicObject(nativeObject);
            }
        }

        /// <summary>
        /// Creates a new <see cref="EllipseAnnotation"/> instance.
        /// </summary>
        public static EllipseAnnotation Create(Document targetDocument, Rectangle boundingBox, Content.Stroke stroke, Content.Paint fill)
        {
            // Only the document is mandatory here. Stroke and fill are optional.
            if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));

            // Create can be the first call into the native library, so initialisation comes before
            // the native constructor. The getters skip this step because an existing instance
            // means it has already run.
            NativeBase.Init();

            // A null stroke or fill is sent as a zero handle rather than being rejected.
            IntPtr objectReadyForWrapping = PtxPdfAnnots_EllipseAnnotation_Create(targetDocument.Handle, boundingBox, stroke == null ? IntPtr.Zero : stroke.Handle, fill == null ? IntPtr.Zero : fill.Handle);
            if (objectReadyForWrapping == IntPtr.Zero)
            {
                // Native constructor returned null. Check for error.
                NativeBase.ThrowLastError();
            }
            return CreateDynamicObject(objectReadyForWrapping);
        }
    }
}
