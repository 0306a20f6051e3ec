/*
 * Wraps a native color space handle as a calibrated gray color space;
 * ColorSpace.CreateDynamicObject picks this class for native type code 4.
 */
using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>
    /// The only member beyond the base class is construction from a handle, so every operation
    /// comes from ColorSpace.
    /// </summary>
    public class CalibratedGrayColorSpace : ColorSpace
    {
        internal CalibratedGrayColorSpace(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Builds the wrapper without asking the native side for a type code, unlike
        /// ColorSpace.CreateDynamicObject.
        /// </summary>
        internal static CalibratedGrayColorSpace CreateDynamicObject(IntPtr handle)
        {
            return new CalibratedGrayColorSpace(handle);
        }
    }
}
