using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>Provides access to a glyph in a text element.</summary>
    /// <remarks>The glyph object provides read-only access to properties of a glyph. Every time a property
    /// is retrieved, the glyph instance must be updated, means you have to retrieve a new glyph from
    /// the text element you request it from.</remarks>
    public class Glyph : NativeObject
    {
        #region "External calls"

        /// <summary>
        /// Called twice: first with a null buffer to learn the size, then with a buffer of that
        /// capacity.
        /// </summary>
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UIntPtr PtxPdfContent_Glyph_GetTextW(IntPtr handle, StringBuilder textBuffer, UIntPtr textSize);
        
        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PtxPdfContent_Glyph_GetPosition(IntPtr handle, ref Point position);

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern double PtxPdfContent_Glyph_GetWidth(IntPtr handle);

        #endregion

        #region "Constructors"

        internal Glyph(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        #region "ToInternalInstance"

        /// <summary>
        /// Each call builds a fresh wrapper. Per the class remarks, fetch the glyph again from its
        /// text element before reading further properties.
        /// </summary>
        internal static Glyph CreateDynamicObject(IntPtr handle)
        {
            return new Glyph(handle);
        }

        #endregion

        #region "Public properties"

        /// <summary>Gets the current glyph's unicode text.</summary>
		/// <remarks>Multiple glyphs may correspond to the same unicode text in case of ligatures or form
		/// alternatives. If the glyph has no unicode value (string will be empty) for the case the corresponding
		/// PDF font resource dictionary (cmap) provides the actual glyph name but not the unicode value.
		/// In this case the glyph name should be used to obtain the unicode value.</remarks>
		public string Text
		{
			[SuppressMessage("Microsoft.Design", "CA1804:RemoveUnusedLocals")]
            get
            {
                // The first call only reports the buffer size needed by the second.
                UIntPtr length = PtxPdfContent_Glyph_GetTextW(Handle, null, UIntPtr.Zero);
                if (length == UIntPtr.Zero)
                    NativeBase.ThrowLastError(false);
                StringBuilder result = new StringBuilder(((Int32)length.ToUInt32()));
                length = PtxPdfContent_Glyph_GetTextW(Handle, result, length);
                return result.ToString();
            }
		}

		/// <summary>Gets the glyph's position.</summary>
		/// <remarks> Provides the current glyph's position in the current coordinate system. If the text is
		/// painted using the text matrix, this matrix must have been transformed using the coordinate
		/// system transformation beforehand.</remarks>
		public Point Position
		{
            get
            {
                // The native call fills the point in place through the ref argument.
                Point retVal = default(Point);
                if (!PtxPdfContent_Glyph_GetPosition(Handle, ref retVal))
                    NativeBase.ThrowLastError(false);
                return retVal;
            }
		}

		/// <summary>Gets the glyph's width.</summary>
		/// <remarks>Provides the current glyph's width in the current coordinate system.</remarks>
		/// <seealso cref="Font.GetCharacterWidth"/>
		public double Width
		{
			get
            {
                var width = PtxPdfContent_Glyph_GetWidth(Handle);
                // Here -1 is the failure sentinel, so unlike the Font metrics a zero width is
                // returned unchanged.
                if (width == -1)
                    NativeBase.ThrowLastError(true);
                return width;
			}
		}
		#endregion
    }
}
