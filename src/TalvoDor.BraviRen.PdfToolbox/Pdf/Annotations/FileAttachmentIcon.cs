namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// The icon of a file attachment annotation; None is the error value.
	/// </summary>
	public enum FileAttachmentIcon
	{
		None = 0,
		Graph = 1,
		PushPin = 2,
		Paperclip = 3,
		Tag = 4,
	}
}
