namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
	/// <summary>
	/// How pages are shown when the document is opened (the PDF /PageLayout values).
	/// </summary>
	public enum PageDisplay
	{
		SinglePage = 1,
		OneColumn = 2,
		TwoColumnLeft = 3,
		TwoColumnRight = 4,
		TwoPageLeft = 5,
		TwoPageRight = 6,
	}
}
