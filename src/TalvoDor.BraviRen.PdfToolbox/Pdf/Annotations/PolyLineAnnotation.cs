using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
   /// <summary>
   /// Polyline annotation that determines a series of connected straight lines
   /// </summary>
   public class PolyLineAnnotation : DrawingAnnotation
   {
      #region PInvoke

      // PolyLineAnnotation
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern LineEnding PtxPdfAnnots_PolyLineAnnotation_GetStartStyle(IntPtr handle);

      // PolyLineAnnotation
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern LineEnding PtxPdfAnnots_PolyLineAnnotation_GetEndStyle(IntPtr handle);

      // PolyLineAnnotation
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr /* Paint */ PtxPdfAnnots_PolyLineAnnotation_GetLineEndingFill(IntPtr handle);

      // PolyLineAnnotation
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr /* PolyLineAnnotation */ PtxPdfAnnots_PolyLineAnnotation_Create(IntPtr /* Document */ targetDocument, IntPtr /* Path */ path, IntPtr /* Stroke */ stroke);

      #endregion

      internal PolyLineAnnotation(IntPtr handle) : base(handle) { }

      /// <summary>
      /// The new modifier hides the base factory so callers get a PolyLineAnnotation. Being static,
      /// the version used is chosen by the declared type, not the runtime type.
      /// </summary>
      internal static new PolyLineAnnotation CreateDynamicObject(IntPtr handle)
      {
         return new PolyLineAnnotation(handle);
      }

      /// <summary>
      /// Specifies the starting line ending style of the polyline
      /// </summary>
      public LineEnding StartStyle
      {
         get
         {
            // LineEnding.Invalid is the native failure signal. Every other value is returned
            // unchanged.
            var result = PtxPdfAnnots_PolyLineAnnotation_GetStartStyle(Handle);
            if (result == LineEnding.Invalid)
               NativeBase.ThrowLastError(true);
            return result;
         }
      }

      /// <summary>
      /// Specifies the ending line ending style of the polyline
      /// </summary>
      public LineEnding EndStyle
      {
         get
         {
            // Same rule as StartStyle: only LineEnding.Invalid is treated as failure.
            var result = PtxPdfAnnots_PolyLineAnnotation_GetEndStyle(Handle);
            if (result == LineEnding.Invalid)
               NativeBase.ThrowLastError(true);
            return result;
         }
      }

      /// <summary>
      /// Specifies the fill color for the line ending
      /// </summary>
      public Paint LineEndingFill
      {
         get
         {
            // A zero handle is handled as failure, not as an absent fill.
            var result = PtxPdfAnnots_PolyLineAnnotation_GetLineEndingFill(Handle);
            if (result == IntPtr.Zero)
               NativeBase.ThrowLastError(false);
            return Paint.CreateDynamicObject(result);
         }
      }

      /// <summary>
      /// Creates a new polyline annotation in the specified document.
      /// </summary>
      /// <param name="targetDocument">Target document the annotation is added to.</param>
      /// <param name="path">Path geometry.</param>
      /// <param name="stroke">Stroke information for the drawn path.</param>
      public static PolyLineAnnotation Create(Document targetDocument, Content.Path path, Content.Stroke stroke)
      {
         // All three arguments are required here. The polygon and rectangle factories accept a
         // null stroke.
         if (targetDocument == null)
            throw new ArgumentNullException(nameof(targetDocument));
         if (path == null)
            throw new ArgumentNullException(nameof(path));
         if (stroke == null)
            throw new ArgumentNullException(nameof(stroke));

         // The argument checks run first, so a null argument throws before any native call is
         // made.
         NativeBase.Init();

         var result = PtxPdfAnnots_PolyLineAnnotation_Create(targetDocument.Handle, path.Handle, stroke.Handle);
         // Zero means creation failed, and the error is raised from the native last-error state.
         if (result == IntPtr.Zero)
            NativeBase.ThrowLastError(false);

         return CreateDynamicObject(result);
      }
   }
}
