using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// A strike-through (PDF /StrikeOut) text markup annotation.
	/// </summary>
	public class StrikeThrough : TextMarkup
	{
		internal StrikeThrough(IntPtr handle) : base(handle) { }
	}
}
