namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	/// <summary>
	/// The permissions of an encrypted document: the bits of the PDF /P entry.
	/// </summary>
	[System.Flags]
	public enum Permission
	{
		None = 0,
		Print = 4,
		Modify = 8,
		Copy = 16,
		Annotate = 32,
		FillForms = 256,
		SupportDisabilities = 512,
		Assemble = 1024,
		DigitalPrint = 2048,
		All = Print | Modify | Copy | Annotate | FillForms | SupportDisabilities | Assemble | DigitalPrint,
	}
}
