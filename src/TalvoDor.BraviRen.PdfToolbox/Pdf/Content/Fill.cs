using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>Provides settings for painting mode fill.</summary>
    /// <remarks>The fill instance determines how the inner part of the path is painted. The fill instance
    /// can be reused for drawing further paths with the same settings.</remarks>
    public class Fill : NativeObject
    {
        #region "External calls"

        /// <summary>
        /// Getters signal failure with IntPtr.Zero or the enum default; setters return false.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfContent_Fill_GetPaint(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_Fill_SetPaint(IntPtr handle, IntPtr paint);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern InsideRule PtxPdfContent_Fill_GetInsideRule(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_Fill_SetInsideRule(IntPtr handle, InsideRule insideRule);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfContent_Fill_New(IntPtr paint);

        #endregion

        /// <summary>Initializes the <see cref="Fill"/> class.</summary>
        static Fill()
        {
            // Initialises the native library before the first call from this class.
            NativeBase.Init();
        }

        #region "Constructors"

        internal Fill(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        #region "ToInternalInstance"

        internal static Fill CreateDynamicObject(IntPtr handle)
        {
            return new Fill(handle);
        }

        #endregion

        #region "Public properties"

        /// <summary>Gets or sets the used paint.</summary>
		public Paint Paint
		{
			[SuppressMessage("SonarQube", "S2637:\"NonNullable\" annotation is violated by passing null argument", Justification = "Returned value is checked")]
            get
            {
                // Zero means the paint could not be read; it is turned into an exception before
                // any wrapper is built.
                IntPtr tmp = PtxPdfContent_Fill_GetPaint(Handle);
                if (tmp == IntPtr.Zero)
                    NativeBase.ThrowLastError();
                return Paint.CreateDynamicObject(tmp);
            }
            set
            {
                // A fill always needs a paint, so null is rejected here just as in the
                // constructor.
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (!PtxPdfContent_Fill_SetPaint(Handle, value.Handle))
                    NativeBase.ThrowLastError();
            }
		}

        /// <summary>Gets or sets the inside rule.</summary>
        /// <remarks>Determine the inner or outer part of a path with a vector graphic where the visual
        /// object boundary is defined by the path element itself. It might be important to change this
        /// inner/outer interpretation in certain cases. The winding number rule considers the direction
        /// of the visual object boundaries defined in a path. Alternatively, the even/odd rule toggles
        /// the inner/outer interpretation on every object boundary crossing.</remarks>
        public InsideRule InsideRule
        {
            get
            {
                // The enum default doubles as the failure value. The error lookup therefore runs
                // with true here, unlike after a failed set.
                InsideRule retVal = PtxPdfContent_Fill_GetInsideRule(Handle);
                if (retVal == default)
                    NativeBase.ThrowLastError(true);
                return retVal;
            }
            set
            {
                // A false result means the native side rejected the rule.
                if (!PtxPdfContent_Fill_SetInsideRule(Handle, value))
                    NativeBase.ThrowLastError();
            }
        }

        #endregion

        #region "Constructors"

        /// <summary>Initializes a new instance of the <see cref="Fill"/> class.</summary>
        /// <param name="paint">Paint to use.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "TalvoDor.BraviRen.PdfToolbox.Pdf.Content.Fill.#.ctor(System.IntPtr)", Justification = "Called for initialing the handle")]
        public Fill(Paint paint)
            : this(NewHelper(paint))
        {
        }

        #region "NewHelper"

        [SuppressMessage("SonarQube", "S2637:\"NonNullable\" annotation is violated by passing null argument", Justification = "Returned value of internal constructor is checked")]
        [SuppressMessage("SonarQube", "S2223:Change the visibility of 'NewHelper' or make it 'const' or 'readonly'", Justification = "Cannot resolve conflict between \"S3011\" and \"S2386\"")]
        static IntPtr NewHelper(Paint paint)
        {
            // Same constructor-chain helper as in ContentGenerator: the paint is checked and the
            // native fill is created before this(IntPtr) runs.
            if (paint == null)
                throw new ArgumentNullException(nameof(paint));

            IntPtr handle = PtxPdfContent_Fill_New(paint.Handle);
            if (handle == IntPtr.Zero)
                NativeBase.ThrowLastError();

            return handle;
        }

        #endregion

        #endregion
    }
}
