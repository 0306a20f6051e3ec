namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// Which groups a content extractor replaces by their content; Unspecified is the error value.
	/// </summary>
	public enum UngroupingSelection
	{
		Unspecified = 0,
		None = 1,
		SafelyUngroupable = 2,
		All = 3,
	}
}
