namespace TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations
{
	/// <summary>
	/// The type codes of the native annotation getters.
	/// </summary>
	internal enum AnnotationType
	{
		Base = 0,
		BaseMarkup = 1,
		StickyNote = 2,
		FileAttachment = 3,
		Stamp = 4,
		TextStamp = 5,
		CustomStamp = 6,
		FreeText = 7,
		DrawingAnnotation = 8,
		Line = 9,
		Ink = 10,
		Polyline = 11,
		Polygon = 12,
		Rectangle = 13,
		Ellipse = 14,
		BaseTextMarkup = 15,
		Highlight = 16,
		Underline = 17,
		StrikeThrough = 18,
		Squiggly = 19,
		TextInsert = 20,
	}
}
