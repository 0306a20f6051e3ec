using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// The InkAnnotation class represents lines consisting of unconnected segments corresponding to an Ink object of a PDF file.
    /// </summary>
    public class InkAnnotation : DrawingAnnotation
    {
        #region External function declarations
        //-------------------------------------
        // Declarations of external unmanaged functions. The declared functions map one-zu-one to the exported
        // C functions of the unmanaged PDF Toolbox native library. Parameters and return values are marshaled
        // according to the .NET Framework PInvoke interop marshaling rules.
        //-------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_InkAnnotation_Create(IntPtr targetDocument, IntPtr path, IntPtr stroke);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InkAnnotation"/> class.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal InkAnnotation(IntPtr handle)
            : base(handle)
        { }

        /// <summary>
        /// Returns dynamic object based on native type.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal static new InkAnnotation CreateDynamicObject(IntPtr handle)
        {
            // InkAnnotation has no subtypes, so the wrapper is built directly.
            return new InkAnnotation(handle);
        }

        /// <summary>
        /// Creates a new <see cref="InkAnnotation"/> instance.
        /// </summary>
        public static InkAnnotation Create(Document targetDocument, Path path, Content.Stroke stroke)
        {
            // Path and stroke are both required. Create takes no fill, so the stroke is the only
            // paint passed to native code.
            if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (stroke == null) throw new ArgumentNullException(nameof(stroke));

            // Initialisation must come before the native constructor, since Create may be the
            // first call into the library.
            NativeBase.Init();

            IntPtr objectReadyForWrapping = PtxPdfAnnots_InkAnnotation_Create(targetDocument.Handle, path.Handle, stroke.Handle);
            if (objectReadyForWrapping == IntPtr.Zero)
            {
                // Native constructor returned null. Check for error.
                NativeBase.ThrowLastError();
            }
            return CreateDynamicObject(objectReadyForWrapping);
        }
    }
}
