using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a separation colour space.
	/// </summary>
	public class SeparationColorSpace : ColorSpace
	{
		internal SeparationColorSpace(IntPtr handle) : base(handle) { }
	}
}
