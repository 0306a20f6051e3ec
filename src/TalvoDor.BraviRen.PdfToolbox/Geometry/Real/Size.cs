/*
 * A width and height as doubles, in sequential layout for native calls.
 */
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Geometry.Real
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Size
	{
		public double Width;
		public double Height;
	}
}
