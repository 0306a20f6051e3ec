namespace TalvoDor.BraviRen.PdfToolbox.Geometry
{
	/// <summary>
	/// A clockwise rotation of a page.
	/// </summary>
	public enum Rotation
	{
		None = 0,
		Clockwise = 90,
		UpsideDown = 180,
		CounterClockwise = 270,
	}
}
