using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>Encapsulates the complete information of font specification required to draw text.
    /// It can be taken from a PDF document's resources or created from scratch.</summary>
    /// <remarks>A font can be created from scratch like embedding an external font, replacing the
    /// font normally stored with a text object in PDF or constructing a font system-independently to
    /// measure text.</remarks>
    public class Font : NativeObject
    {
        #region "External calls"
        
        /// <summary>
        /// Size query and copy share one entry point. A null buffer with size zero returns the
        /// buffer size needed for the second call.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UIntPtr PtxPdfContent_Font_GetBaseFontW(IntPtr handle, StringBuilder baseFontBuffer, UIntPtr baseFontSize);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_Font_GetWeight(IntPtr handle, ref FontWeight retNullable);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern double PtxPdfContent_Font_GetItalicAngle(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern double PtxPdfContent_Font_GetAscent(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern double PtxPdfContent_Font_GetDescent(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern double PtxPdfContent_Font_GetCapHeight(IntPtr handle);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_Font_GetLeading(IntPtr handle, ref double retNullable);

        /// <summary>
        /// embedded has no MarshalAs, so it uses the default P/Invoke bool rules, a 4-byte BOOL.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfContent_Font_Create(IntPtr targetDocument, [In] in NativeStreamDescriptor stream, bool embedded);

        /// <summary>
        /// family and style go out as UTF-16 pointers. A null string is marshalled as a null
        /// pointer.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfContent_Font_CreateFromSystemW(IntPtr targetDocument, [In] [MarshalAs(UnmanagedType.LPWStr)] string family, [In] [MarshalAs(UnmanagedType.LPWStr)] string style, bool embedded);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern double PtxPdfContent_Font_GetCharacterWidth(IntPtr handle, int character);
        #endregion

        #region "Constructors"

        /// <summary>
        /// Wraps the handle without validation; the factories below check for zero before calling
        /// here.
        /// </summary>
        internal Font(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        #region "ToInternalInstance"

        internal static Font CreateDynamicObject(IntPtr handle)
        {
            return new Font(handle);
        }

        #endregion

        #region "Public properties"

        /// <summary>Gets the font's base name PostScript name.</summary>
		/// <remarks> Gives the BaseFont entry of the Resource dictionary entry that represents this font.</remarks>
		public string BaseFont
		{
			[SuppressMessage("SonarQube", "S2637:\"NonNullable\" annotation is violated by passing null argument", Justification = "Returned value is checked")]
            get
            {
                // The first call only asks for the size. Zero means there is no name or an error,
                // and the property yields null when the error check does not throw.
                UIntPtr resultSize = PtxPdfContent_Font_GetBaseFontW(Handle, null, UIntPtr.Zero);
                if (resultSize == UIntPtr.Zero)
                {
                    NativeBase.ThrowLastError(true);
                    return null;
                }

                // The capacity comes from the size query, so the second call fills the buffer in
                // one pass.
                StringBuilder retVal = new StringBuilder((int)resultSize.ToUInt32());
                PtxPdfContent_Font_GetBaseFontW(Handle, retVal, resultSize);
                return retVal.ToString();
            }
		}

		/// <summary>Gets the font's weight.</summary>
		/// <remarks>This retrieves the font's weight entry, indicating the boldness of the font's shapes.
		/// Not every font has a weight specification; in that case
		/// the method returns null.</remarks>
		public FontWeight? Weight
		{
			get
			{
                FontWeight retVal = default;
                // False covers both a failure and a font without a weight entry. When the error
                // check does not throw, the missing weight is returned as null rather than as a
                // default enum value.
                if (!PtxPdfContent_Font_GetWeight(Handle, ref retVal))
                {
                    NativeBase.ThrowLastError(true);
                    return null;
                }
                return retVal;

            }
		}

		/// <summary>Gets the font's italic angle in degrees.</summary>
		/// <remarks>This retrieves the font's italic angle.
		/// It is non-zero for slanted fonts and 0 for upright fonts.</remarks>
		public double ItalicAngle
		{
			get {
                // An upright font has angle 0, which is also the failure value. The error lookup
                // therefore runs with true instead of throwing unconditionally.
                double retVal = PtxPdfContent_Font_GetItalicAngle(Handle);
                if (retVal == default)
                    NativeBase.ThrowLastError(true);
                return retVal;
            }
		}

		/// <summary>Gets the ascent value.</summary>
        /// <remarks>This retrieves the ascent of the font as base line distance to the top of a regular 'X',
        /// ascents of CJK characters or maximum ascent inside a set of characters are not measured by
        /// this value.</remarks>
		public double Ascent
		{
			get {
                // Same zero-as-failure convention as ItalicAngle.
                double retVal = PtxPdfContent_Font_GetAscent(Handle);
                if (retVal == default)
                    NativeBase.ThrowLastError(true);
                return retVal;
            }
		}

		/// <summary>Gets the descent value.</summary>
        /// <remarks>This retrieves the descent of the font as base line distance to the bottom of a regular 'X',
        /// descents of CJK characters or minimum descent inside a set of characters are not measured by
        /// this value.</remarks>
		public double Descent
		{
			get {
                // Zero again marks failure. A valid descent usually lies below the baseline and so
                // is not expected to be zero.
                double retVal = PtxPdfContent_Font_GetDescent(Handle);
                if (retVal == default)
                    NativeBase.ThrowLastError(true);
                return retVal;
            }
		}

		/// <summary>Gets the cap height value.</summary>
        /// <remarks>This retrieves the cap height of the font as base line distance to the top of a regular 'A'.</remarks>
		public double CapHeight
        {
            get
            {
                // Same zero check as the other metrics.
                double retVal = PtxPdfContent_Font_GetCapHeight(Handle);
                if (retVal == default)
                    NativeBase.ThrowLastError(true);
                return retVal;
            }
        }

		/// <summary>Gets the leading.</summary>
		/// <remarks>This function retrieves the font's leading, measured in text space units.</remarks>
		public double? Leading
		{
			get {
                double retVal = 0.0;
                // False means either an error or no leading entry. The latter is reported as null
                // rather than as 0.0.
                if (!PtxPdfContent_Font_GetLeading(Handle, ref retVal))
                {
                    NativeBase.ThrowLastError(true);
                    return null;
                }
                return retVal;

            }
		}

		#endregion
		
		#region "Factory methods"

        /// <summary>Creates a font from a stream.</summary>
        /// <param name="targetDocument"> Target document for the font.</param>
        /// <param name="stream">Stream containing the font data.</param>
        /// <param name="embedded">Specify if when writing this font, if the complete font definition should be
        /// externalized into a PDF font dictionary (<c>true</c>) or if the font should be represented by
        /// its base name only <c>false</c>.</param>
        /// <returns>A new PDF font object represented by the passed stream. A new font settings object
        /// reflecting the font's attributes is created along this way.</returns>
        /// <remarks>The stream is read to obtain all attributes of the font. This might consume a lot of
        /// memory. Furthermore the font was totally copied into the given target document which may
        /// consume a lot of space in this document. To avoid this overhead retrieve existing fonts from
        /// the document's resource dictionary or from another document. The stream only is needed to
        /// create a new font which is not inside any document or to use external fonts instead of
        /// document-internal fonts.</remarks>
		[SuppressMessage("SonarQube", "S1215:\"GC.SuppressFinalize\" should not be called", Justification = "Suppression of finalization is necessary for proper resource cleanup")]
        public static Font Create(Document targetDocument, System.IO.Stream stream, bool embedded)
        {
            if (targetDocument == null)
                throw new ArgumentNullException(nameof(targetDocument));
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // Font has no static constructor, so the static factories call Init themselves before
            // the first native call.
            NativeBase.Init();

            // The descriptor lets the native side read the managed stream during the call. The
            // whole font is read here, which can use a lot of memory for large fonts.
            NativeStreamDescriptor streamDescriptor = new NativeStreamDescriptor(stream);
            IntPtr handle = PtxPdfContent_Font_Create(targetDocument.Handle, streamDescriptor, embedded);
            if (handle == IntPtr.Zero)
                NativeBase.ThrowLastError();

            return CreateDynamicObject(handle);
        }

        /// <summary>Creates a font using family and style.</summary>
        /// <param name="targetDocument"> Target document for the font.</param>
        /// <param name="family">Name of the font family.</param>
        /// <param name="style">Name of the font style.</param>
        /// <param name="embedded">Specify if when writing this font, if the complete font definition should be
        /// externalized into a PDF font dictionary (<c>true</c>) or if the font should be represented by
        /// its base name only <c>false</c>.</param>
        /// <returns>A new PDF font object represented by the font's family and style. A new font settings object
        /// reflecting the font's attributes is created along this way.</returns>
        /// <remarks>If the family and style name a font installed on the system, this function
        ///  searches for a font resource on a suitable place and creates a font object
        /// representing this font resource. The method might consume a lot of space
        /// in the target document, even if the font is not going to be painted. It only could be used
        /// to compute text sizes and positions. See also Create(Document, System.IO.Stream, Boolean).</remarks>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Is accepting maybe a null family name")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Is accepting maybe a null style name")]
		[SuppressMessage("SonarQube", "S1215:\"GC.SuppressFinalize\" should not be called", Justification = "Suppression of finalization is necessary for proper resource cleanup")]
		public static Font CreateFromSystem(Document targetDocument, string family, string style, bool embedded)
        {
            if (targetDocument == null)
                throw new ArgumentNullException(nameof(targetDocument));

            NativeBase.Init();

            // family and style may be null, as the suppressed CA1062 warnings state. Only
            // targetDocument is checked.
            IntPtr handle = PtxPdfContent_Font_CreateFromSystemW(targetDocument.Handle, family, style, embedded);
            if (handle == IntPtr.Zero)
                NativeBase.ThrowLastError();

            // Each factory call yields a new wrapper around the new native font.
            return CreateDynamicObject(handle);
        }

        #endregion

        #region "Public methods"

        /// <summary>Gets the given character's width.</summary>
		/// <remarks> Retrieves the width of this character when using no individual character spacing.
		/// If the total width depends on the context (like ligature support in OpenType fonts) a good average
		/// width in a specific context can be achieved by measuring a stand-alone character which
		/// was found in the given context of use and by multiplying it with the occurrence number of
		/// the character in the given context. The text position adjustment operator 'Td' may be used
		/// to correct the estimation afterwards.</remarks>
		/// <param name="character">Character.</param>
		public double GetCharacterWidth(int character)
		{
            // A width of zero is both a possible result and the failure value. The error lookup
            // therefore runs with true.
            double retVal = PtxPdfContent_Font_GetCharacterWidth(Handle, character);
            if (retVal == default)
                NativeBase.ThrowLastError(true);
            return retVal;
		}

		#endregion
    }
}
