using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
    /// <summary>
    /// Custom stamp annotation.
    ///
    /// This class will always render with RenderQuality.Creation even if RenderQuality.Final is chosen.
    /// </summary>
    public class CustomStamp : Stamp
    {
        /// <summary>
        /// Wraps a native custom stamp handle; new instances come from Create.
        /// </summary>
        internal CustomStamp(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Hides the base factory, so Create gets a CustomStamp directly without going through the
        /// native type code.
        /// </summary>
        internal static new CustomStamp CreateDynamicObject(IntPtr handle)
        {
            return new CustomStamp(handle);
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfAnnots_CustomStamp_GetAppearance(IntPtr handle);

        /// <summary>
        /// Gets the stamps appearance.
        ///
        /// When appearance is replaced with <see cref="Content.Group.SetContent" /> and then <see cref="IPageContainer.UpdateContent" /> is called
        /// the group will be transformed into a form XObject and added to page contents resulting in its appearance
        /// on Page.
        /// </summary>
        /// <value>
        /// The appearance.
        /// </value>
        public Group Appearance
        {
            get
            {
                // The group returned wraps the stamp's native appearance. Changes only show on the
                // page after the content update described above.
                IntPtr ptr = PtxPdfAnnots_CustomStamp_GetAppearance(Handle);
                if (ptr == IntPtr.Zero)
                    NativeBase.ThrowLastError();
                return Group.CreateDynamicObject(ptr);
            }
        }

        [DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PtxPdfAnnots_CustomStamp_Create(
            IntPtr targetDocument,
            in Rectangle boundingBox);

        /// <summary>
        /// Creates a new instance of the <see cref="CustomStamp" />  with empty appearance.
        /// </summary>
        /// <param name="targetDocument">The target document.</param>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">targetDocument is required</exception>
        public static CustomStamp Create(Document targetDocument, Rectangle boundingBox)
        {
            if (targetDocument == null)
                throw new ArgumentNullException("targetDocument");
            // The native library is initialised before the first native call, since a static
            // factory may run before any instance exists.
            NativeBase.Init();
            // The rectangle is passed as a read-only reference, so the native side reads the
            // caller's value without a copy.
            IntPtr ptr = PtxPdfAnnots_CustomStamp_Create(
                targetDocument.Handle,
                in boundingBox);
            if (ptr == IntPtr.Zero)
                NativeBase.ThrowLastError();
            return CreateDynamicObject(ptr);
        }
    }
}
