namespace TalvoDor.BraviRen.PdfToolbox.Internal
{
	/// <summary>
	/// The error codes of the native library.
	/// </summary>
	public enum ErrorCode
	{
		Success = 0,
		Generic = 1,
		Unsupported = 2,
		IllegalArgument = 3,
		IllegalState = 4,
		ItemNotFound = 5,
		IO = 6,
		Password = 7,
		Corrupt = 8,
		License = 9,
		Conformance = 10,
		Exists = 11,
	}
}
