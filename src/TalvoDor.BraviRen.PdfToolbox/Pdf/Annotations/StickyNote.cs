using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// A sticky note (PDF /Text annotation).
	/// </summary>
	public class StickyNote : MarkupAnnotation
	{
		internal StickyNote(IntPtr handle) : base(handle) { }
	}
}
