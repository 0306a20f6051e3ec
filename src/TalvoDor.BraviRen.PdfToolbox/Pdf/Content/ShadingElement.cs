using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a shading element.
	/// </summary>
	public class ShadingElement : ContentElement
	{
		internal ShadingElement(IntPtr handle) : base(handle) { }
	}
}
