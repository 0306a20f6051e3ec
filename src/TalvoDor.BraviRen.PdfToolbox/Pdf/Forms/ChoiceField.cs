using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	public class ChoiceField : Field
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfForms_ChoiceField_GetItems(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfForms_ChoiceField_AddNewItemW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string displayName);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern int PtxPdfForms_ChoiceField_GetType(IntPtr handle);

		internal ChoiceField(IntPtr handle) : base(handle) { }

		internal static new ChoiceField CreateDynamicObject(IntPtr handle)
		{
			// The native type tag selects the most derived wrapper, so list and combo boxes come
			// back as ListBox and ComboBox.
			var type = PtxPdfForms_ChoiceField_GetType(handle);
			switch (type)
			{
				case 0: // PtxPdfForms_ChoiceField //
                    return new ChoiceField(handle);
				case 1: // PtxPdfForms_ListBox //
                    return new ListBox(handle);
				case 2: // PtxPdfForms_ComboBox //
                    return new ComboBox(handle);
				// An unknown tag yields null rather than an exception, so callers of this factory
				// must handle null.
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets a read-only list of <see cref="ChoiceItem"/>s defined in the <see cref="ChoiceField"/>.
		/// </summary>
		public ChoiceItemList Items
		{
			get
			{
				// Every read builds a new list wrapper around the handle the native side returns.
				// Zero is the failure signal.
				var retVal = PtxPdfForms_ChoiceField_GetItems(Handle);
				if (retVal == IntPtr.Zero)
				{
					NativeBase.ThrowLastError(false);
				}
				return ChoiceItemList.CreateDynamicObject(retVal);
			}
		}

		/// <summary>
		/// Add a new <see cref="ChoiceItem"/> at the end of the list.
		/// </summary>
		/// <param name="displayName">The display name of the new <see cref="ChoiceItem"/>.</param>
		public ChoiceItem AddNewItem(String displayName)
		{
			var retVal = PtxPdfForms_ChoiceField_AddNewItemW(Handle, displayName);
			if (retVal == IntPtr.Zero)
			{
				NativeBase.ThrowLastError(false);
			}
			return ChoiceItem.CreateDynamicObject(retVal);
		}

	}
}
