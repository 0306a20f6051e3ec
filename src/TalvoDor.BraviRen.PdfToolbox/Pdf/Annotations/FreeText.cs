using TalvoDor.BraviRen.PdfToolbox.Geometry;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// The FreeText class represents text on a page.
    /// </summary>
    public class FreeText : MarkupAnnotation
    {
        #region External function declarations
        //-------------------------------------
        // Declarations of external unmanaged functions. The declared functions map one-zu-one to the exported
        // C functions of the unmanaged PDF Toolbox native library. Parameters and return values are marshaled
        // according to the .NET Framework PInvoke interop marshaling rules.
        //-------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern HorizontalAlignment PtxPdfAnnots_FreeText_GetAlignment(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_FreeText_GetPaint(IntPtr handle);

        /// <summary>
        /// The content is marshalled as a wide, null-terminated UTF-16 string, which matches the W
        /// suffix of the native entry point.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_FreeText_CreateW(IntPtr targetDocument, in Rectangle boundingBox, [MarshalAs(UnmanagedType.LPWStr)] string content, IntPtr paint);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FreeText"/> class.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal FreeText(IntPtr handle)
            : base(handle)
        { }


        /// <summary>
        /// Returns dynamic object based on native type.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal static new FreeText CreateDynamicObject(IntPtr handle)
        {
            // FreeText has no subtypes, so the wrapper is built directly.
            return new FreeText(handle);
        }

        /// <summary>
        /// Gets the alignment of the text.
        /// </summary>
        public HorizontalAlignment Alignment
        {
            get
            {
                HorizontalAlignment res = PtxPdfAnnots_FreeText_GetAlignment(Handle);
                // None is the failure signal. With true, a None with no error raised is returned
                // to the caller as the alignment.
                if (res == HorizontalAlignment.None)
                {
                    // No successful result. Check for error.
                    NativeBase.ThrowLastError(true);
                }
                return res;
            }
        }

        /// <summary>
        /// Gets the Paint object to be used.
        /// </summary>
        public Paint Paint
        {
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_FreeText_GetPaint(Handle);
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError();
                }
                // Paint's factory picks the concrete paint wrapper.
                return Paint.CreateDynamicObject(nativeObject);
            }
        }

        /// <summary>
        /// Creates a new <see cref="FreeText"/> instance.
        /// </summary>
        public static FreeText Create(Document targetDocument, Rectangle boundingBox, string content, Content.Paint paint)
        {
            // Only the document is checked. Content and paint may be null, and a null content
            // string reaches native code as a null pointer.
            if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));

            // Initialisation comes before the native constructor because Create may be the first
            // call into the library.
            NativeBase.Init();

            // A null paint is sent as a zero handle.
            IntPtr objectReadyForWrapping = PtxPdfAnnots_FreeText_CreateW(targetDocument.Handle, boundingBox, content, paint == null ? IntPtr.Zero : paint.Handle);
            if (objectReadyForWrapping == IntPtr.Zero)
            {
                // Native constructor returned null. Check for error.
                NativeBase.ThrowLastError();
            }
            return CreateDynamicObject(objectReadyForWrapping);
        }
    }
}
