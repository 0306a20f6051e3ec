namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// The device colour spaces.
	/// </summary>
	public enum ProcessColorSpaceType
	{
		Gray = 1,
		Rgb = 2,
		Cmyk = 3,
	}
}
