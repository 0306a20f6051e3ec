/*
 * A width and height in whole units, laid out sequentially for native calls.
 */
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Geometry.Integer
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Size
	{
		public int Width;
		public int Height;
	}
}
