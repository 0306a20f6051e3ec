using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
   /// <summary>
   /// Represents a rectangle annotation
   /// </summary>
   public class RectangleAnnotation : DrawingAnnotation
   {
      #region PInvoke

      // RectangleAnnotation
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr /* Paint */ PtxPdfAnnots_RectangleAnnotation_GetFill(IntPtr handle);

      // RectangleAnnotation
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr /* RectangleAnnotation */ PtxPdfAnnots_RectangleAnnotation_Create(IntPtr /* Document */ targetDocument, in Geometry.Real.Rectangle boundingBox,
                                                                                              IntPtr /* Stroke */ stroke, IntPtr /* Paint */ fill);

      #endregion

      internal RectangleAnnotation(IntPtr handle) : base(handle) { }

      /// <summary>
      /// Hides the base factory so the wrapper has the rectangle type.
      /// </summary>
      internal static new RectangleAnnotation CreateDynamicObject(IntPtr handle)
      {
         return new RectangleAnnotation(handle);
      }

      #region Properties

      /// <summary>
      /// Specifies the fill color of the rectangle
      /// </summary>
      public Paint Fill
      {
         get
         {
            // A zero handle is handled as failure, so this property does not hand back a wrapper
            // around zero.
            var result = PtxPdfAnnots_RectangleAnnotation_GetFill(Handle);
            if (result == IntPtr.Zero)
               NativeBase.ThrowLastError(false);
            return Paint.CreateDynamicObject(result);
         }
      }

      #endregion

      /// <summary>
      /// Creates a new rectangle annotation in the specified document.
      /// </summary>
      /// <param name="targetDocument">Target document where the annotation is added to.</param>
      /// <param name="boundingBox">The rectangle which represents this annotations bounding box.</param>
      /// <param name="stroke">Stroke information for the drawn path.</param>
      /// <param name="fill">Fill color of the rectangle.</param>
      public static RectangleAnnotation Create(Document targetDocument, Geometry.Real.Rectangle boundingBox, Stroke stroke, Paint fill)
      {
         // Only the document is checked. The bounding box is a struct and cannot be null, while
         // stroke and fill are optional.
         if (targetDocument == null)
            throw new ArgumentNullException(nameof(targetDocument));

         NativeBase.Init();

         // The in modifier passes the rectangle by read-only reference. A null stroke or fill
         // becomes a zero handle.
         var result = PtxPdfAnnots_RectangleAnnotation_Create(targetDocument.Handle, boundingBox,
            stroke != null ? stroke.Handle : IntPtr.Zero, fill != null ? fill.Handle : IntPtr.Zero);
         if (result == IntPtr.Zero)
            NativeBase.ThrowLastError(false);

         return CreateDynamicObject(result);
      }
   }
}
