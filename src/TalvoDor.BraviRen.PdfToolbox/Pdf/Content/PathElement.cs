using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a path element.
	/// </summary>
	public class PathElement : ContentElement
	{
		internal PathElement(IntPtr handle) : base(handle) { }
	}
}
