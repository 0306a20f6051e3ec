/*
 * Turns a native text field handle into its managed class using the native type code. Code 0 gives
 * TextField, 1 gives GeneralTextField and 2 gives CombTextField. Any other code yields null.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    public partial class TextField : Field
    {
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern int PtxPdfForms_TextField_GetType(IntPtr handle);

        internal TextField(IntPtr handle) : base(handle) { }

        internal static TextField CreateDynamicObject(IntPtr handle)
        {
            switch (PtxPdfForms_TextField_GetType(handle))
            {
                case 0:
                    return new TextField(handle);
                case 1:
                    return new GeneralTextField(handle);
                case 2:
                    return new CombTextField(handle);
                default: return null;
            }
        }
    }
}
