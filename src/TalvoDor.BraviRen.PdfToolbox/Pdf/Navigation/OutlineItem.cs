using System;
using System.Runtime.InteropServices;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
	/// <summary> An item of the document's outline (a bookmark). </summary>
	public class OutlineItem : NativeObject
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern UIntPtr PtxPdfNav_OutlineItem_GetTitleW(IntPtr handle, StringBuilder titleBuffer, UIntPtr titleSize);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern IntPtr PtxPdfNav_OutlineItem_GetDestination(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern IntPtr PtxPdfNav_OutlineItem_GetChildren(IntPtr handle);

		internal OutlineItem(IntPtr handle) : base(handle) { }

		internal static OutlineItem CreateDynamicObject(IntPtr handle)
		{
			return new OutlineItem(handle);
		}

		/// <summary> The title shown for this item. </summary>
		public string Title
		{
			get
			{
				UIntPtr size = PtxPdfNav_OutlineItem_GetTitleW(Handle, null, UIntPtr.Zero);
				if (size == UIntPtr.Zero)
					NativeBase.ThrowLastError(false);
				StringBuilder buffer = new StringBuilder((int)size.ToUInt32());
				PtxPdfNav_OutlineItem_GetTitleW(Handle, buffer, size);
				return buffer.ToString();
			}
		}

		/// <summary> Where the item leads, or null if it has no destination. </summary>
		public Destination Destination
		{
			get
			{
				IntPtr ret = PtxPdfNav_OutlineItem_GetDestination(Handle);
				if (ret == IntPtr.Zero)
					NativeBase.ThrowLastError(true);
				return ret != IntPtr.Zero ? Destination.CreateDynamicObject(ret) : null;
			}
		}

		/// <summary> The items below this one. </summary>
		public OutlineItemList Children
		{
			get
			{
				IntPtr ret = PtxPdfNav_OutlineItem_GetChildren(Handle);
				if (ret == IntPtr.Zero)
					NativeBase.ThrowLastError(false);
				return OutlineItemList.CreateDynamicObject(ret);
			}
		}
	}
}
