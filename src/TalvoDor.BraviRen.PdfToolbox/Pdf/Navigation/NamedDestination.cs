using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
	/// <summary>
	/// A destination given by its name, resolved through the document's named destinations.
	/// </summary>
	public class NamedDestination : Destination
	{
		internal NamedDestination(IntPtr handle) : base(handle) { }
	}
}
