/*
 * Wraps a native stamp annotation, chooses the wrapper class from the native stamp type, and
 * exposes the stamp's popup and popup background paint. CreateDynamicObject asks the native
 * library for the handle's StampType before constructing anything, so a handle comes back as a
 * Stamp, TextStamp or CustomStamp, or as null. Each property getter makes one export call on the
 * inherited Handle and sends a zero handle to NativeBase.ThrowLastError.
 */
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
   /// <summary>
   /// Represents a stamp annotation
   /// </summary>
   public class Stamp : MarkupAnnotation
   {
      #region PInvoke

      // Stamp
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr PtxPdfAnnots_Stamp_GetPopup(IntPtr handle);

      // Stamp
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr /* Paint */ PtxPdfAnnots_Stamp_GetPopupPaint(IntPtr handle);

      // Stamp
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern StampType PtxPdfAnnots_Stamp_GetType(IntPtr handle);

      #endregion

      internal Stamp(IntPtr handle) : base(handle) { }

      internal static new Stamp CreateDynamicObject(IntPtr handle)
      {
         // The type is read from the raw handle before any wrapper exists. Because this static
         // method hides MarkupAnnotation's with new, calls made through Stamp get this subtype
         // dispatch.
         switch (PtxPdfAnnots_Stamp_GetType(handle))
         {
            case StampType.Stamp: return new Stamp(handle);
            case StampType.Text: return new TextStamp(handle);
            case StampType.Custom: return new CustomStamp(handle);
            // A StampType other than these three yields null with no ThrowLastError call, so
            // callers receive null rather than an exception.
            default: return null;
         }
      }

      #region Properties

      /// <summary>
      /// Specifies the stamp popup.
      /// </summary>
      public Popup Popup
      {
         get
         {
            var result = PtxPdfAnnots_Stamp_GetPopup(Handle);
            // A zero handle goes to ThrowLastError(true). If that returns, the property yields
            // null instead of wrapping the zero handle in a Popup.
            if (result == IntPtr.Zero)
               NativeBase.ThrowLastError(true);
            return result == IntPtr.Zero ? null : Popup.CreateDynamicObject(result);
         }
      }

      /// <summary>
      /// Specifies the fill color to use to paint the background of the popup annotation.
      /// </summary>
      public Paint PopupPaint
      {
         get
         {
            var result = PtxPdfAnnots_Stamp_GetPopupPaint(Handle);
            // Unlike Popup, a zero handle here uses ThrowLastError(false), and the result is still
            // passed to Paint.CreateDynamicObject afterwards.
            if (result == IntPtr.Zero)
               NativeBase.ThrowLastError(false);
            return Paint.CreateDynamicObject(result);
         }
      }

      #endregion
   }
}
