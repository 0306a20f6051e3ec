using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// A text insertion mark (PDF /Caret annotation).
	/// </summary>
	public class TextInsert : MarkupAnnotation
	{
		internal TextInsert(IntPtr handle) : base(handle) { }
	}
}
