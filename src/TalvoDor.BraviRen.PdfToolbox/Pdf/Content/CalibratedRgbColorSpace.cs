/*
 * Wraps a native color space handle as a calibrated RGB color space;
 * ColorSpace.CreateDynamicObject picks this class for native type code 5.
 */
using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    public class CalibratedRgbColorSpace : ColorSpace
    {
        internal CalibratedRgbColorSpace(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Builds the wrapper without asking the native side for a type code, unlike
        /// ColorSpace.CreateDynamicObject.
        /// </summary>
        internal static CalibratedRgbColorSpace CreateDynamicObject(IntPtr handle)
        {
            return new CalibratedRgbColorSpace(handle);
        }
    }
}
