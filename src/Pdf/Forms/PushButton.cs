using System;

using TalvoDor.BraviRen.PdfToolbox.Text;
using TalvoDor.BraviRen.PdfToolbox.Imaging;
using TalvoDor.BraviRen.PdfToolbox.Rendering;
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
