/*
 * Wraps one native choice item, which has a display name and an export name. Each getter makes two
 * native calls on the item handle: the first, with no buffer, returns the needed size, and the
 * second fills a StringBuilder of that size. Each setter passes the string straight through and
 * raises the native error when the call returns false. Instances come only from
 * CreateDynamicObject, which ChoiceField and ChoiceItemList use to wrap handles they get back from
 * native calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	/// <summary>
	/// Represents a choice item for a <see cref="ListBox"/> or <see cref="ComboBox"/>.
	/// </summary>
	public class ChoiceItem : NativeObject
	{
		/// <summary>
		/// Size query and fill share this entry point; a null buffer with zero size asks only for
		/// the length.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern UIntPtr PtxPdfForms_ChoiceItem_GetDisplayNameW(IntPtr handle, StringBuilder displayNameBuffer, UIntPtr displayNameSize);

		/// <summary>
		/// Strings are marshalled as null-terminated UTF-16 pointers.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfForms_ChoiceItem_SetDisplayNameW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string displayName);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern UIntPtr PtxPdfForms_ChoiceItem_GetExportNameW(IntPtr handle, StringBuilder exportNameBuffer, UIntPtr exportNameSize);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfForms_ChoiceItem_SetExportNameW(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string exportName);

		internal ChoiceItem(IntPtr handle) : base(handle) { }

		/// <summary>
		/// Always wraps as a ChoiceItem; no subtype lookup is done for items.
		/// </summary>
		internal static new ChoiceItem CreateDynamicObject(IntPtr handle)
		{
			return new ChoiceItem(handle);
		}

		/// <summary>
		/// Gets or sets the value representing the label of the <see cref="ChoiceItem"/>.
		/// </summary>
		public string DisplayName
		{
			get
			{
				// Asks only for the required buffer size.
				UIntPtr size = PtxPdfForms_ChoiceItem_GetDisplayNameW(Handle, null, UIntPtr.Zero);
				if (size == UIntPtr.Zero)
				{
					// A zero size is treated as an error; if ThrowLastError(true) returns, the
					// property yields null.
					NativeBase.ThrowLastError(true);
					return default(string);
				}
				// With a reported size of 5, a capacity-5 buffer is built and the same 5 is passed
				// to the filling call.
				StringBuilder buffer = new StringBuilder((int)size.ToUInt32());
				PtxPdfForms_ChoiceItem_GetDisplayNameW(Handle, buffer, size);
				return buffer.ToString();
			}
			set
			{
				// A false result from the native setter is turned into an exception.
				if (!PtxPdfForms_ChoiceItem_SetDisplayNameW(Handle, value))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		/// <summary>
		/// Gets or sets the alternative text for the <see cref="ChoiceItem"/>.
		/// </summary>
		public string ExportName
		{
			get
			{
				// Same two-call size-then-fill sequence as DisplayName, using the export-name
				// entry point.
				UIntPtr size = PtxPdfForms_ChoiceItem_GetExportNameW(Handle, null, UIntPtr.Zero);
				if (size == UIntPtr.Zero)
				{
					NativeBase.ThrowLastError(true);
					return default(string);
				}
				StringBuilder buffer = new StringBuilder((int)size.ToUInt32());
				PtxPdfForms_ChoiceItem_GetExportNameW(Handle, buffer, size);
				return buffer.ToString();
			}
			set
			{
				// A false result from the native setter is turned into an exception.
				if (!PtxPdfForms_ChoiceItem_SetExportNameW(Handle, value))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}
	}
}
