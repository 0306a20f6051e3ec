namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	/// <summary>
	/// How signatures are handled when a page is copied.
	/// </summary>
	public enum RemovalStrategy
	{
		Flatten = 1,
		Remove = 2,
	}
}
