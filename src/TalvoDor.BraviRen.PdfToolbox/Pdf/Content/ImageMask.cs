using System;
using System.IO;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Integer;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents an image mask XObject.
	/// </summary>
	public class ImageMask : NativeObject
	{
		/// <summary>
		/// The size is in pixels and uses the integer geometry type, as for Image.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Boolean PtxPdfContent_ImageMask_GetSize(IntPtr handle, ref Size size);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_ImageMask_Create(
			IntPtr targetDocument,
			[In] ref NativeStreamDescriptor stream);

		internal ImageMask(IntPtr handle) : base(handle) { }

		internal new static ImageMask CreateDynamicObject(IntPtr handle)
		{
			return new ImageMask(handle);
		}

		/// <summary>
		/// Gets the size in pixels of this image mask.
		/// </summary>
		public Size Size
		{
			get
			{
				// Filled by the native call; on a false return the error is raised before this
				// value is returned.
				var size = default(Size);
				if (!PtxPdfContent_ImageMask_GetSize(Handle, ref size))
					NativeBase.ThrowLastError();
				return size;
			}
		}

		/// <summary>
		/// Creates a new image mask.
		/// </summary>
		/// <param name="targetDocument">Target document.</param>
		/// <param name="stream">The 'stream' input data.</param>
		/// <returns>A image mask that belongs to the target document.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="targetDocument"/> or <paramref name="stream"/> is null.</exception>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public static ImageMask Create(Document targetDocument, Stream stream)
		{
			// Null checks run before Init, so invalid arguments fail without a native call.
			if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
			if (stream == null) throw new ArgumentNullException(nameof(stream));
			NativeBase.Init();
			// The mask data is read through this descriptor; the stream stays owned by the caller.
			var streamHelper = new NativeStreamDescriptor(stream);
			var result = PtxPdfContent_ImageMask_Create(targetDocument.Handle, ref streamHelper);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(result);
		}
	}
}
