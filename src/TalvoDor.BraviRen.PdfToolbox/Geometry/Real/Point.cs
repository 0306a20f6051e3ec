/*
 * Two doubles kept in declared order by sequential layout, so native calls can read them directly.
 */
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Geometry.Real
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Point
	{
		public double X;
		public double Y;
	}
}
