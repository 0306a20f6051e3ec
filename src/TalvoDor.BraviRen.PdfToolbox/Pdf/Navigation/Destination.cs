/*
 * Wraps a native destination handle and picks the managed subclass that matches the native type
 * code, so callers get a NamedDestination, one of the direct destination kinds, or a plain
 * Destination. Target asks the native side for the resolved direct destination and rebuilds it
 * through DirectDestination's own factory rather than this one.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
  public class Destination : NativeObject
  {
    internal Destination(IntPtr handle) : base(handle)
    {
    }

    /// <summary>
    /// Type codes 0 to 7 map to this class and its subclasses; any other code yields null rather
    /// than an exception.
    /// </summary>
    internal static Destination CreateDynamicObject(IntPtr handle)
    {
      switch (PtxPdfNav_Destination_GetType(handle))
      {
        case 0: return new Destination(handle);
        case 1: return new NamedDestination(handle);
        case 2: return new DirectDestination(handle);
        case 3: return new LocationZoomDestination(handle);
        case 4: return new FitPageDestination(handle);
        case 5: return new FitWidthDestination(handle);
        case 6: return new FitHeightDestination(handle);
        case 7: return new FitRectangleDestination(handle);
        default: return null;
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern IntPtr PtxPdfNav_Destination_GetTarget(IntPtr handle);

    public DirectDestination Target
    {
      get
      {
        var handle = PtxPdfNav_Destination_GetTarget(Handle);
        if (handle == IntPtr.Zero)
          NativeBase.ThrowLastError(false);
        return DirectDestination.CreateDynamicObject(handle);
      }
    }

    [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int PtxPdfNav_Destination_GetType(IntPtr handle);
  }
}
