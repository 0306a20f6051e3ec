namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// The rule that decides which points are inside a path.
	/// </summary>
	public enum InsideRule
	{
		NonZeroWindingNumber = 1,
		EvenOdd = 2,
	}
}
