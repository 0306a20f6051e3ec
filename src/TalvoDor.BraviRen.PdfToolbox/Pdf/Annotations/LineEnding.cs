namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// The end styles of lines (the PDF /LE names); Invalid is the error value.
	/// </summary>
	public enum LineEnding
	{
		Invalid = 0,
		None = 1,
		Square = 2,
		Circle = 3,
		Diamond = 4,
		OpenArrow = 5,
		ClosedArrow = 6,
		Butt = 7,
		ROpenArrow = 8,
		RClosedArrow = 9,
		Slash = 10,
	}
}
