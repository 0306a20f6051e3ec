/*
 * Wraps a native handle as an indexed color space and adds no members beyond those inherited from
 * ColorSpace.
 */
using System;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents an indexed color space.
	/// </summary>
	public class IndexedColorSpace : ColorSpace
	{
		internal IndexedColorSpace(IntPtr handle) : base(handle) { }

		internal new static IndexedColorSpace CreateDynamicObject(IntPtr handle)
		{
			return new IndexedColorSpace(handle);
		}
	}
}
