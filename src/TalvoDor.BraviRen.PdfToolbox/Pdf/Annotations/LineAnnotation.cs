using TalvoDor.BraviRen.PdfToolbox.Geometry;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// The LineAnnotation class represents lines on a page.
    /// </summary>
    public class LineAnnotation : DrawingAnnotation
    {
        #region External function declarations
        //-------------------------------------
        // Declarations of external unmanaged functions. The declared functions map one-zu-one to the exported
        // C functions of the unmanaged PDF Toolbox native library. Parameters and return values are marshaled
        // according to the .NET Framework PInvoke interop marshaling rules.
        //-------------------------------------
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfAnnots_LineAnnotation_GetStart(IntPtr handle, ref Point start);

        /// <summary>
        /// Points are written into a caller-supplied struct. The bool result uses the default
        /// P/Invoke marshalling as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfAnnots_LineAnnotation_GetEnd(IntPtr handle, ref Point end);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern LineEnding PtxPdfAnnots_LineAnnotation_GetStartStyle(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern LineEnding PtxPdfAnnots_LineAnnotation_GetEndStyle(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_LineAnnotation_GetLineEndingFill(IntPtr handle);

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfAnnots_LineAnnotation_Create(IntPtr targetDocument, in Point start, in Point end, IntPtr stroke);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LineAnnotation"/> class.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal LineAnnotation(IntPtr handle)
            : base(handle)
        { }


        /// <summary>
        /// Returns dynamic object based on native type.
        /// </summary>
        /// <param name="handle">Handle to the native object.</param>
        internal static new LineAnnotation CreateDynamicObject(IntPtr handle)
        {
            // LineAnnotation has no subtypes, so the wrapper is built directly.
            return new LineAnnotation(handle);
        }

        /// <summary>
        /// Gets the starting point of this <see cref="LineAnnotation"/>.
        /// </summary>
        public Point Start
        {
            get
            {
                // The point is zero-initialised so the by-ref argument has defined contents before
                // native code writes it.
                Point res = new Point();
                // Success is signalled by the return value and not by the point, so a start at (0,
                // 0) is a valid result.
                if (!PtxPdfAnnots_LineAnnotation_GetStart(Handle, ref res))
                {
                    // No successful result. Check for error.
                    NativeBase.ThrowLastError();
                }
                return res;
            }
        }

        /// <summary>
        /// Gets the ending point of this <see cref="LineAnnotation"/>.
        /// </summary>
        public Point End
        {
            get
            {
                Point res = new Point();
                // As for Start, only a false return counts as failure, and a zero point is a valid
                // end.
                if (!PtxPdfAnnots_LineAnnotation_GetEnd(Handle, ref res))
                {
                    // No successful result. Check for error.
                    NativeBase.ThrowLastError();
                }
                return res;
            }
        }

        /// <summary>
        /// Gets the line ending style of this <see cref="LineAnnotation"/>'s start point.
        /// </summary>
        public LineEnding StartStyle
        {
            get
            {
                LineEnding res = PtxPdfAnnots_LineAnnotation_GetStartStyle(Handle);
                // None doubles as the failure signal. With true, a None with no error raised is
                // returned as the style.
                if (res == LineEnding.None)
                {
                    // No successful result. Check for error.
                    NativeBase.ThrowLastError(true);
                }
                return res;
            }
        }

        /// <summary>
        /// Gets the line ending style of this <see cref="LineAnnotation"/>'s end point.
        /// </summary>
        public LineEnding EndStyle
        {
            get
            {
                LineEnding res = PtxPdfAnnots_LineAnnotation_GetEndStyle(Handle);
                // Same sentinel handling as StartStyle.
                if (res == LineEnding.None)
                {
                    // No successful result. Check for error.
                    NativeBase.ThrowLastError(true);
                }
                return res;
            }
        }

        /// <summary>
        /// Gets the <see cref="Paint"/> object of the line endings.
        /// </summary>
        public Paint LineEndingFill 
        { 
            get
            {
                IntPtr nativeObject = PtxPdfAnnots_LineAnnotation_GetLineEndingFill(Handle);
                if (nativeObject == IntPtr.Zero)
                {
                    // No object of that type. Check for errors.
                    NativeBase.ThrowLastError();
                }
                // Paint's factory picks the concrete paint wrapper for the line endings.
                return Paint.CreateDynamicObject(nativeObject);
            }
        }

        /// <summary>
        /// Creates a new <see cref="LineAnnotation"/> instance.
        /// </summary>
        public static LineAnnotation Create(Document targetDocument, Point start, Point end, Content.Stroke stroke)
        {
            // The stroke is required here, unlike the ellipse, where it may be null. Start and end
            // are value types and need no check, and a start equal to the end is not rejected on
            // this side.
            if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
            if (stroke == null) throw new ArgumentNullException(nameof(stroke));

            NativeBase.Init();

            // Both points go by reference via in, so Point's layout must match the native struct.
            IntPtr objectReadyForWrapping = PtxPdfAnnots_LineAnnotation_Create(targetDocument.Handle, start, end, stroke.Handle);
            // This creator passes true, so a failed construction with no error raised does not
            // throw.
            if (objectReadyForWrapping == IntPtr.Zero)
            {
                // Native constructor returned null. Check for error.
                NativeBase.ThrowLastError(true);
                // Reaching this line means no exception was raised, and the caller gets null
                // instead of a wrapper around a zero handle.
                return null;
            }
            return CreateDynamicObject(objectReadyForWrapping);
        }

    }
}
