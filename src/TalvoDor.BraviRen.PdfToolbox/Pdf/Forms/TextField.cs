/*
 * Reads and writes a form text field's text, horizontal alignment and font size through the native
 * library. Text uses two calls: the first, with no buffer, returns the needed size, and the second
 * fills a StringBuilder of that capacity. Alignment treats Invalid from the native getter as its
 * error sentinel. FontSize is nullable. Its getter yields null when the native call returns false
 * and ThrowLastError(true) returns, and its setter sends the value as a double array built by
 * NativeObject.NullableToArray.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    public partial class TextField
    {
        /// <summary>
        /// Gets or sets the text in a text field.
        /// </summary>
        public string Text
        {
            get
            {
                // A null buffer with size zero only asks for the required buffer size. Zero is the
                // failure sentinel, and null is returned if ThrowLastError(true) returns.
                var arraySize = PtxPdfForms_TextField_GetTextW(Handle, null, UIntPtr.Zero);
                if (arraySize == UIntPtr.Zero)
                {
                    NativeBase.ThrowLastError(true);
                    return default;
                }

                // The capacity comes from the size query. For example, a reported size of 6 gives
                // a StringBuilder with capacity 6 for the second call to fill.
                var sb = new StringBuilder((int)arraySize.ToUInt32());
                PtxPdfForms_TextField_GetTextW(Handle, sb, arraySize);
                return sb.ToString();
            }
            set
            {
                // The value is marshalled as a wide-character string, and a false return marks
                // failure.
                if (!PtxPdfForms_TextField_SetTextW(Handle, value))
                {
                    NativeBase.ThrowLastError();
                }
            }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment for the <see cref="TextField"/>.
        /// </summary>
        public Geometry.HorizontalAlignment Alignment
        {
            get
            {
                var ret = PtxPdfForms_TextField_GetAlignment(Handle);
                // Invalid is the native getter's failure sentinel.
                if (ret == Geometry.HorizontalAlignment.Invalid)
                {
                    NativeBase.ThrowLastError(true);
                }

                return ret;
            }
            set
            {
                if (!PtxPdfForms_TextField_SetAlignment(Handle, value))
                {
                    NativeBase.ThrowLastError();
                }
            }
        }

        /// <summary>
        /// Gets or sets the font size to use for text drawn in this form field.
        /// </summary>
        public double? FontSize
        {
            get
            {
                var ret = 0.0;
                // ret starts at 0.0 and holds the size only after a successful native call.
                if (!PtxPdfForms_TextField_GetFontSize(Handle, ref ret))
                {
                    NativeBase.ThrowLastError(true);
                    // For double?, default is null, not 0.
                    return default;
                }

                return ret;
            }
            set
            {
                // The native setter takes a double array rather than a nullable, so the value is
                // converted before the call.
                if (!PtxPdfForms_TextField_SetFontSize(Handle, NativeObject.NullableToArray(value)))
                {
                    NativeBase.ThrowLastError();
                }
            }
        }

        #region interop
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern UIntPtr PtxPdfForms_TextField_GetTextW(IntPtr handle, StringBuilder textBuffer, UIntPtr textSize);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfForms_TextField_SetTextW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string text);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern Geometry.HorizontalAlignment PtxPdfForms_TextField_GetAlignment(IntPtr handle);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfForms_TextField_SetAlignment(IntPtr handle, Geometry.HorizontalAlignment alignment);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfForms_TextField_GetFontSize(IntPtr handle, ref double retNullable);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfForms_TextField_SetFontSize(IntPtr handle, double[] fontSize);
        #endregion interop
    }
}
