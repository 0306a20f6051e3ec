using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
   /// <summary>
   /// Represents a squiggly annotation
   /// </summary>
   public class Squiggly : TextMarkup
   {
      #region PInvoke

      // Squiggly
      [DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = false)]
      static extern IntPtr /* Squiggly */ PtxPdfAnnots_Squiggly_CreateFromQuadrilaterals(IntPtr /* Document */ targetDocument, IntPtr /* QuadrilateralList */ markupArea, IntPtr /* Paint */ paint);

      #endregion

      internal Squiggly(IntPtr handle) : base(handle) { }

      /// <summary>
      /// Hides the base factory so callers get a Squiggly and not the TextMarkup type.
      /// </summary>
      internal static new Squiggly CreateDynamicObject(IntPtr handle)
      {
         return new Squiggly(handle);
      }

      /// <summary>
      /// Creates a new squiggly annotation from a quadrilaterals.
      /// </summary>
      /// <param name="targetDocument">Target document the drawn annotation is added to.</param>
      /// <param name="markupArea">Specifies one or more quadrilaterals that define the region of the squiggled text annotation.</param>
      /// <param name="paint">Color of the text markup.</param>
      public static Squiggly CreateFromQuadrilaterals(Document targetDocument, QuadrilateralList markupArea, Content.Paint paint)
      {
         if (targetDocument == null)
            throw new ArgumentNullException(nameof(targetDocument));
         if (markupArea == null)
            throw new ArgumentNullException(nameof(markupArea));
         // Paint is required here, unlike the optional fill of the rectangle and polygon
         // factories.
         if (paint == null)
            throw new ArgumentNullException(nameof(paint));

         NativeBase.Init();

         // Whether markupArea is empty is not checked here. That case is left to the native call.
         var result = PtxPdfAnnots_Squiggly_CreateFromQuadrilaterals(targetDocument.Handle, markupArea.Handle, paint.Handle);
         if (result == IntPtr.Zero)
            NativeBase.ThrowLastError(false);

         return CreateDynamicObject(result);
      }
   }
}
