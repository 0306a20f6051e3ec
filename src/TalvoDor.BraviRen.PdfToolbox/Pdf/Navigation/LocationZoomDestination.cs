using System;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
	/// <summary>
	/// A destination to a location on a page at a zoom factor (PDF /XYZ).
	/// </summary>
	public class LocationZoomDestination : DirectDestination
	{
		internal LocationZoomDestination(IntPtr handle) : base(handle) { }
	}
}
