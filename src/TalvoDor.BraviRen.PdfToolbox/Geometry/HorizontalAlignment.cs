namespace TalvoDor.BraviRen.PdfToolbox.Geometry
{
	/// <summary>
	/// The horizontal alignment of text; <c>Invalid</c> and <c>None</c> are the error value of the native getters.
	/// </summary>
	public enum HorizontalAlignment
	{
		Invalid = 0,
		None = Invalid,
		Left = 1,
		Center = 2,
		Right = 3,
	}
}
