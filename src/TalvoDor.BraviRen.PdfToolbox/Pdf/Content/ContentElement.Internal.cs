/*
 * Turns a native content element handle into the managed subclass that matches the type code the
 * native library reports for that handle.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    public partial class ContentElement : NativeObject
    {
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern int PtxPdfContent_ContentElement_GetType(IntPtr handle);

        internal ContentElement(IntPtr handle) : base(handle) { }

        internal static ContentElement CreateDynamicObject(IntPtr handle)
        {
            // The native type code picks the wrapper. Code 0 gives the base class, and codes 1 to
            // 6 give the text, group, path, image, image-mask or shading subclass. Any other code
            // returns null rather than throwing, so callers such as ContentElement.Copy can return
            // null.
            switch (PtxPdfContent_ContentElement_GetType(handle))
            {
                case 0:
                    return new ContentElement(handle);
                case 1:
                    return new TextElement(handle);
                case 2:
                    return new GroupElement(handle);
                case 3:
                    return new PathElement(handle);
                case 4:
                    return new ImageElement(handle);
                case 5:
                    return new ImageMaskElement(handle);
                case 6:
                    return new ShadingElement(handle);
                default: return null;
            }
        }
    }
}
