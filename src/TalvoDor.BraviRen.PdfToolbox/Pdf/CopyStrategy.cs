namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	/// <summary>
	/// How a page's links or annotations are copied.
	/// </summary>
	public enum CopyStrategy
	{
		Copy = 1,
		Flatten = 2,
		Remove = 3,
	}
}
