using System;
using TalvoDor.BraviRen.PdfToolbox.Internal;

namespace TalvoDor.BraviRen.PdfToolbox
{
	/// <summary>
	/// An error reported by the native library, with its error code.
	/// </summary>
	public class PdfToolboxException : Exception
	{
		public PdfToolboxException(ErrorCode errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}

		public ErrorCode ErrorCode { get; }
	}

	/// <summary>
	/// The licence is missing or invalid.
	/// </summary>
	public class PdfToolboxLicenseException : PdfToolboxException
	{
		public PdfToolboxLicenseException(string message) : base(ErrorCode.License, message)
		{
		}
	}
}
