using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Text that a <see cref="TextGenerator"/> writes and a <see cref="ContentGenerator"/> paints.
	/// </summary>
	public class Text : NativeObject
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfContent_Text_Create(IntPtr targetDocument);

		internal Text(IntPtr handle) : base(handle) { }

		internal static Text CreateDynamicObject(IntPtr handle)
		{
			return new Text(handle);
		}

		/// <summary>
		/// Creates an empty text object for the <paramref name="targetDocument"/>.
		/// </summary>
		public static Text Create(Document targetDocument)
		{
			if (targetDocument == null)
				throw new ArgumentNullException(nameof(targetDocument));
			NativeBase.Init();
			IntPtr ret = PtxPdfContent_Text_Create(targetDocument.Handle);
			if (ret == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return CreateDynamicObject(ret);
		}
	}
}
