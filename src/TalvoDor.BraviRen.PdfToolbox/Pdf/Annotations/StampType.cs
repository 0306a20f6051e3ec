namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// The kinds of stamp annotation.
	/// </summary>
	public enum StampType
	{
		Stamp = 0,
		Text = 1,
		Custom = 2,
	}
}
