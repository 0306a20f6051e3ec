using System;
using System.IO;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Integer;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents an image XObject.
	/// </summary>
	public class Image : NativeObject
	{
		/// <summary>
		/// Image sizes are in pixels and use the integer geometry types, unlike Group, whose size
		/// uses the real geometry types.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Boolean PtxPdfContent_Image_GetSize(IntPtr handle, ref Size size);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Int32 PtxPdfContent_Image_GetBitsPerComponent(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Image_GetColorSpace(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Image_Create(
			IntPtr targetDocument,
			[In] ref NativeStreamDescriptor stream);

		internal Image(IntPtr handle) : base(handle) { }

		internal new static Image CreateDynamicObject(IntPtr handle)
		{
			return new Image(handle);
		}

		/// <summary>
		/// Gets the size in pixels of this image.
		/// </summary>
		public Size Size
		{
			get
			{
				var size = default(Size);
				if (!PtxPdfContent_Image_GetSize(Handle, ref size))
					NativeBase.ThrowLastError();
				return size;
			}
		}

		/// <summary>
		/// Gets the number of bits used to represent each colour component in a single pixel.
		/// </summary>
		public Int32 BitsPerComponent
		{
			get
			{
				// Zero marks failure; as with the boolean getters, the error check is called with
				// true.
				var result = PtxPdfContent_Image_GetBitsPerComponent(Handle);
				if (result == 0)
					NativeBase.ThrowLastError(true);
				return result;
			}
		}

		/// <summary>
		/// Gets the colour space of this image.
		/// </summary>
		public ColorSpace ColorSpace
		{
			get
			{
				var result = PtxPdfContent_Image_GetColorSpace(Handle);
				if (result == IntPtr.Zero)
					NativeBase.ThrowLastError();
				return ColorSpace.CreateDynamicObject(result);
			}
		}

		/// <summary>
		/// Creates a new image.
		/// </summary>
		/// <param name="targetDocument">Target document.</param>
		/// <param name="stream">The 'stream' input data.</param>
		/// <returns>A image that belongs to the target document.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="targetDocument"/> or <paramref name="stream"/> is null.</exception>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public static Image Create(Document targetDocument, Stream stream)
		{
			if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
			if (stream == null) throw new ArgumentNullException(nameof(stream));
			NativeBase.Init();
			// The image data is read through this descriptor; nothing here disposes the stream,
			// which stays with the caller.
			var streamHelper = new NativeStreamDescriptor(stream);
			var result = PtxPdfContent_Image_Create(targetDocument.Handle, ref streamHelper);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(result);
		}
	}
}
