using System;
using System.Text;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    /// <summary>
    /// Represents a digital signature in a signed signature field.
    /// </summary>
	public class Signature : SignedSignatureField
	{
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.UIntPtr PtxPdfForms_Signature_GetLocationW(System.IntPtr handle, System.Text.StringBuilder locationBuffer, System.UIntPtr locationSize);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.UIntPtr PtxPdfForms_Signature_GetReasonW(System.IntPtr handle, System.Text.StringBuilder reasonBuffer, System.UIntPtr reasonSize);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern System.UIntPtr PtxPdfForms_Signature_GetContactInfoW(System.IntPtr handle, System.Text.StringBuilder contactInfoBuffer, System.UIntPtr contactInfoSize);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern int PtxPdfForms_Signature_GetType(System.IntPtr handle);
	
		internal Signature(System.IntPtr handle) : base(handle)
		{
		}
	
		/// <summary>
		/// This hides the inherited factory, so a handle already known to be a signature is
		/// resolved against the signature codes only.
		/// </summary>
		internal static new Signature CreateDynamicObject(System.IntPtr handle)
		{
			// The native type code picks the most derived wrapper. These codes are local to
			// signatures: 0, 1 and 2 here correspond to 2, 3 and 4 in SignatureField. Any other
			// code yields null, not an exception.
			switch (PtxPdfForms_Signature_GetType(handle))
			{
				case 0:
					return new Signature(handle);
				case 1:
					return new DocumentSignature(handle);
				case 2:
					return new DocMdpSignature(handle);
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets information about where the signing took place.
		/// </summary>
		public string Location
		{
			get
			{
				// This is the two-call length query used by all string getters here. A zero length
				// ends in null unless an error was recorded.
				var __ret = PtxPdfForms_Signature_GetLocationW(Handle, null, System.UIntPtr.Zero);
				if (__ret == System.UIntPtr.Zero)
				{
					NativeBase.ThrowLastError(true);
					return null;
				}
				// The length is cast unchecked to int. A value above int.MaxValue would become
				// negative, and the StringBuilder constructor would throw.
				var locationBuffer = new System.Text.StringBuilder((int)__ret.ToUInt32());
				PtxPdfForms_Signature_GetLocationW(Handle, locationBuffer, __ret);
				return locationBuffer.ToString();
			}
		}

		/// <summary>
		/// Gets the reason why the document was signed.
		/// </summary>
		public string Reason
		{
			get
			{
				// This follows the same zero-length rule as Location: null when no error is
				// recorded.
				var __ret = PtxPdfForms_Signature_GetReasonW(Handle, null, System.UIntPtr.Zero);
				if (__ret == System.UIntPtr.Zero)
				{
					NativeBase.ThrowLastError(true);
					return null;
				}
				var reasonBuffer = new System.Text.StringBuilder((int)__ret.ToUInt32());
				PtxPdfForms_Signature_GetReasonW(Handle, reasonBuffer, __ret);
				return reasonBuffer.ToString();
			}
		}

		/// <summary>
		/// Gets contact information, of for example a phone number or an email address.
		/// Useful for checking the identity of the signer or verifying a signature at a later point of time.
		/// </summary>
		public string ContactInfo
		{
			get
			{
				// This follows the same zero-length rule as Location: null when no error is
				// recorded.
				var __ret = PtxPdfForms_Signature_GetContactInfoW(Handle, null, System.UIntPtr.Zero);
				if (__ret == System.UIntPtr.Zero)
				{
					NativeBase.ThrowLastError(true);
					return null;
				}
				var contactInfoBuffer = new System.Text.StringBuilder((int)__ret.ToUInt32());
				PtxPdfForms_Signature_GetContactInfoW(Handle, contactInfoBuffer, __ret);
				return contactInfoBuffer.ToString();
			}
		}
	}
}
