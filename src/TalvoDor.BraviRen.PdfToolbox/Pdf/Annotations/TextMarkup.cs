using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// The base class of text markup annotations: highlight, underline, strike-through and squiggly.
	/// </summary>
	public class TextMarkup : MarkupAnnotation
	{
		internal TextMarkup(IntPtr handle) : base(handle) { }
	}
}
