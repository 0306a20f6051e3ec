using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Diagnostics.CodeAnalysis;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>Represents a device gray color space.</summary>
    /// <remarks>This color space has one colorant. The colorant is black and is the only colorant used to
    /// print or display this color space. This color space always uses 8 bits per component.</remarks>
    public class DeviceGrayColorSpace : ColorSpace
    {
        #region "Constructors"

        /// <summary>
        /// Adds no members to ColorSpace; the type only marks the gray colour space.
        /// </summary>
        internal DeviceGrayColorSpace(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        #region "ToInternalInstance"

        /// <summary>
        /// Builds a new wrapper for every call and does not check the handle's colour space kind.
        /// </summary>
        internal static DeviceGrayColorSpace CreateDynamicObject(IntPtr handle)
        {
            return new DeviceGrayColorSpace(handle);
        }

        #endregion
    }
}
