using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Diagnostics.CodeAnalysis;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>Represents a device RGB color space.</summary>
    /// <remarks>This color space has three colorants. The first colorant supports the color red, the
    /// second colorant supports the color green, and the third colorant supports the color blue.
    /// This is the color space for video display, computer scanners and digital cameras.</remarks>
    public class DeviceRgbColorSpace : ColorSpace
    {
        #region "Constructors"

        /// <summary>
        /// Adds no native calls, so unlike classes with externs it needs no static initialiser.
        /// </summary>
        internal DeviceRgbColorSpace(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        #region "ToInternalInstance"

        /// <summary>
        /// The caller is responsible for passing a handle that refers to an RGB colour space.
        /// </summary>
        internal static DeviceRgbColorSpace CreateDynamicObject(IntPtr handle)
        {
            return new DeviceRgbColorSpace(handle);
        }

        #endregion
    }
}
