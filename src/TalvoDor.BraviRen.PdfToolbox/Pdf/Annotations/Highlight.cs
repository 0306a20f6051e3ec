using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// The Highlight class represents highlighted text on a page.
    /// </summary>
    public class Highlight : TextMarkup
    {
        #region External function declarations
        //-------------------------------------
        // Declarations of external unmanaged functions. The declared functions map one-zu-one to the exported
        // C functions of the unmanaged PDF Toolbox native library. Parameters and return values are marshaled
        // according to the .NET Framework PInvoke interop marshaling rules.
        //-------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_Highlight_CreateFromQuadrilaterals(IntPtr targetDocument, IntPtr markupArea, IntPtr paint);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Highlight"/> class.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal Highlight(IntPtr handle)
            : base(handle)
        { }


        /// <summary>
        /// Returns dynamic object based on native type.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal static new Highlight CreateDynamicObject(IntPtr handle)
        {
            // Highlight has no subtypes, so the wrapper is built directly.
            return new Highlight(handle);
        }

        /// <summary>
        /// Creates a new <see cref="Highlight"/> instance from existing quadrilaterals.
        /// </summary>
        public static Highlight CreateFromQuadrilaterals(Document targetDocument, QuadrilateralList markupArea, Content.Paint paint)
        {
            // Document, area and paint are all required. The area is a quadrilateral list passed
            // by handle, so its contents are not inspected here, and an empty list is not rejected
            // on this side.
            if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
            if (markupArea == null) throw new ArgumentNullException(nameof(markupArea));
            if (paint == null) throw new ArgumentNullException(nameof(paint));

            // Initialisation must come before the native constructor.
            NativeBase.Init();

            IntPtr objectReadyForWrapping = PtxPdfAnnots_Highlight_CreateFromQuadrilaterals(targetDocument.Handle, markupArea.Handle, paint.Handle);
            if (objectReadyForWrapping == IntPtr.Zero)
            {
                // Native constructor returned null. Check for error.
                NativeBase.ThrowLastError();
            }
            return CreateDynamicObject(objectReadyForWrapping);
        }
    }
}
