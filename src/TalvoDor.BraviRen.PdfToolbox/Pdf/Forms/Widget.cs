/*
 * Reads a form widget's bounding box and its hidden and no-print flags from the native library.
 * The box is filled into a default-initialized rectangle passed by reference, and a false return
 * goes to ThrowLastError. For both flags, false is a normal answer and also the failure sentinel.
 * Every false result therefore passes through ThrowLastError(true) before it is returned, while
 * true returns directly.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    public partial class Widget
    {
        /// <summary>
        /// The bounding box of this widget in default user space units.
        /// </summary>
        public Geometry.Real.Rectangle BoundingBox
        {
            get
            {
                Geometry.Real.Rectangle ret = new Geometry.Real.Rectangle();
                // The native call fills ret in place, and false marks failure.
                if (!PtxPdfForms_Widget_GetBoundingBox(Handle, ref ret))
                {
                    NativeBase.ThrowLastError();
                }

                return ret;
            }
        }

        /// <summary>
        /// A value indicating whether the annotation is hidden by its own flag.
        /// </summary>
        public bool Hidden
        {
            get
            {
                var ret = PtxPdfForms_Widget_GetHidden(Handle);
                // False is also the ordinary answer for a widget whose hidden flag is not set, so
                // this branch runs on each such read.
                if (ret == false)
                {
                    NativeBase.ThrowLastError(true);
                }

                return ret;
            }
        }

        /// <summary>
        /// A value indicating whether the annotation must not be printed.
        /// </summary>
        public bool NoPrint
        {
            get
            {
                var ret = PtxPdfForms_Widget_GetNoPrint(Handle);
                // As with Hidden, false is both a normal answer and the sentinel, so each
                // non-no-print read goes through ThrowLastError(true).
                if (ret == false)
                {
                    NativeBase.ThrowLastError(true);
                }

                return ret;
            }
        }

        #region interop
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfForms_Widget_GetBoundingBox(IntPtr handle, ref Geometry.Real.Rectangle boundingBox);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfForms_Widget_GetHidden(IntPtr handle);
        [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)] private static extern bool PtxPdfForms_Widget_GetNoPrint(IntPtr handle);
        #endregion interop
    }
}
