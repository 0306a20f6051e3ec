/*
 * Six double coefficients kept in declared order by sequential layout, so they pass to native code
 * as one block.
 */
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Geometry.Real
{
	[StructLayout(LayoutKind.Sequential)]
	public struct AffineTransform
	{
		public double A;
		public double B;
		public double C;
		public double D;
		public double E;
		public double F;
	}
}
