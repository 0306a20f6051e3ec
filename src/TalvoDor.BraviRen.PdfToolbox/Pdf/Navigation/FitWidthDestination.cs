using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox
{
    namespace Pdf.Navigation
    {
        using PdfToolbox;

        /// <summary> A destination that fits the width of the specified page.</summary>
        public class FitWidthDestination : Pdf.Navigation.DirectDestination
        {
            /// <summary> Gets the value declaring whether to fit the actual content or the crop box</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern bool PtxPdfNav_FitWidthDestination_GetFitActualContent(IntPtr handle);

            /// <summary>Creates a new fit width destination in the target document which fits the width of the specified page</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern IntPtr PtxPdfNav_FitWidthDestination_Create(IntPtr targetDocument, IntPtr page, bool fitActualContent);

            /// <summary>
            /// Wraps an existing handle. The hiding factory returns this concrete type.
            /// </summary>
            internal FitWidthDestination(IntPtr handle) : base(handle) { }
            internal new static FitWidthDestination CreateDynamicObject(IntPtr handle)
            {
                return new FitWidthDestination(handle);
            }

            /// <summary> Gets the value declaring whether to fit the actual content or the crop box</summary>
            public bool FitActualContent
            {
                get
                {
                    // A false here may be the setting or a failure. ThrowLastError(true) is
                    // consulted, and a false that survives it is returned as the value.
                    bool returnValue = PtxPdfNav_FitWidthDestination_GetFitActualContent(Handle);
                    if (!returnValue)
                    {
                        Internal.NativeBase.ThrowLastError(true);
                    }

                    return returnValue;
                }
            }

            /// <summary>Creates a new fit width destination in the target document which fits the width of the specified page</summary>
            public static FitWidthDestination Create(Document targetDocument, Page page, bool fitActualContent)
            {
                // Null references are rejected before Init and the native call.
                if (targetDocument == null)
                {
                    throw new ArgumentNullException("targetDocument");
                }
                if (page == null)
                {
                    throw new ArgumentNullException("page");
                }

                Internal.NativeBase.Init();
                var returnValue = PtxPdfNav_FitWidthDestination_Create(targetDocument.Handle, page.Handle, fitActualContent);
                // A zero handle signals that native creation failed.
                if (returnValue == IntPtr.Zero)
                {
                    Internal.NativeBase.ThrowLastError(false);
                }
                return CreateDynamicObject(returnValue);
            }
        }
    }
}
