using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;

namespace TalvoDor.BraviRen.PdfToolbox
{
    namespace Pdf.Navigation
    {
        using PdfToolbox;

        /// <summary> A destination fitting a rectangle in the bounds of the page.</summary>
        public class FitRectangleDestination : DirectDestination
        {
            /// <summary> Gets the rectangle which will be aligned to the viewport.</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern bool PtxPdfNav_FitRectangleDestination_GetRectangle(IntPtr handle, ref TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle rectangle);

            /// <summary>Creates a new destination instance which is fitting a rectangle in the bounds of the page.</summary>
            [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
            static extern IntPtr PtxPdfNav_FitRectangleDestination_Create(IntPtr targetDocument, IntPtr page, in TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle rectangle);

            /// <summary>
            /// Wraps an existing handle. The hiding factory yields this concrete destination type.
            /// </summary>
            internal FitRectangleDestination(IntPtr handle) : base(handle) { }
            internal new static FitRectangleDestination CreateDynamicObject(IntPtr handle)
            {
                return new FitRectangleDestination(handle);
            }

            /// <summary> Gets the rectangle which will be aligned to the viewport.</summary>
            public TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle Rectangle
            {
                get
                {
                    // The native call fills this through ref; the default-constructed rectangle is
                    // only a starting point.
                    TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle returnValue = new TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle();
                    if (!PtxPdfNav_FitRectangleDestination_GetRectangle(Handle, ref returnValue))
                    {
                        // Unlike the flag getters, a false return here is always treated as
                        // failure.
                        Internal.NativeBase.ThrowLastError(false);
                    }

                    return returnValue;
                }
            }

            /// <summary>Creates a new destination instance which is fitting a rectangle in the bounds of the page.</summary>
            public static FitRectangleDestination Create(Document targetDocument, Page page, TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Rectangle rectangle)
            {
                // The rectangle is a value type and needs no null check; only the two reference
                // arguments do.
                if (targetDocument == null)
                {
                    throw new ArgumentNullException("targetDocument");
                }
                if (page == null)
                {
                    throw new ArgumentNullException("page");
                }

                Internal.NativeBase.Init();
                var returnValue = PtxPdfNav_FitRectangleDestination_Create(targetDocument.Handle, page.Handle, rectangle);
                if (returnValue == IntPtr.Zero)
                {
                    // Unlike the other factories, this failure goes through ThrowLastError(true).
                    // A zero handle that survives it makes the method return null, so callers must
                    // allow for null.
                    Internal.NativeBase.ThrowLastError(true);
                }
                if (returnValue == IntPtr.Zero)
                {
                    return null;
                }
                return CreateDynamicObject(returnValue);
            }
        }
    }
}
