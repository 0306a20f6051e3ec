using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents an image mask element.
	/// </summary>
	public class ImageMaskElement : ContentElement
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_ImageMaskElement_GetImageMask(IntPtr handle);

		/// <summary>
		/// An image mask has no color of its own; the paint supplies the color and color space used
		/// to fill it.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_ImageMaskElement_GetPaint(IntPtr handle);

		internal ImageMaskElement(IntPtr handle) : base(handle) { }

		internal new static ImageMaskElement CreateDynamicObject(IntPtr handle)
		{
			return new ImageMaskElement(handle);
		}

		/// <summary>
		/// Gets the image mask of this image mask element.
		/// </summary>
		public ImageMask ImageMask
		{
			get
			{
				var result = PtxPdfContent_ImageMaskElement_GetImageMask(Handle);
				if (result == IntPtr.Zero)
					NativeBase.ThrowLastError();
				return ImageMask.CreateDynamicObject(result);
			}
		}

		/// <summary>
		/// Gets the paint of this image mask element.
		/// </summary>
		public Paint Paint
		{
			get
			{
				// Unlike Paint.Transparency, a zero handle here is always treated as an error.
				var result = PtxPdfContent_ImageMaskElement_GetPaint(Handle);
				if (result == IntPtr.Zero)
					NativeBase.ThrowLastError();
				return Paint.CreateDynamicObject(result);
			}
		}
	}
}
