/*
 * Wraps a native content handle in a Content object, and its factory always builds the base class
 * without checking any native type code.
 */
using System;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    public partial class Content : NativeObject
    {
        internal Content(IntPtr handle) : base(handle) { }

        internal static Content CreateDynamicObject(IntPtr handle)
        {
            return new Content(handle);
        }
    }
}
