/*
 * Reads a signed field's signer name and date from the native library and builds the matching
 * managed class from the handle's type code. The name comes from two calls: one asks for the
 * needed buffer size, the next fills a buffer of that size.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    /// <summary>
    /// Represents a signed signature field.
    /// </summary>
	public class SignedSignatureField : SignatureField
	{
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.UIntPtr PtxPdfForms_SignedSignatureField_GetNameW(System.IntPtr handle, System.Text.StringBuilder nameBuffer, System.UIntPtr nameSize);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern bool PtxPdfForms_SignedSignatureField_GetDate(System.IntPtr handle, DateNative date);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern int PtxPdfForms_SignedSignatureField_GetType(System.IntPtr handle);
	
		internal SignedSignatureField(System.IntPtr handle) : base(handle)
		{
		}
	
		internal static new SignedSignatureField CreateDynamicObject(System.IntPtr handle)
		{
			// This numbering is its own: here 1 means Signature, while the base factory maps 1 to
			// SignedSignatureField; unknown codes give null.
			switch (PtxPdfForms_SignedSignatureField_GetType(handle))
			{
				case 0:
					return new SignedSignatureField(handle);
				case 1:
					return new Signature(handle);
				case 2:
					return new DocumentSignature(handle);
				case 3:
					return new DocMdpSignature(handle);
				case 4:
					return new DocumentTimeStamp(handle);
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets the name of the person or entity who signed the document.
		/// </summary>
		public string Name
		{
			get
			{
				// A null buffer with size zero only asks for the length the name needs.
				var __ret = PtxPdfForms_SignedSignatureField_GetNameW(Handle, null, System.UIntPtr.Zero);
				// Zero marks either a failure or no name; the check with true decides, and null is
				// returned if it does not throw.
				if (__ret == System.UIntPtr.Zero)
				{
					NativeBase.ThrowLastError(true);
					return null;
				}
				var nameBuffer = new System.Text.StringBuilder((int)__ret.ToUInt32());
				// The size from the first call is passed again so the second call fills the buffer
				// allocated above.
				PtxPdfForms_SignedSignatureField_GetNameW(Handle, nameBuffer, __ret);
				return nameBuffer.ToString();
			}
		}

		/// <summary>
		/// Gets the date as given by the signer.
		/// </summary>
		public DateTimeOffset? Date
		{
			get
			{
				var date = new DateNative();
				var __ret = PtxPdfForms_SignedSignatureField_GetDate(Handle, date);
				if (!__ret)
				{
					NativeBase.ThrowLastError(true);
				}
				// The date stays null when the native call reports false without throwing;
				// otherwise the native date is converted.
				return __ret ? date.ToManaged() : null;
			}
		}
	}
}
