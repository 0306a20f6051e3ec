using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;


namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
    /// <summary> Represents a page link which associates a location in the page, or its active area, with a target.</summary>
    public class Link : Internal.NativeObject
    {
        /// <summary> Gets the quadrilaterals defining the link's active area</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfNav_Link_GetActiveArea(IntPtr handle);

        /// <summary>Gets the bounding box of the link in the coordinates of the page it belongs to.</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfNav_Link_GetBoundingBox(IntPtr handle, ref TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle boundingBox);

        /// <summary> Gets the value defining whether the link is hidden.</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfNav_Link_GetHidden(IntPtr handle);

        /// <summary> Gets a value defining whether to print the link. </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfNav_Link_GetNoPrint(IntPtr handle);

        /// <summary> Sets the stroke style (PDF line dash and path shape) for the link's border.</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern bool PtxPdfNav_Link_SetBorderStyle(IntPtr handle, IntPtr borderStyle);

        /// <summary>Copies a link to the target document</summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern IntPtr PtxPdfNav_Link_Copy(IntPtr targetDocument, IntPtr link);

        /// <summary>
        /// Returns the type code that CreateDynamicObject uses to choose the wrapper class.
        /// </summary>
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern int PtxPdfNav_Link_GetType(IntPtr handle);

        internal Link(IntPtr handle) : base(handle) { }
        internal static Link CreateDynamicObject(IntPtr handle)
        {
            // Codes 0 to 3 map to Link, InternalLink, WebLink and EmbeddedPdfLink.
            switch (PtxPdfNav_Link_GetType(handle))
            {
                case 0:
                    return new Link(handle);
                case 1:
                    return new InternalLink(handle);
                case 2:
                   return new WebLink(handle);
                case 3:
                   return new EmbeddedPdfLink(handle);
                // An unknown type code yields null, and Copy passes that null on to its caller.
                default:
                    return null;
            }
        }

        /// <summary> Gets the quadrilaterals defining the link's active area</summary>
        public TalvoDor.BraviRen.PdfToolbox.Geometry.Real.QuadrilateralList ActiveArea
        {
            get
            {
                // A zero handle always raises here; the active area is never reported as null.
                var returnValue = PtxPdfNav_Link_GetActiveArea(Handle);
                if (returnValue == IntPtr.Zero)
                {
                    Internal.NativeBase.ThrowLastError(false);
                }
                return TalvoDor.BraviRen.PdfToolbox.Geometry.Real.QuadrilateralList.CreateDynamicObject(returnValue);
            }
        }

        /// <summary>Gets the bounding box of the link in the coordinates of the page it belongs to.</summary>
        public TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle BoundingBox
        {
            get
            {
                // Passed by ref for the native side to fill. A false result always raises, so the
                // default rectangle is never returned after a failure.
                TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle returnValue = new TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle();
                if (!PtxPdfNav_Link_GetBoundingBox(Handle, ref returnValue))
                {
                    Internal.NativeBase.ThrowLastError(false);
                }

                return returnValue;
            }
        }

        /// <summary> Gets the value defining whether the link is hidden.</summary>
        public bool Hidden
        {
            get
            {
                // False is both the flag value and the failure signal; ThrowLastError(true) runs
                // on every false, and false is returned if it does not throw.
                bool returnValue = PtxPdfNav_Link_GetHidden(Handle);
                if (!returnValue)
                {
                    Internal.NativeBase.ThrowLastError(true);
                }

                return returnValue;
            }
        }

        /// <summary> Gets a value defining whether to print the link. </summary>
        public bool NoPrint
        {
            get
            {
                bool returnValue = PtxPdfNav_Link_GetNoPrint(Handle);
                if (!returnValue)
                {
                    Internal.NativeBase.ThrowLastError(true);
                }

                return returnValue;
            }
        }

        /// <summary> Sets the stroke style (PDF line dash and path shape) for the link's border.</summary>
        public TalvoDor.BraviRen.PdfToolbox.Pdf.Content.Stroke BorderStyle
        {
            set
            {
                // Write-only property. A null stroke is sent as a zero handle.
                if (!PtxPdfNav_Link_SetBorderStyle(Handle, value != null ? value.Handle : IntPtr.Zero))
                {
                    Internal.NativeBase.ThrowLastError(false);
                }
            }
        }

        /// <summary>Copies a link to the target document</summary>
        public static Link Copy(Document targetDocument, Link link)
        {
            if (targetDocument == null)
            {
                throw new ArgumentNullException("targetDocument");
            }
            if (link == null)
            {
                throw new ArgumentNullException("link");
            }

            // Both arguments are checked before Init, so null arguments never reach the native
            // library.
            Internal.NativeBase.Init();
            var returnValue = PtxPdfNav_Link_Copy(targetDocument.Handle, link.Handle);
            if (returnValue == IntPtr.Zero)
            {
                Internal.NativeBase.ThrowLastError(false);
            }
            // The copy is wrapped through type dispatch, so the result can be a Link subclass, or
            // null for an unknown code.
            return CreateDynamicObject(returnValue);
        }
    }
}
