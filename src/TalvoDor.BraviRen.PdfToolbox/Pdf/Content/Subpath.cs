using System;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// A subpath of a <see cref="Path"/>.
	/// </summary>
	public class Subpath : NativeObject
	{
		internal Subpath(IntPtr handle) : base(handle) { }

		internal static Subpath CreateDynamicObject(IntPtr handle)
		{
			return new Subpath(handle);
		}
	}
}
