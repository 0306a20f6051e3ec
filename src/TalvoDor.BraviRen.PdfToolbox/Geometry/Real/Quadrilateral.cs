using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Geometry.Real
{
	/// <summary>
	/// Four points, in the order of a PDF /QuadPoints entry.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Quadrilateral
	{
		public Point P1;
		public Point P2;
		public Point P3;
		public Point P4;
	}
}
