/*
 * Wraps a native PDF check-box form field behind a handle. Each property getter or setter makes
 * one native call on that handle and sends failures to NativeBase.ThrowLastError. The export-name
 * getter calls the native function twice: once to learn the buffer size, then again to fill a
 * buffer of that size. Create checks its argument, initializes the native layer, creates the field
 * in the target document and wraps the returned handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	public class CheckBox : Field
	{
		/// <summary>
		/// The native string getter reports the required size when given a null buffer and zero
		/// size, and fills the buffer on a second call.
		/// </summary>
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern UIntPtr PtxPdfForms_CheckBox_GetCheckedExportNameW(IntPtr handle, StringBuilder checkedExportNameBuffer, UIntPtr checkedExportNameSize);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfForms_CheckBox_GetChecked(IntPtr handle);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern bool PtxPdfForms_CheckBox_SetChecked(IntPtr handle, bool @checked);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern IntPtr PtxPdfForms_CheckBox_Create(IntPtr targetDocument);

		internal CheckBox(IntPtr handle) : base(handle) { }

		/// <summary>
		/// Hides the base factory and always wraps the handle as a CheckBox, without asking the
		/// native side for a subtype.
		/// </summary>
		internal static new CheckBox CreateDynamicObject(IntPtr handle)
		{
			return new CheckBox(handle);
		}

		/// <summary>
		/// Gets the name of the value that represents checked for the check box.
		/// </summary>
		public string CheckedExportName
		{
			get
			{
				// This first call passes no buffer, so only the required size comes back.
				UIntPtr size = PtxPdfForms_CheckBox_GetCheckedExportNameW(Handle, null, UIntPtr.Zero);
				if (size == UIntPtr.Zero)
				{
					// A zero size marks failure; if ThrowLastError(true) returns instead of
					// throwing, the getter yields null.
					NativeBase.ThrowLastError(true);
					return default(string);
				}
				// For example, a reported size of 6 gives a StringBuilder of capacity 6, and the
				// same size is passed to the filling call.
				StringBuilder buffer = new StringBuilder((int)size.ToUInt32());
				PtxPdfForms_CheckBox_GetCheckedExportNameW(Handle, buffer, size);
				return buffer.ToString();
			}
		}

		/// <summary>
		/// Gets or sets whether the check box is checked.
		/// </summary>
		public bool Checked
		{
			get
			{
				var retVal = PtxPdfForms_CheckBox_GetChecked(Handle);
				// The native getter returns false both for an unchecked box and for a failed call,
				// so the error state is checked; if no exception follows, false is returned.
				if (!retVal)
				{
					NativeBase.ThrowLastError(true);
				}
				return retVal;
			}
			set
			{
				if (!PtxPdfForms_CheckBox_SetChecked(Handle, value))
				{
					NativeBase.ThrowLastError(false);
				}
			}
		}

		new public static CheckBox Create(Document targetDocument)
		{
			if (targetDocument == null)
			{
				throw new ArgumentNullException("targetDocument");
			}
			// The native layer is initialized before the native create call.
			NativeBase.Init();
			var retVal = PtxPdfForms_CheckBox_Create(targetDocument.Handle);
			// A zero handle means the native create failed, and the error is raised.
			if (retVal == IntPtr.Zero)
			{
				NativeBase.ThrowLastError(false);
			}
			return CheckBox.CreateDynamicObject(retVal);
		}
	}
}
