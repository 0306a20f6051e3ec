using System;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents an N channel color space.
	/// </summary>
	public class NChannelColorSpace : ColorSpace
	{
		/// <summary>
		/// This type has no members of its own; instances come only from native handles, since the
		/// constructor is internal.
		/// </summary>
		internal NChannelColorSpace(IntPtr handle) : base(handle) { }

		internal new static NChannelColorSpace CreateDynamicObject(IntPtr handle)
		{
			return new NChannelColorSpace(handle);
		}
	}
}
