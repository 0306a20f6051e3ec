using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TalvoDor.BraviRen.PdfToolbox.Internal
{
	internal static class NativeBase
	{
		[DllImport("PdfToolbox", CallingConvention = CallingConvention.StdCall)]
		internal static extern int Ptx_GetLastError();

		[DllImport("PdfToolbox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern UIntPtr Ptx_GetLastErrorMessageW(StringBuilder messageBuffer, UIntPtr messageSize);

		/// <summary>
		/// Makes sure the native library can be called. Every native entry point is loaded on its first call,
		/// so there is nothing to do beyond that.
		/// </summary>
		internal static void Init()
		{
		}

		/// <summary>
		/// Throws the exception for the native last error.
		/// With <paramref name="allowWarnings"/>, nothing is thrown if the last error is not set.
		/// </summary>
		internal static void ThrowLastError(bool allowWarnings = false)
		{
			ErrorCode code = (ErrorCode)Ptx_GetLastError();
			if (code == ErrorCode.Success && allowWarnings)
				return;
			string message = null;
			UIntPtr size = Ptx_GetLastErrorMessageW(null, UIntPtr.Zero);
			if (size != UIntPtr.Zero)
			{
				StringBuilder buffer = new StringBuilder((int)size.ToUInt32());
				Ptx_GetLastErrorMessageW(buffer, size);
				message = buffer.ToString();
			}
			if (code == ErrorCode.Success)
			{
				code = ErrorCode.Generic;
				message = message ?? "The operation failed without reporting an error.";
			}
			if (code == ErrorCode.License)
				throw new PdfToolboxLicenseException(message);
			throw new PdfToolboxException(code, message);
		}
	}
}
