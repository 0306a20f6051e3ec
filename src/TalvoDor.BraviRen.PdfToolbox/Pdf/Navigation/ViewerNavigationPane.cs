namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation
{
	/// <summary>
	/// The navigation pane a viewer shows when the document is opened (the PDF /PageMode values).
	/// </summary>
	public enum ViewerNavigationPane
	{
		None = 0,
		Outlines = 1,
		Thumbnails = 2,
		Layers = 3,
		EmbeddedFiles = 4,
	}
}
