/*
 * Wraps a native popup handle and exposes, read-only, whether the popup is open and its bounding
 * box, each read by one PdfToolbox export call on the inherited Handle. Instances come from
 * CreateDynamicObject, which Stamp.Popup calls with the handle the native stamp returns.
 */
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
   /// <summary>
   /// An annotation used to display text in a popup window.
   /// </summary>
   public class Popup : NativeObject
   {
      #region PInvoke

      // Popup
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_Popup_IsOpen(IntPtr handle);

      // Popup
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern bool PtxPdfAnnots_Popup_GetBoundingBox(IntPtr handle, ref Geometry.Real.Rectangle boundingBox);

      #endregion

      internal Popup(IntPtr handle) : base(handle) { }

      internal static Popup CreateDynamicObject(IntPtr handle)
      {
         return new Popup(handle);
      }

      #region Properties

      /// <summary>
      /// Specifies whether the popup is open.
      /// </summary>
      public bool IsOpen
      {
         get
         {
            var result = PtxPdfAnnots_Popup_IsOpen(Handle);
            // The native bool is both the value and the error flag. False goes to
            // ThrowLastError(true), and if that returns, false is reported as not open.
            if (!result)
               NativeBase.ThrowLastError(true);
            return result;
         }
      }

      /// <summary>
      /// Specifies the bounding box of the popup.
      /// </summary>
      public Geometry.Real.Rectangle BoundingBox
      {
         get
         {
            // A default Rectangle is passed by ref for the export to fill. A false return goes to
            // ThrowLastError(false); otherwise the filled struct is returned by value.
            var result = new Geometry.Real.Rectangle();
            if (!PtxPdfAnnots_Popup_GetBoundingBox(Handle, ref result))
               NativeBase.ThrowLastError(false);
            return result;
         }
      }

      #endregion
   }
}
