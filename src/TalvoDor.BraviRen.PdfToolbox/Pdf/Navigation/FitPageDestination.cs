using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox
{
    namespace Pdf.Navigation
    {
        using PdfToolbox;

        /// <summary> A destination that fits the whole page that is addressed by this destination.</summary>
        public class FitPageDestination : Pdf.Navigation.DirectDestination
        {
            /// <summary> Gets the value declaring whether to fit the actual content or the crop box</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern bool PtxPdfNav_FitPageDestination_GetFitActualContent(IntPtr handle);

            /// <summary>Creates a new fit page destination in the target document which fits the size of the specified page</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern IntPtr PtxPdfNav_FitPageDestination_Create(IntPtr targetDocument, IntPtr page, bool fitActualContent);

            /// <summary>
            /// Wraps an existing handle. The hiding factory returns this concrete type rather than
            /// the base destination type.
            /// </summary>
            internal FitPageDestination(IntPtr handle) : base(handle) { }
            internal new static FitPageDestination CreateDynamicObject(IntPtr handle)
            {
                return new FitPageDestination(handle);
            }

            /// <summary> Gets the value declaring whether to fit the actual content or the crop box</summary>
            public bool FitActualContent
            {
                get
                {
                    // The return value is both the result and the failure signal. A false result
                    // is passed to ThrowLastError(true), and if that does not throw, false stands
                    // as the value.
                    bool returnValue = PtxPdfNav_FitPageDestination_GetFitActualContent(Handle);
                    if (!returnValue)
                    {
                        Internal.NativeBase.ThrowLastError(true);
                    }

                    return returnValue;
                }
            }

            /// <summary>Creates a new fit page destination in the target document which fits the size of the specified page</summary>
            public static FitPageDestination Create(Document targetDocument, Page page, bool fitActualContent)
            {
                // The references are checked before Init and the native call.
                if (targetDocument == null)
                {
                    throw new ArgumentNullException("targetDocument");
                }
                if (page == null)
                {
                    throw new ArgumentNullException("page");
                }

                Internal.NativeBase.Init();
                var returnValue = PtxPdfNav_FitPageDestination_Create(targetDocument.Handle, page.Handle, fitActualContent);
                // Zero is the native failure signal for creation.
                if (returnValue == IntPtr.Zero)
                {
                    Internal.NativeBase.ThrowLastError(false);
                }
                return CreateDynamicObject(returnValue);
            }
        }
    }
}
