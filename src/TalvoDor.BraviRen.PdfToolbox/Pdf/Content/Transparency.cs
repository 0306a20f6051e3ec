using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>
    /// Controls how objects drawn within a group are composited with the group’s backdrop.
    /// </summary>
    public class Transparency : NativeObject
    {
        /// <summary>
        /// Blend mode and alpha of a group. Each property reads or writes the native object
        /// directly.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern BlendMode PtxPdfContent_Transparency_GetBlendMode(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_Transparency_SetBlendMode(IntPtr handle, BlendMode blendMode);

        /// <summary>
        /// Gets or sets the blend mode.
        /// This value is invalid if <see cref="Alpha"/> is set to 0%.
        /// </summary>
        /// <value>
        /// The blend mode.
        /// </value>
        public BlendMode BlendMode
        {
            get
            {
                // Unknown is the failure sentinel for this getter; the error check with true
                // decides whether to throw.
                BlendMode result = PtxPdfContent_Transparency_GetBlendMode(Handle);
                if (result == BlendMode.Unknown)
                    NativeBase.ThrowLastError(true);
                return result;
            }

            set
            {
                // A false return only means failure, so the unconditional error check is used.
                if (!PtxPdfContent_Transparency_SetBlendMode(
                    Handle,
                    value))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern double PtxPdfContent_Transparency_GetAlpha(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_Transparency_SetAlpha(IntPtr handle, double alpha);

        /// <summary>
        /// Gets or sets a value indicating the alpha transparency to apply. Must be in range 0.0f..1.0f
        /// Setting this value to other than 1.0 will trigger the use of PDF Transparency, which may not be supported
        /// in all environments.
        /// </summary>
        /// <value>
        /// The alpha.
        /// </value>
        public double Alpha
        {
            get
            {
                // -1 is outside the allowed 0.0..1.0 range, so it can only be the failure
                // sentinel.
                double result = PtxPdfContent_Transparency_GetAlpha(Handle);
                if (result == -1)
                    NativeBase.ThrowLastError(true);
                return result;
            }

            set
            {
                // The range is not checked here; a value outside 0.0..1.0 is left for native code
                // to reject.
                if (!PtxPdfContent_Transparency_SetAlpha(Handle, value))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfContent_Transparency_New(double alpha);

        /// <summary>
        /// Initializes a new instance of the <see cref="Transparency" /> class.
        /// </summary>
        /// <param name="alpha">The alpha value to use for default blendMode of <see cref="BlendMode.Normal"/></param>
        public Transparency(double alpha) : this(NewHelper(alpha))
        {
        }

        /// <summary>
        /// Runs before the instance exists; the static constructor has already initialised the
        /// native library. For example, an alpha of 0.5 gives half opacity with the Normal blend
        /// mode.
        /// </summary>
        private static IntPtr NewHelper(double alpha)
        {
            IntPtr handle = PtxPdfContent_Transparency_New(alpha);
            if (handle == IntPtr.Zero)
                NativeBase.ThrowLastError();
            return handle;
        }

        /// <summary>
        /// Wraps an existing native handle without creating a new native object.
        /// </summary>
        internal Transparency(IntPtr handle) : base(handle)
        {
        }

        static Transparency()
        {
            NativeBase.Init();
        }

        internal static Transparency CreateDynamicObject(IntPtr handle)
        {
            return new Transparency(handle);
        }
    }
}
