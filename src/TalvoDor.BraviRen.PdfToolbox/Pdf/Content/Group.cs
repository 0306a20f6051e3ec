using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Represents a group XObject.
	/// </summary>
	public class Group : NativeObject
	{
		/// <summary>
		/// Every native entry point below signals failure with a sentinel (false or a zero handle),
		/// after which the wrapper raises the library's last error.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Boolean PtxPdfContent_Group_GetSize(IntPtr handle, ref Size size);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Group_GetContent(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Boolean PtxPdfContent_Group_GetIsolated(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Boolean PtxPdfContent_Group_SetIsolated(IntPtr handle, Boolean isolated);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Boolean PtxPdfContent_Group_GetKnockout(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern Boolean PtxPdfContent_Group_SetKnockout(IntPtr handle, Boolean knockout);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Group_Create(
			IntPtr targetDocument,
			[In] ref Size size);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Group_CopyFromPage(
			IntPtr targetDocument,
			IntPtr page,
			IntPtr options);

		/// <summary>
		/// Wraps an existing native handle; public code gets groups through Create, CopyFromPage or
		/// GroupElement.Group.
		/// </summary>
		internal Group(IntPtr handle) : base(handle) { }

		/// <summary>
		/// Hides the inherited factory so that handles known to be groups come back typed as Group.
		/// </summary>
		internal new static Group CreateDynamicObject(IntPtr handle)
		{
			return new Group(handle);
		}

		/// <summary>
		/// Gets the size of this group.
		/// </summary>
		public Size Size
		{
			get
			{
				// The native call fills this value through the reference; it is only returned when
				// that call reports success.
				var size = default(Size);
				if (!PtxPdfContent_Group_GetSize(Handle, ref size))
					NativeBase.ThrowLastError();
				return size;
			}
		}

		/// <summary>
		/// Gets the content of this group.
		/// </summary>
		public Content Content
		{
			get
			{
				var result = PtxPdfContent_Group_GetContent(Handle);
				if (result == IntPtr.Zero)
					NativeBase.ThrowLastError();
				return Content.CreateDynamicObject(result);
			}
		}

		/// <summary>
		/// Gets or sets a flag specifying whether this group is isolated.
		/// </summary>
		public Boolean Isolated
		{
			get
			{
				// False is both a legal flag value and the failure signal, so the error check here
				// is called with true, unlike the setter, where false only means failure.
				var result = PtxPdfContent_Group_GetIsolated(Handle);
				if (!result) NativeBase.ThrowLastError(true);
				return result;
			}
			set
			{
				if (!PtxPdfContent_Group_SetIsolated(Handle, value))
					NativeBase.ThrowLastError();
			}
		}

		/// <summary>
		/// Gets or sets a flag specifying whether this group is a knockout group.
		/// </summary>
		public Boolean Knockout
		{
			get
			{
				// The same holds as for Isolated: a false return may simply mean the group is not
				// a knockout group.
				var result = PtxPdfContent_Group_GetKnockout(Handle);
				if (!result) NativeBase.ThrowLastError(true);
				return result;
			}
			set
			{
				if (!PtxPdfContent_Group_SetKnockout(Handle, value))
					NativeBase.ThrowLastError();
			}
		}

		/// <summary>
		/// Creates a new group.
		/// </summary>
		/// <param name="targetDocument">Document that the new group belongs to.</param>
		/// <param name="size">Size of the new group.</param>
		/// <returns>A group whose <see cref="Size"/> is as specified, containing empty <see cref="TalvoDor.BraviRen.PdfToolbox.Pdf.Content.Content"/> and that belongs to the target document.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="targetDocument"/> is null.</exception>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public static Group Create(Document targetDocument, Size size)
		{
			// Arguments are checked before native initialization, so a null argument throws
			// without any native call.
			if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
			// A static factory has no instance yet, so the native library is initialized here
			// before the first call.
			NativeBase.Init();
			var result = PtxPdfContent_Group_Create(targetDocument.Handle, ref size);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(result);
		}

		/// <summary>
		/// Copies a group from a page into another document.
		/// </summary>
		/// <param name="targetDocument">Target document.</param>
		/// <param name="page">Source page with source document.</param>
		/// <param name="options">Options to be applied when copying (null can be used to specify default options).</param>
		/// <returns>A copy of the specified page's group in the target document.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="targetDocument"/> or <paramref name="page"/> is null.</exception>
		/// <exception cref="PdfToolboxLicenseException">License is missing or invalid.</exception>
		/// <exception cref="PdfToolboxException">An error occurred (inspect the error code and error infos for further information).</exception>
		public static Group CopyFromPage(Document targetDocument, Page page, PageCopyOptions options)
		{
			if (targetDocument == null) throw new ArgumentNullException(nameof(targetDocument));
			if (page == null) throw new ArgumentNullException(nameof(page));
			NativeBase.Init();
			// A null options object is passed as a zero handle, which selects the default copy
			// options.
			var result = PtxPdfContent_Group_CopyFromPage(targetDocument.Handle, page.Handle, options != null ? options.Handle : IntPtr.Zero);
			if (result == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(result);
		}
	}
}
