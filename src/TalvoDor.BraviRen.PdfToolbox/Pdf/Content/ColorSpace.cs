using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
    public partial class ColorSpace : NativeObject
    {
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern int PtxPdfContent_ColorSpace_GetComponentCount(IntPtr handle);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern IntPtr PtxPdfContent_ColorSpace_CreateProcessColorSpace(IntPtr targetDocument, ProcessColorSpaceType type);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern IntPtr PtxPdfContent_ColorSpace_Copy(IntPtr targetDocument, IntPtr colorSpace);

        /// <summary>
        /// The number of components of colors in this color space.
        /// </summary>
        public int ComponentCount
        {
            get
            {
                var ret = PtxPdfContent_ColorSpace_GetComponentCount(Handle);
                // Zero is the failure value of the native call, so the last error is consulted
                // before a zero count is returned.
                if (ret == 0)
                {
                    NativeBase.ThrowLastError(true);
                }

                return ret;
            }
        }

        /// <summary>
        /// Creates a new <see cref="ColorSpace"/> instance of the specified type and associated to the specified <paramref name="targetDocument"/>.
        /// </summary>
        /// <param name="targetDocument">The target document for the new color space.</param>
        /// <param name="type">The type of process color space to create.</param>
        /// <returns>A <see cref="ColorSpace"/> instance.</returns>
        public static ColorSpace CreateProcessColorSpace(Document targetDocument, ProcessColorSpaceType type)
        {
            // Checked before NativeBase.Init so a null document never reaches the native library.
            if (targetDocument == null)
            {
                throw new ArgumentNullException(nameof(targetDocument));
            }

            // Initializes the native library before the first native call, since this static
            // factory can run before any instance exists.
            NativeBase.Init();
            var ret = PtxPdfContent_ColorSpace_CreateProcessColorSpace(targetDocument.Handle, type);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError();
            }

            // The result is typed by the code the native side reports, so callers may receive a
            // subclass of ColorSpace.
            return ColorSpace.CreateDynamicObject(ret);
        }

        /// <summary>
        /// Creates a copy of the specified <paramref name="colorSpace"/> and associates it with the specified <paramref name="targetDocument"/>.
        /// </summary>
        /// <param name="targetDocument">The target document for the new color space.</param>
        /// <param name="colorSpace">The <see cref="ColorSpace"/> to copy.</param>
        /// <returns>A new <see cref="ColorSpace"/> with equal properties as the source <paramref name="colorSpace"/>.</returns>
        public static ColorSpace Copy(Document targetDocument, ColorSpace colorSpace)
        {
            if (targetDocument == null)
            {
                throw new ArgumentNullException(nameof(targetDocument));
            }

            // Both arguments are validated before the native call, so a null handle is never
            // passed for either.
            if (colorSpace == null)
            {
                throw new ArgumentNullException(nameof(colorSpace));
            }

            NativeBase.Init();
            var ret = PtxPdfContent_ColorSpace_Copy(targetDocument.Handle, colorSpace.Handle);
            if (ret == IntPtr.Zero)
            {
                NativeBase.ThrowLastError();
            }

            // The copy is typed by the code the native side reports for it, not by the runtime
            // type of colorSpace.
            return ColorSpace.CreateDynamicObject(ret);
        }

        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern int PtxPdfContent_ColorSpace_GetType(IntPtr handle);

        internal ColorSpace(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Maps the native type code to the matching wrapper class. The cases must stay in step
        /// with the codes PtxPdfContent_ColorSpace_GetType returns. Code 0 gives a plain
        /// ColorSpace.
        /// </summary>
        internal static ColorSpace CreateDynamicObject(IntPtr handle)
        {
            switch (PtxPdfContent_ColorSpace_GetType(handle))
            {
                case 0:
                    return new ColorSpace(handle);
                case 1:
                    return new DeviceGrayColorSpace(handle);
                case 2:
                    return new DeviceRgbColorSpace(handle);
                case 3:
                    return new DeviceCmykColorSpace(handle);
                case 4:
                    return new CalibratedGrayColorSpace(handle);
                case 5:
                    return new CalibratedRgbColorSpace(handle);
                case 6:
                    return new LabColorSpace(handle);
                case 7:
                    return new IccBasedColorSpace(handle);
                case 8:
                    return new IndexedColorSpace(handle);
                case 9:
                    return new SeparationColorSpace(handle);
                case 10:
                    return new NChannelColorSpace(handle);
                // An unrecognised type code yields null rather than an exception.
                default: return null;
            }
        }
    }
}
