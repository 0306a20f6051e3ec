namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	/// <summary>
	/// How named destinations are copied.
	/// </summary>
	public enum NamedDestinationCopyStrategy
	{
		Copy = 1,
		Resolve = 2,
	}
}
