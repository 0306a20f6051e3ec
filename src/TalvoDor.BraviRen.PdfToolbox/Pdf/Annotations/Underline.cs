using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// An underline text markup annotation.
	/// </summary>
	public class Underline : TextMarkup
	{
		internal Underline(IntPtr handle) : base(handle) { }
	}
}
