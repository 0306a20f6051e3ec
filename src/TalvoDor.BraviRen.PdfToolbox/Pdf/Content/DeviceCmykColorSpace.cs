using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Diagnostics.CodeAnalysis;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    /// <summary>Represents a device CMYK color space.</summary>
    /// <remarks>This color space has four colorants. The first colorant supports the color cyan, the
    /// second colorant supports the color magenta, the third colorant supports the color yellow and
    /// the fourth colorant supports the color black. This is the color space for process colors,
    /// and is the color space used in virtually all print production workflows.</remarks>
    public class DeviceCmykColorSpace : ColorSpace
    {
        #region "Constructors"

        /// <summary>
        /// Wraps a native colour space handle. The class makes no native calls of its own, so it
        /// has no static constructor.
        /// </summary>
        internal DeviceCmykColorSpace(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        #region "ToInternalInstance"

        /// <summary>
        /// No check is made that the handle refers to a CMYK colour space.
        /// </summary>
        internal static DeviceCmykColorSpace CreateDynamicObject(IntPtr handle)
        {
            return new DeviceCmykColorSpace(handle);
        }

        #endregion
    }
}
