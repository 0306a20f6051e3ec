using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;


namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
    /// <summary>  An internal link to jump to a linked target location defined by a destination object. </summary>
    public class InternalLink : Link
    {
        /// <summary> Gets the destination of the link.</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfNav_InternalLink_GetDestination(IntPtr handle);

        /// <summary>Creates a new internal link ("go-to" action annotation) in the target document with the bounding box defined by the rectangle, linking to a destination.</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfNav_InternalLink_Create(IntPtr targetDocument, in Rectangle boundingBox, IntPtr target);

        /// <summary>Creates a new internal link ("go-to" action annotation) in the target document with the table of quadrilaterals defining the link's active area which is linking to a destination.</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfNav_InternalLink_CreateFromQuadrilaterals(IntPtr targetDocument, IntPtr activeArea, IntPtr target);

        /// <summary>
        /// Wraps an existing handle. The hiding factory gives callers this concrete link type.
        /// </summary>
        internal InternalLink(IntPtr handle) : base(handle) { }
        internal new static InternalLink CreateDynamicObject(IntPtr handle)
        {
            return new InternalLink(handle);
        }

        /// <summary> Gets the destination of the link. </summary>
        public TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Destination Destination
        {
            get
            {
                // The native getter hands back a handle to the link's destination; zero means
                // failure.
                var returnValue = PtxPdfNav_InternalLink_GetDestination(Handle);
                if (returnValue == IntPtr.Zero)
                {
                    Internal.NativeBase.ThrowLastError(false);
                }
                // The result is wrapped through Destination's own factory rather than a specific
                // subclass, so it is typed as Destination.
                return TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Destination.CreateDynamicObject(returnValue);
            }
        }

        /// <summary> Creates a new internal link ("go-to" action annotation) in the target document with the bounding box defined by the rectangle, linking to a destination.</summary>
        public static InternalLink Create(Document targetDocument, TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle boundingBox, TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Destination target)
        {
            // Only the reference arguments are null-checked; the bounding box is a struct passed
            // by in.
            if (targetDocument == null)
            {
                throw new ArgumentNullException("targetDocument");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // Init runs after the argument checks and before this method's first native call.
            Internal.NativeBase.Init();
            var returnValue = PtxPdfNav_InternalLink_Create(targetDocument.Handle, boundingBox, target.Handle);
            // A zero handle is the native failure signal.
            if (returnValue == IntPtr.Zero)
            {
                Internal.NativeBase.ThrowLastError(false);
            }
            return CreateDynamicObject(returnValue);
        }

        /// <summary> Creates a new internal link ("go-to" action annotation) in the target document with the table of quadrilaterals defining the link's active area which is linking to a destination.</summary>
        public static InternalLink CreateFromQuadrilaterals(Document targetDocument, TalvoDor.BraviRen.PdfToolbox.Geometry.Real.QuadrilateralList activeArea, TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation.Destination target)
        {
            // All three references are checked before any native work starts.
            if (targetDocument == null)
            {
                throw new ArgumentNullException("targetDocument");
            }
            if (activeArea == null)
            {
                throw new ArgumentNullException("activeArea");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            Internal.NativeBase.Init();
            var returnValue = PtxPdfNav_InternalLink_CreateFromQuadrilaterals(targetDocument.Handle, activeArea.Handle, target.Handle);
            // Zero means the native side could not create the link.
            if (returnValue == IntPtr.Zero)
            {
                Internal.NativeBase.ThrowLastError(false);
            }
            return CreateDynamicObject(returnValue);
        }
    }
}
