namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Forms
{
	/// <summary>
	/// The changes a DocMDP signature allows (the /P entry of its transform parameters).
	/// </summary>
	public enum MdpPermissions
	{
		NoChanges = 1,
		FormFilling = 2,
		Annotate = 3,
	}
}
