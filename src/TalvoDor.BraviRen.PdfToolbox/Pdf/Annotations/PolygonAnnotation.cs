using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
   /// <summary>
   /// A polygon annotation which denote a closed path
   /// </summary>
   public class PolygonAnnotation : DrawingAnnotation
   {
      #region PInvoke

      // PolygonAnnotation
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr /* Paint */ PtxPdfAnnots_PolygonAnnotation_GetFill(IntPtr handle);

      // PolygonAnnotation
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr /* PolygonAnnotation */ PtxPdfAnnots_PolygonAnnotation_Create(IntPtr /* Document */ targetDocument, IntPtr /* Path */ path,
                                                                                          IntPtr /* Stroke */ stroke, IntPtr /* Paint */ fill);

      #endregion

      internal PolygonAnnotation(IntPtr handle) : base(handle) { }

      /// <summary>
      /// Hides the base factory so the wrapper has the polygon type.
      /// </summary>
      internal static new PolygonAnnotation CreateDynamicObject(IntPtr handle)
      {
         return new PolygonAnnotation(handle);
      }


      /// <summary>
      /// Specifies the fill color of the polygon.
      /// </summary>
      public Paint Fill
      {
         get
         {
            // A zero handle is handled as failure, so an absent fill does not come back as null
            // here.
            var result = PtxPdfAnnots_PolygonAnnotation_GetFill(Handle);
            if (result == IntPtr.Zero)
               NativeBase.ThrowLastError(false);
            return Paint.CreateDynamicObject(result);
         }
      }

      /// <summary>
      /// Creates a new polygon annotation in the specified document.
      /// </summary>
      /// <param name="targetDocument">Target document where the drawn annotation is added to.</param>
      /// <param name="path">Path geometry.</param>
      /// <param name="stroke">Stroke information for the drawn path.</param>
      /// <param name="fill">Fill color of the polygon.</param>
      public static PolygonAnnotation Create(Document targetDocument, Content.Path path, Content.Stroke stroke, Content.Paint fill)
      {
         // Only the document and path are required. Stroke and fill may be null.
         if (targetDocument == null)
            throw new ArgumentNullException(nameof(targetDocument));
         if (path == null)
            throw new ArgumentNullException(nameof(path));

         NativeBase.Init();

         // A null stroke or fill is passed as a zero handle instead of being dereferenced.
         var result = PtxPdfAnnots_PolygonAnnotation_Create(targetDocument.Handle, path.Handle,
            stroke != null ? stroke.Handle : IntPtr.Zero, fill != null ? fill.Handle : IntPtr.Zero);
         if (result == IntPtr.Zero)
            NativeBase.ThrowLastError(false);

         return CreateDynamicObject(result);
      }
   }
}
