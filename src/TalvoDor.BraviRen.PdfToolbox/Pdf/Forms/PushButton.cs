/*
 * Wraps a native push-button field handle and adds nothing beyond construction from that handle.
 */
using System;

using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	public class PushButton : Field
	{
		internal PushButton(IntPtr handle) : base(handle)
		{
		}

		internal static new PushButton CreateDynamicObject(IntPtr handle)
		{
			return new PushButton(handle);
		}
	}
}
