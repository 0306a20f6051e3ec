namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	/// <summary>
	/// A PDF version, or a PDF/A part and level (0x1000 * major + 0x100 * minor of the version; for PDF/A, 0x10 * part + 1 for level B, 2 for A, 3 for U).
	/// </summary>
	public enum Conformance
	{
		Pdf10 = 0x1000,
		Pdf11 = 0x1100,
		Pdf12 = 0x1200,
		Pdf13 = 0x1300,
		Pdf14 = 0x1400,
		Pdf15 = 0x1500,
		Pdf16 = 0x1600,
		Pdf17 = 0x1700,
		Pdf20 = 0x2000,
		PdfA1B = 0x1411,
		PdfA1A = 0x1412,
		PdfA2B = 0x1721,
		PdfA2A = 0x1722,
		PdfA2U = 0x1723,
		PdfA3B = 0x1731,
		PdfA3A = 0x1732,
		PdfA3U = 0x1733,
	}
}
