/*
 * Wraps a native image element handle. The Image getter fetches the element's image handle from
 * the native library and wraps it as an Image object.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents an image element.
	/// </summary>
	public class ImageElement : ContentElement
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_ImageElement_GetImage(IntPtr handle);

		internal ImageElement(IntPtr handle) : base(handle) { }

		internal new static ImageElement CreateDynamicObject(IntPtr handle)
		{
			return new ImageElement(handle);
		}

		/// <summary>
		/// Gets the image of this image element.
		/// </summary>
		public Image Image
		{
			get
			{
				var result = PtxPdfContent_ImageElement_GetImage(Handle);
				// A zero handle means the native lookup failed, so the last native error is
				// reported before anything is wrapped.
				if (result == IntPtr.Zero)
					NativeBase.ThrowLastError();
				return Image.CreateDynamicObject(result);
			}
		}
	}
}
