using System;
using System.IO;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents an ICC based color space.
	/// </summary>
	public class IccBasedColorSpace : ColorSpace
	{
		/// <summary>
		/// The profile reaches native code as a stream descriptor, so its bytes are never copied
		/// into a managed array here.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_IccBasedColorSpace_Create(
			IntPtr targetDocument,
			[In] ref NativeStreamDescriptor profile);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_IccBasedColorSpace_Copy(IntPtr targetDocument, IntPtr colorSpace);

		internal IccBasedColorSpace(IntPtr handle) : base(handle) { }

		internal new static IccBasedColorSpace CreateDynamicObject(IntPtr handle)
		{
			return new IccBasedColorSpace(handle);
		}

		/// <summary>
		/// Creates a new ICC based color space.
		/// </summary>
		/// <param name="targetDocument">Target document.</param>
		/// <param name="profile">The 'profile' input data.</param>
		/// <returns>A ICC based color space that belongs to the target document.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="targetDocument"/> or <paramref name="profile"/> is null.</exception>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public static IccBasedColorSpace Create(Document targetDocument, Stream profile)
		{
			// Both arguments are checked before Init, so a null argument throws without touching
			// the native library.
			if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
			if (profile == null) throw new ArgumentNullException(nameof(profile));
			NativeBase.Init();
			// The descriptor wraps the caller's stream; nothing in this method disposes the
			// stream, which stays owned by the caller.
			var profileHelper = new NativeStreamDescriptor(profile);
			var result = PtxPdfContent_IccBasedColorSpace_Create(targetDocument.Handle, ref profileHelper);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(result);
		}

		/// <summary>
		/// Copies an ICC based color space into another document.
		/// </summary>
		/// <param name="targetDocument">Target document.</param>
		/// <param name="colorSpace">Color space to copy.</param>
		/// <returns>A copy of the specified color space in the target document.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="targetDocument"/> or <paramref name="colorSpace"/> is null.</exception>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public static IccBasedColorSpace Copy(Document targetDocument, IccBasedColorSpace colorSpace)
		{
			if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
			if (colorSpace == null) throw new ArgumentNullException(nameof(colorSpace));
			NativeBase.Init();
			// The source color space may belong to another document; the result belongs to
			// targetDocument.
			var result = PtxPdfContent_IccBasedColorSpace_Copy(targetDocument.Handle, colorSpace.Handle);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(result);
		}
	}
}
