/*
 * Wraps a native general text form field, exposing its maximum length and four boolean flags as
 * properties that read and write through the handle. A factory creates a new field in a given
 * document. Each setter treats a false native result as failure and raises the last error. The
 * boolean getters get a single bool back from native code, so a false value is ambiguous and is
 * checked against the last error before it is returned.
 */
using System;
using System.Runtime.InteropServices;

using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	public class GeneralTextField : TextField
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_GetMaxLength(IntPtr handle, ref int retNullable);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_SetMaxLength(IntPtr handle, int[]? maxLength);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_GetMultiline(IntPtr handle);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_SetMultiline(IntPtr handle, bool multiline);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_GetPassword(IntPtr handle);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_SetPassword(IntPtr handle, bool password);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_GetDoNotSpellCheck(IntPtr handle);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_SetDoNotSpellCheck(IntPtr handle, bool doNotSpellCheck);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_GetDoNotScroll(IntPtr handle);
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern bool PtxPdfForms_GeneralTextField_SetDoNotScroll(IntPtr handle, bool doNotScroll);

		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		static extern IntPtr PtxPdfForms_GeneralTextField_Create(IntPtr targetDocument);

		internal GeneralTextField(IntPtr handle) : base(handle)
		{
		}

		internal static new GeneralTextField CreateDynamicObject(IntPtr handle)
		{
			return new GeneralTextField(handle);
		}

		/// <summary>
		/// Null means no maximum length. The native getter returns whether a value exists and
		/// writes the value through the ref argument. On false, the last error is checked with the
		/// returnsNull flag, and null is returned if that call comes back.
		/// </summary>
		public int? MaxLength
		{
			get
			{
				int value = 0;
				bool retNotNull = PtxPdfForms_GeneralTextField_GetMaxLength(this.Handle, ref value);
				if (!retNotNull)
				{
					NativeBase.ThrowLastError(/* returnsNull */true);
					return null;
				}
				return value;
			}
			set
			{
				// NullableToArray converts the nullable into the array form expected by the native
				// setter's int[]? parameter.
				if (!PtxPdfForms_GeneralTextField_SetMaxLength(this.Handle, NullableToArray(value)))
					NativeBase.ThrowLastError();
			}
		}

		public bool Multiline
		{
			get
			{
				// False is both a valid flag value and the native failure signal. ThrowLastError
				// is therefore called with returnsNull set, and false is returned if it does not
				// throw. The Password, DoNotSpellCheck and DoNotScroll getters follow the same
				// pattern.
				var result = PtxPdfForms_GeneralTextField_GetMultiline(this.Handle);
				if (!result)
					NativeBase.ThrowLastError(/* returnsNull */true);
				return result;
			}
			set
			{
				if (!PtxPdfForms_GeneralTextField_SetMultiline(this.Handle, value))
					NativeBase.ThrowLastError();
			}
		}

		public bool Password
		{
			get
			{
				var result = PtxPdfForms_GeneralTextField_GetPassword(this.Handle);
				if (!result)
					NativeBase.ThrowLastError(/* returnsNull */true);
				return result;
			}
			set
			{
				if (!PtxPdfForms_GeneralTextField_SetPassword(this.Handle, value))
					NativeBase.ThrowLastError();
			}
		}

		public bool DoNotSpellCheck
		{
			get
			{
				var result = PtxPdfForms_GeneralTextField_GetDoNotSpellCheck(this.Handle);
				if (!result)
					NativeBase.ThrowLastError(/* returnsNull */true);
				return result;
			}
			set
			{
				if (!PtxPdfForms_GeneralTextField_SetDoNotSpellCheck(this.Handle, value))
					NativeBase.ThrowLastError();
			}
		}

		public bool DoNotScroll
		{
			get
			{
				var result = PtxPdfForms_GeneralTextField_GetDoNotScroll(this.Handle);
				if (!result)
					NativeBase.ThrowLastError(/* returnsNull */true);
				return result;
			}
			set
			{
				if (!PtxPdfForms_GeneralTextField_SetDoNotScroll(this.Handle, value))
					NativeBase.ThrowLastError();
			}
		}

		/// <summary>
		/// Rejects a null document and calls NativeBase.Init before the first native call. A zero
		/// handle from the native create is treated as failure.
		/// </summary>
		public static GeneralTextField Create(Document targetDocument)
		{
			if (targetDocument == null)
				throw new ArgumentNullException(nameof(targetDocument));
			NativeBase.Init();
			var retPtr = PtxPdfForms_GeneralTextField_Create(targetDocument.Handle);
			if (retPtr == IntPtr.Zero)
				NativeBase.ThrowLastError();
			return GeneralTextField.CreateDynamicObject(retPtr);
		}
	}
}
