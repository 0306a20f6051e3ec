namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Content
{
	/// <summary>
	/// The PDF blend modes; Unknown is the error value.
	/// </summary>
	public enum BlendMode
	{
		Unknown = 0,
		Normal = 1,
		Multiply = 2,
		Screen = 3,
		Overlay = 4,
		Darken = 5,
		Lighten = 6,
		ColorDodge = 7,
		ColorBurn = 8,
		HardLight = 9,
		SoftLight = 10,
		Difference = 11,
		Exclusion = 12,
		Hue = 13,
		Saturation = 14,
		Color = 15,
		Luminosity = 16,
	}
}
