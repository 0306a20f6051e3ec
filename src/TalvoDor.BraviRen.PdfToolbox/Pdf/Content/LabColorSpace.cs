/*
 * Wraps a native handle as a Lab color space and adds no members beyond those inherited from
 * ColorSpace.
 */
using System;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a Lab color space.
	/// </summary>
	public class LabColorSpace : ColorSpace
	{
		internal LabColorSpace(IntPtr handle) : base(handle) { }

		internal new static LabColorSpace CreateDynamicObject(IntPtr handle)
		{
			return new LabColorSpace(handle);
		}
	}
}
