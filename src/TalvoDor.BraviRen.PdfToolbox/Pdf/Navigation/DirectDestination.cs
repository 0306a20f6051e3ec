/*
 * Wraps a native direct destination and exposes its page through Page. Its factory numbers
 * subtypes differently from Destination's: here 1 means LocationZoomDestination, while in
 * Destination.CreateDynamicObject 1 means NamedDestination and 3 means LocationZoomDestination, so
 * codes from the two native GetType calls must never be mixed.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
  public class DirectDestination : Destination
  {
    internal DirectDestination(IntPtr handle) : base(handle)
    {
    }

    /// <summary>
    /// Hides the base factory with new; codes 0 to 5 select the subtype and any other code returns
    /// null.
    /// </summary>
    internal static new DirectDestination CreateDynamicObject(IntPtr handle)
    {
      switch (PtxPdfNav_DirectDestination_GetType(handle))
      {
        case 0: return new DirectDestination(handle);
        case 1: return new LocationZoomDestination(handle);
        case 2: return new FitPageDestination(handle);
        case 3: return new FitWidthDestination(handle);
        case 4: return new FitHeightDestination(handle);
        case 5: return new FitRectangleDestination(handle);
        default: return null;
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern IntPtr PtxPdfNav_DirectDestination_GetPage(IntPtr handle);

    public Page Page
    {
      get
      {
        var result = PtxPdfNav_DirectDestination_GetPage(Handle);
        // A zero handle calls ThrowLastError(false) before the page wrapper is built.
        if (result == IntPtr.Zero)
          NativeBase.ThrowLastError(false);
        return Page.CreateDynamicObject(result);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int PtxPdfNav_DirectDestination_GetType(IntPtr handle);
  }
}
