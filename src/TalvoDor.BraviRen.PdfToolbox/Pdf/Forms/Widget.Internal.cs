/*
 * Wraps a native widget handle in a Widget object, and its factory always builds the base class
 * without a type check.
 */
using System;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    public partial class Widget : NativeObject
    {
        internal Widget(IntPtr handle) : base(handle) { }

        internal static Widget CreateDynamicObject(IntPtr handle)
        {
            return new Widget(handle);
        }
    }
}
