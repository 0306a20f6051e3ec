/*
 * Wraps a native list box choice field, offering a multi-select flag, the list of chosen items and
 * a factory that creates a list box in a document. Each of these is backed by a native call on the
 * handle.
 */
using System;
using System.Runtime.InteropServices;

using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	public class ListBox : ChoiceField
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_ListBox_GetAllowMultiSelect(IntPtr handle);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_ListBox_SetAllowMultiSelect(IntPtr handle, bool allowMultiSelect);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern IntPtr PtxPdfForms_ListBox_GetChosenItems(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern IntPtr PtxPdfForms_ListBox_Create(IntPtr targetDocument);

		internal ListBox(IntPtr handle) : base(handle)
		{
		}

		internal static new ListBox CreateDynamicObject(IntPtr handle)
		{
			return new ListBox(handle);
		}

		public bool AllowMultiSelect
		{
			get
			{
				// A false result doubles as the failure signal, so it is checked against the last
				// error with the returnsNull flag before false is returned.
				var result = PtxPdfForms_ListBox_GetAllowMultiSelect(this.Handle);
				if (!result)
					NativeBase.ThrowLastError(/* returnsNull */true);
				return result;
			}
			set
			{
				if (!PtxPdfForms_ListBox_SetAllowMultiSelect(this.Handle, value))
					NativeBase.ThrowLastError();
			}
		}

		public ChoiceItemList ChosenItems
		{
			get
			{
				// Each read creates a new ChoiceItemList wrapper around the native pointer, and a
				// zero pointer means failure.
				var retPtr = PtxPdfForms_ListBox_GetChosenItems(this.Handle);
				if (retPtr == IntPtr.Zero)
					NativeBase.ThrowLastError();
				return ChoiceItemList.CreateDynamicObject(retPtr);
			}
		}

		public static ListBox Create(Document targetDocument)
		{
			if (targetDocument == null)
				throw new ArgumentNullException(nameof(targetDocument));
			// Initialises the native library before creating the field, after the null check on
			// the document.
			NativeBase.Init();
			var retPtr = PtxPdfForms_ListBox_Create(targetDocument.Handle);
			if (retPtr == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return ListBox.CreateDynamicObject(retPtr);
		}
	}
}
