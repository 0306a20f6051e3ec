/*
 * Four double edges in the order left, bottom, right, top, kept by sequential layout for native
 * calls.
 */
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Geometry.Real
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Rectangle
	{
		public double Left;
		public double Bottom;
		public double Right;
		public double Top;
	}
}
