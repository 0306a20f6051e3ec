using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>
    /// Class for generating text within content.
    /// </summary>
    public class TextGenerator : NativeObject, IDisposable
    {
        /// <summary>
        /// Writes and measures text in a content object. Settings apply to text shown after they
        /// are set.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetFill(IntPtr handle, IntPtr fill);

        /// <summary>
        /// Sets the fill.
        /// </summary>
        /// <value>
        /// The fill.
        /// </value>
        public Paint Fill
        {
            set
            {
                // Null becomes a zero handle, so assigning null is passed to native code rather
                // than rejected here.
                if (!PtxPdfContent_TextGenerator_SetFill(
                    Handle,
                    value != null
                        ? value.Handle
                        : IntPtr.Zero))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetStroke(IntPtr handle, IntPtr stroke);

        /// <summary>
        /// Sets the stroke.
        /// </summary>
        /// <value>
        /// The stroke.
        /// </value>
        public Stroke Stroke
        {
            set
            {
                // As with Fill, null becomes a zero handle rather than an error.
                if (!PtxPdfContent_TextGenerator_SetStroke(
                    Handle,
                    value != null
                        ? value.Handle
                        : IntPtr.Zero))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetFont(IntPtr handle, IntPtr font);

        /// <summary>
        /// Sets the font.
        /// </summary>
        /// <value>
        /// The font.
        /// </value>
        public Font Font
        {
            set
            {
                // Unlike Fill and Stroke, a font cannot be cleared; null is rejected before the
                // native call.
                if (value == null)
                    throw new ArgumentNullException("value");

                if (!PtxPdfContent_TextGenerator_SetFont(
                    Handle,
                    value.Handle))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetFontSize(IntPtr handle, double fontSize);

        /// <summary>
        /// Sets the size of the font.
        /// </summary>
        /// <value>
        /// The size of the font.
        /// </value>
        public double FontSize
        {
            set
            {
                if (!PtxPdfContent_TextGenerator_SetFontSize(
                    Handle,
                    value))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetCharacterSpacing(
            IntPtr handle,
            double characterSpacing);

        /// <summary>
        /// Sets the character spacing.
        /// </summary>
        /// <value>
        /// The character spacing.
        /// </value>
        public double CharacterSpacing
        {
            set
            {
                if (!PtxPdfContent_TextGenerator_SetCharacterSpacing(
                    Handle,
                    value))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetWordSpacing(IntPtr handle, double wordSpacing);

        /// <summary>
        /// Sets the word spacing.
        /// </summary>
        /// <value>
        /// The word spacing.
        /// </value>
        public double WordSpacing
        {
            set
            {
                if (!PtxPdfContent_TextGenerator_SetWordSpacing(
                    Handle,
                    value))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetHorizontalScaling(
                IntPtr handle,
                double horizontalScaling);

        /// <summary>
        /// Sets the horizontal scaling.
        /// </summary>
        /// <value>
        /// The horizontal scaling.
        /// </value>
        public double HorizontalScaling
        {
            set
            {
                if (!PtxPdfContent_TextGenerator_SetHorizontalScaling(this.Handle,
                    value))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetLeading(
            IntPtr handle,
            double leading);

        /// <summary>
        /// Sets the leading.
        /// </summary>
        /// <value>
        /// The leading.
        /// </value>
        public double Leading
        {
            set
            {
                if (!PtxPdfContent_TextGenerator_SetLeading(
                    Handle,
                    value))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_SetRise(
            IntPtr handle,
            double rise);

        /// <summary>
        /// Sets the rise.
        /// </summary>
        /// <value>
        /// The rise.
        /// </value>
        public double Rise
        {
            set
            {
                if (!PtxPdfContent_TextGenerator_SetRise(
                    Handle,
                    value))
                    NativeBase.ThrowLastError();
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern double PtxPdfContent_TextGenerator_GetWidthW(
            IntPtr handle,
            [MarshalAs(UnmanagedType.LPWStr)] string text);

        /// <summary>
        /// Gets the width of the text, this generated instance would use in its current state.
        /// </summary>
        /// <param name="text">The text to get the width for.</param>
        /// <returns>The width of the text.</returns>
        public double GetWidth(string text)
        {
            // Width uses the current font, size and spacing settings, so set them before
            // measuring.
            double textWidth = PtxPdfContent_TextGenerator_GetWidthW(Handle, text);
            // Zero is a valid width, for example for an empty string, so the error check with true
            // is used.
            if (textWidth == 0)
                NativeBase.ThrowLastError(true);
            return textWidth;
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_ShowW(
            IntPtr handle,
            [MarshalAs(UnmanagedType.LPWStr)] string text);

        /// <summary>
        /// Writes the specified <paramref name="text" /> to the page.
        /// </summary>
        /// <param name="text">The text to write to the page.</param>
        public void Show(string text)
        {
            // A false return only means failure, so the unconditional error check is used.
            if (!PtxPdfContent_TextGenerator_ShowW(
                Handle,
                text))
                NativeBase.ThrowLastError();
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_ShowLineW(
            IntPtr handle,
            [MarshalAs(UnmanagedType.LPWStr)] string text);

        /// <summary>
        /// Writes the specified <paramref name="text" /> to the page and adds a line break (= leading in direction of font).
        /// </summary>
        /// <param name="text">The text to write to the page.</param>
        public void ShowLine(string text)
        {
            // After the text, the line start moves by the current leading. Set Leading before
            // ShowLine for the spacing wanted.
            if (!PtxPdfContent_TextGenerator_ShowLineW(
                Handle,
                text))
                NativeBase.ThrowLastError();
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_MoveTo(IntPtr handle, in Point target);

        /// <summary>
        /// Moves the start of next line to the specified <paramref name="target" /> position.
        /// </summary>
        /// <param name="target">The target position in user space coordinates.</param>
        public void MoveTo(Point target)
        {
            // The target is passed as a read-only reference to native code.
            if (!PtxPdfContent_TextGenerator_MoveTo(
                Handle,
                in target))
                NativeBase.ThrowLastError();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextGenerator" /> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="font">The font.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="location">The location.</param>
        /// <exception cref="System.ArgumentNullException">
        /// A <see cref="Text"/> must be specified in <paramref name="text"/>.
        /// or
        /// A <see cref="Font"/> must be specified in <paramref name="font"/>.
        /// </exception>
        /// <remarks>
        /// If not set, <paramref name="location"/> defaults to the current text writing position of the content
        /// or (0,0) if no text has been initially specified in current context.
        /// </remarks>
        public TextGenerator(Text text, Font font, double fontSize, Point? location)
                : this(NewHelper(
                    text,
                    font,
                    fontSize,
                    location))
        {
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfContent_TextGenerator_New(
            IntPtr text,
            IntPtr font,
            double fontSize,
            Point[] location);

        /// <summary>
        /// Validates before the native call, so the constructor chain never wraps a zero handle.
        /// </summary>
        private static IntPtr NewHelper(Text text, Font font, double fontSize, Point? location)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            if (font == null)
                throw new ArgumentNullException("font");

            // The location goes as an array so a missing value can reach native code as a null
            // pointer. Native code then falls back to the default position described above.
            IntPtr handle =  PtxPdfContent_TextGenerator_New(text.Handle, font.Handle, fontSize, NullableToArray(location));
            if (handle == IntPtr.Zero)
                NativeBase.ThrowLastError();
            return handle;
        }


        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern bool PtxPdfContent_TextGenerator_Close(IntPtr handle);

        /// <summary>
        /// Releases all resource used by this <see cref="TextGenerator"/> object.
        /// </summary>
        /// <remarks>
        /// <list type="bullet">
        /// <item><description>
        ///   Call the <see cref="Dispose()">Dispose</see> method when you are finished using the <see cref="TextGenerator"/>.
        /// </description></item>
        /// <item><description>
        ///   The <see cref="Dispose()">Dispose</see> method leaves the <see cref="TextGenerator"/> in an unusable state.
        /// </description></item>
        /// <item><description>
        ///   After calling <see cref="Dispose()">Dispose</see>, you must release all references to the <see cref="TextGenerator"/> so the garbage collector can reclaim the memory that the <see cref="TextGenerator"/> was occupying.
        /// </description></item>
        /// </list>
        /// </remarks>
        public void Dispose()
        {
            try
            {
                // The check sits inside try so the handle is always cleared below, even when
                // closing reports an error.
                if (!PtxPdfContent_TextGenerator_Close(Handle))
                    NativeBase.ThrowLastError(true);
            }
            finally
            {
                // The generator is already closed, so finalization is suppressed to keep it from
                // running on this object again.
                GC.SuppressFinalize(this);
                // We need to do this, to avoid usage after closing. After closing the framework will retarget the Handle
                // to a reference object, if available - which is WRONG in this context and can cause a DOUBLE FREE erroring the process
                Handle = IntPtr.Zero;
            }
        }

        internal TextGenerator(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Runs before NewHelper or any instance use, so the native library is ready before the
        /// first native call.
        /// </summary>
        static TextGenerator()
        {
            NativeBase.Init();
        }

        internal static TextGenerator CreateDynamicObject(IntPtr handle)
        {
            return new TextGenerator(handle);
        }
    }
}
