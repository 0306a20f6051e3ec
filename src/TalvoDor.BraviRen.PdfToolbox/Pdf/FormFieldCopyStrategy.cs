namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	/// <summary>
	/// How a page's form fields are copied.
	/// </summary>
	public enum FormFieldCopyStrategy
	{
		Copy = 1,
		Flatten = 2,
		Remove = 3,
	}
}
