namespace TalvoDor.BraviRen.PdfToolbox.Pdf
{
	/// <summary>
	/// What happens when a copied item's name is already taken in the target document.
	/// </summary>
	public enum NameConflictResolution
	{
		Merge = 1,
		Rename = 2,
	}
}
