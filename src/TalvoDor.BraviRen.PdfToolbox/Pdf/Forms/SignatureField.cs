/*
 * Builds the managed class that matches a native signature-field handle by asking the native
 * library for its type code, and reports visibility, checking the native error state when the
 * answer is false.
 */
using System;
using System.Runtime.InteropServices;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
    /// <summary>
    /// Represents a signature field.
    /// </summary>
	public class SignatureField : NativeObject
	{
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern bool PtxPdfForms_SignatureField_IsVisible(System.IntPtr handle);
		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)] 
		private static extern int PtxPdfForms_SignatureField_GetType(System.IntPtr handle);
	
		internal SignatureField(System.IntPtr handle) : base(handle)
		{
		}
	
		internal static SignatureField CreateDynamicObject(System.IntPtr handle)
		{
			// Codes 0 to 5 map to this class and the five classes listed; any other code yields
			// null, so callers of the factory may get null.
			switch (PtxPdfForms_SignatureField_GetType(handle))
			{
				case 0:
					return new SignatureField(handle);
				case 1:
					return new SignedSignatureField(handle);
				case 2:
					return new Signature(handle);
				case 3:
					return new DocumentSignature(handle);
				case 4:
					return new DocMdpSignature(handle);
				case 5:
					return new DocumentTimeStamp(handle);
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets whether the signature field is visible.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				var __ret = PtxPdfForms_SignatureField_IsVisible(Handle);
				// False is a real answer as well as a failure sign, so it goes to the last-error
				// check with true, the flag the other getters use when their sentinel can be a
				// valid value.
				if (!__ret)
				{
					NativeBase.ThrowLastError(true);
				}
				return __ret;
			}
		}
	}
}
