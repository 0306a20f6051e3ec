using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// A stamp annotation with one of the standard texts.
	/// </summary>
	public class TextStamp : Stamp
	{
		internal TextStamp(IntPtr handle) : base(handle) { }
	}
}
