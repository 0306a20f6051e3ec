using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using TalvoDor.BraviRen.PdfToolbox.Geometry;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Annotations;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Forms;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation;
using Xunit;
using Path = TalvoDor.BraviRen.PdfToolbox.Pdf.Content.Path;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class AnnotationTests
	{
		// annot_kinds.pdf: one page with one annotation of each /Subtype (a link and a widget last).
		private static Document OpenKinds()
		{
			return TestPdf.Open(File.ReadAllBytes(TestPdf.DataPath("annot_kinds.pdf")));
		}

		private static Paint Rgb(Document doc, double r, double g, double b)
		{
			return Paint.Create(doc, ColorSpace.CreateProcessColorSpace(doc, ProcessColorSpaceType.Rgb), new[] { r, g, b }, null);
		}

		private static Path PathThrough(params (double X, double Y)[] points)
		{
			var path = new Path();
			using (var generator = new PathGenerator(path))
			{
				generator.MoveTo(new Point { X = points[0].X, Y = points[0].Y });
				foreach (var p in points.Skip(1))
					generator.LineTo(new Point { X = p.X, Y = p.Y });
			}
			return path;
		}

		private static Page NewPage(Document doc)
		{
			Page page = Page.Create(doc, new Size { Width = 300, Height = 300 });
			doc.Pages.Add(page);
			return page;
		}

		// The annotation dictionaries of a written PDF by /Subtype, and every object, from qpdf --json.
		private static (Dictionary<string, JsonElement> Annotations, JsonElement Objects) Inspect(byte[] pdf)
		{
			// The qpdf JSON holds a "qpdf" array with a header first and the object map second.
			// Element 1 is that map, keyed by "obj:" plus the reference string.
			string json = TestPdf.Tool("qpdf", pdf, "--json", "--json-key=qpdf", "FILE");
			JsonElement objects = JsonDocument.Parse(json).RootElement.GetProperty("qpdf")[1];
			var annotations = new Dictionary<string, JsonElement>();
			// An object counts as an annotation here only if it has both /Subtype and /Rect.
			// Results are keyed by subtype, so a second annotation of the same subtype replaces
			// the first; callers write at most one of each.
			foreach (JsonProperty o in objects.EnumerateObject())
				if (o.Value.TryGetProperty("value", out JsonElement v) && v.ValueKind == JsonValueKind.Object &&
					v.TryGetProperty("/Subtype", out JsonElement subtype) && v.TryGetProperty("/Rect", out _))
					annotations[subtype.GetString()] = v;
			return (annotations, objects);
		}

		private static JsonElement NormalAppearance(JsonElement annotation, JsonElement objects)
		{
			// /N is read as a reference string. An /N that is a dictionary of appearance states
			// would make GetString throw.
			string reference = annotation.GetProperty("/AP").GetProperty("/N").GetString();
			return objects.GetProperty("obj:" + reference).GetProperty("stream");
		}

		[Fact]
		public void EveryKindOnAPageReadsAsItsClass()
		{
			using (Document doc = OpenKinds())
			{
				AnnotationList list = doc.Pages[0].Annotations;
				// Order follows the file. Later tests rely on these indexes: 2 is the reply, 4 the
				// stamp with a popup, 8 the line and 13 the ellipse.
				Type[] expected = { typeof(StickyNote), typeof(Annotation), typeof(StickyNote), typeof(FileAttachment), typeof(Stamp),
					typeof(TextStamp), typeof(CustomStamp), typeof(FreeText), typeof(LineAnnotation), typeof(InkAnnotation),
					typeof(PolyLineAnnotation), typeof(PolygonAnnotation), typeof(RectangleAnnotation), typeof(EllipseAnnotation),
					typeof(Highlight), typeof(Underline), typeof(StrikeThrough), typeof(Squiggly), typeof(TextInsert), typeof(MarkupAnnotation),
					typeof(Annotation), typeof(Annotation) };
				Assert.Equal(expected, list.Select(a => a.GetType()));
				Assert.Equal(expected.Length, list.Count);
				Assert.Equal(8, list.IndexOf(list[8]));
				Assert.Contains(list[19], list);
				// Equality follows the underlying annotation. Two reads of index 0 agree;
				// different entries don't.
				Assert.True(list[0].Equals(list[0]));
				Assert.False(list[0].Equals(list[2]));
			}
		}

		[Fact]
		public void LinksAndWidgetsAreListedInPageOrderAsBaseAnnotations()
		{
			var box = new Rectangle { Left = 10, Bottom = 10, Right = 60, Top = 30 };
			byte[] pdf = TestPdf.Create(doc =>
			{
				Page page = NewPage(doc);
				page.Links.Add(WebLink.Create(doc, box, "https://example.org"));
				page.Annotations.Add(RectangleAnnotation.Create(doc, box, new Stroke(Rgb(doc, 0, 0, 0), 1), null));
				var text = GeneralTextField.Create(doc);
				page.Widgets.Add(text.AddNewWidget(box));
				doc.FormFields.Add("text", text);
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				AnnotationList list = doc.Pages[0].Annotations;
				// Links and widgets are added through their own lists. They still appear in
				// Annotations, as base Annotation objects, in the order they were added to the
				// page.
				Assert.Equal(new[] { typeof(Annotation), typeof(RectangleAnnotation), typeof(Annotation) }, list.Select(a => a.GetType()));
				// Each entry equals the object read from Links or Widgets.
				Assert.True(list[0].Equals(doc.Pages[0].Links[0]));
				Assert.True(list[2].Equals(doc.Pages[0].Widgets[0]));
			}
		}

		[Fact]
		public void FlagsMarkupInfoRepliesAndPopupReadFromTheFile()
		{
			using (Document doc = OpenKinds())
			{
				AnnotationList list = doc.Pages[0].Annotations;
				var note = (StickyNote)list[0];
				Assert.Equal("note-1", note.Id);
				Assert.Equal(new Rectangle { Left = 10, Bottom = 200, Right = 30, Top = 220 }, note.BoundingBox);
				Assert.False(note.NoPrint);
				Assert.False(note.Hidden);
				// Locked is the annotation flag; Info.Locked below is a separate markup setting.
				Assert.True(note.Locked);
				MarkupInfo info = note.Info;
				Assert.Equal(("Alice", "Question", "Hello"), (info.Author, info.Subject, info.Content));
				Assert.True(info.Locked);
				// Dates keep their UTC offset when read.
				Assert.Equal(new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.FromHours(1)), info.CreationDate);
				Assert.Equal(new DateTimeOffset(2024, 2, 3, 0, 0, 0, TimeSpan.Zero), info.ModificationDate);
				Assert.Equal("Bob", Assert.Single(note.Replies).Author);

				// The reply has every flag set but no Id, and it has no replies of its own.
				var reply = (StickyNote)list[2];
				Assert.Equal((true, true, true, true), (reply.Hidden, reply.NoZoom, reply.NoRotate, reply.NoPrint));
				Assert.Null(reply.Id);
				Assert.Null(reply.Info.Subject);
				Assert.Null(reply.Info.CreationDate);
				Assert.Empty(reply.Replies);

				var stamp = (Stamp)list[4];
				Assert.True(stamp.Popup.IsOpen);
				// The popup has its own rectangle and open state. Index 5 has no popup, so Popup
				// is null rather than throwing.
				Assert.Equal(new Rectangle { Left = 40, Bottom = 150, Right = 200, Top = 250 }, stamp.Popup.BoundingBox);
				Assert.Equal(new double[] { 1, 0, 0 }, stamp.PopupPaint.Color);
				Assert.Null(((Stamp)list[5]).Popup);
			}
		}

		[Fact]
		public void KindSpecificEntriesReadFromTheFile()
		{
			using (Document doc = OpenKinds())
			{
				AnnotationList list = doc.Pages[0].Annotations;
				var line = (LineAnnotation)list[8];
				Assert.Equal((100.0, 100.0, 200.0, 150.0), (line.Start.X, line.Start.Y, line.End.X, line.End.Y));
				Assert.Equal((LineEnding.OpenArrow, LineEnding.Circle), (line.StartStyle, line.EndStyle));
				Assert.Equal(new double[] { 0, 1, 0 }, line.LineEndingFill.Color);
				var polyLine = (PolyLineAnnotation)list[10];
				Assert.Equal((LineEnding.None, LineEnding.Slash), (polyLine.StartStyle, polyLine.EndStyle));
				Assert.Equal(HorizontalAlignment.Right, ((FreeText)list[7]).Alignment);
				Assert.Equal(new double[] { 0.5 }, ((FreeText)list[7]).Paint.Color);
				Assert.Equal(FileAttachmentIcon.Paperclip, ((FileAttachment)list[3]).Icon);
				Assert.Equal(new double[] { 1, 0, 0 }, ((PolygonAnnotation)list[11]).Fill.Color);
				Assert.Equal(4, ((RectangleAnnotation)list[12]).Fill.Color.Length);
				Assert.NotNull(((CustomStamp)list[6]).Appearance);

				// No /IC and no /C: the getters have no "none" to give.
				var e = Assert.Throws<PdfToolboxException>(() => ((EllipseAnnotation)list[13]).Fill);
				Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);
				// The same holds for an ink paint or a polyline ending fill that the file leaves
				// out.
				Assert.Throws<PdfToolboxException>(() => ((InkAnnotation)list[9]).Paint);
				Assert.Throws<PdfToolboxException>(() => polyLine.LineEndingFill);
			}
		}

		[Fact]
		public void CreatedShapesReadBackAndAreWrittenWithAppearances()
		{
			// A non-zero offset checks that the creation date round-trips with its offset, not
			// just its instant.
			DateTimeOffset created = new DateTimeOffset(2023, 5, 6, 7, 8, 9, TimeSpan.FromHours(-2));
			byte[] pdf = TestPdf.Create(doc =>
			{
				AnnotationList list = NewPage(doc).Annotations;
				var stroke = new Stroke(Rgb(doc, 0, 0, 1), 2);
				Paint fill = Rgb(doc, 1, 1, 0);
				LineAnnotation line = LineAnnotation.Create(doc, new Point { X = 10, Y = 20 }, new Point { X = 110, Y = 70 }, stroke);
				line.Info.Author = "Carol";
				line.Info.Content = "a line";
				line.Info.CreationDate = created;
				line.Info.Locked = true;
				list.Add(line);
				list.Add(InkAnnotation.Create(doc, PathThrough((10, 10), (20, 30), (30, 10)), stroke));
				list.Add(PolyLineAnnotation.Create(doc, PathThrough((50, 50), (60, 80), (70, 50)), stroke));
				list.Add(PolygonAnnotation.Create(doc, PathThrough((100, 100), (150, 150), (200, 100)), null, fill));
				list.Add(RectangleAnnotation.Create(doc, new Rectangle { Left = 20, Bottom = 200, Right = 80, Top = 260 }, stroke, fill));
				list.Add(EllipseAnnotation.Create(doc, new Rectangle { Left = 100, Bottom = 200, Right = 180, Top = 240 }, stroke, null));
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				AnnotationList list = doc.Pages[0].Annotations;
				Assert.Equal(6, list.Count);
				var line = (LineAnnotation)list[0];
				Assert.Equal((10.0, 20.0, 110.0, 70.0), (line.Start.X, line.Start.Y, line.End.X, line.End.Y));
				// Line endings default to None when none are given.
				Assert.Equal((LineEnding.None, LineEnding.None), (line.StartStyle, line.EndStyle));
				Assert.Equal(new double[] { 0, 0, 1 }, line.Paint.Color);
				Assert.Equal(("Carol", "a line", created), (line.Info.Author, line.Info.Content, line.Info.CreationDate.Value));
				// Setting the markup lock leaves the annotation flag clear.
				Assert.True(line.Info.Locked);
				Assert.False(line.Locked);
				Assert.False(line.NoPrint);
				// Creating an annotation makes no popup.
				Assert.Null(line.Popup);
				Assert.IsType<InkAnnotation>(list[1]);
				Assert.Equal(LineEnding.None, ((PolyLineAnnotation)list[2]).EndStyle);
				Assert.Equal(new double[] { 1, 1, 0 }, ((PolygonAnnotation)list[3]).Fill.Color);
				Assert.Equal(new Rectangle { Left = 20, Bottom = 200, Right = 80, Top = 260 }, list[4].BoundingBox);
				Assert.Equal(new double[] { 1, 1, 0 }, ((RectangleAnnotation)list[4]).Fill.Color);
				Assert.Equal(new double[] { 0, 0, 1 }, ((EllipseAnnotation)list[5]).Paint.Color);
			}

			var (annotations, objects) = Inspect(pdf);
			// qpdf may spread arrays over several lines, so spaces and newlines are removed before
			// comparing. Three vertices give six numbers.
			Assert.Equal("[100,100,150,150,200,100]", annotations["/Polygon"].GetProperty("/Vertices").GetRawText().Replace(" ", "").Replace("\n", ""));
			// /InkList holds one flat x,y array per stroke, so 6 numbers are 3 points.
			Assert.Equal(3, annotations["/Ink"].GetProperty("/InkList")[0].GetArrayLength() / 2);
			// The stroke width of 2 is written as the border style /W.
			Assert.Equal(2, annotations["/Square"].GetProperty("/BS").GetProperty("/W").GetDouble());
			Assert.Equal(4, annotations["/Line"].GetProperty("/L").GetArrayLength());
			// Every created shape gets a normal appearance stream that is a Form XObject.
			foreach (string subtype in new[] { "/Line", "/Ink", "/PolyLine", "/Polygon", "/Square", "/Circle" })
				Assert.Equal("/Form", NormalAppearance(annotations[subtype], objects).GetProperty("dict").GetProperty("/Subtype").GetString());
		}

		[Fact]
		public void CreatedTextMarkupAndFreeTextReadBack()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				AnnotationList list = NewPage(doc).Annotations;
				var area = new QuadrilateralList();
				// P1 and P2 form the top edge and P3 and P4 the bottom edge, giving an 80 by 15
				// box.
				area.Add(new Quadrilateral { P1 = new Point { X = 10, Y = 30 }, P2 = new Point { X = 90, Y = 30 }, P3 = new Point { X = 10, Y = 15 }, P4 = new Point { X = 90, Y = 15 } });
				list.Add(Highlight.CreateFromQuadrilaterals(doc, area, Rgb(doc, 1, 1, 0)));
				list.Add(Squiggly.CreateFromQuadrilaterals(doc, area, Rgb(doc, 1, 0, 0)));
				list.Add(FreeText.Create(doc, new Rectangle { Left = 20, Bottom = 100, Right = 200, Top = 140 }, "Note (1)\nsecond line", Rgb(doc, 0.9, 0.9, 0.9)));
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				AnnotationList list = doc.Pages[0].Annotations;
				Assert.IsType<Highlight>(list[0]);
				Assert.IsType<Squiggly>(list[1]);
				// The bounding box is the extent of the quadrilateral: 10 to 90 across and 15 to
				// 30 up.
				Assert.Equal(new Rectangle { Left = 10, Bottom = 15, Right = 90, Top = 30 }, list[1].BoundingBox);
				var text = Assert.IsType<FreeText>(list[2]);
				// Left is the default alignment.
				Assert.Equal(HorizontalAlignment.Left, text.Alignment);
				// Parentheses and a newline survive the round trip through the content string.
				Assert.Equal("Note (1)\nsecond line", text.Info.Content);
				Assert.Equal(new double[] { 0.9, 0.9, 0.9 }, text.Paint.Color);
			}

			var (annotations, objects) = Inspect(pdf);
			// One quadrilateral is four points, which is eight numbers.
			Assert.Equal(8, annotations["/Highlight"].GetProperty("/QuadPoints").GetArrayLength());
			Assert.Equal(3, annotations["/Highlight"].GetProperty("/C").GetArrayLength());
			Assert.Equal(8, annotations["/Squiggly"].GetProperty("/QuadPoints").GetArrayLength());
			// The free text appearance carries its own font resource.
			Assert.True(NormalAppearance(annotations["/FreeText"], objects).GetProperty("dict").GetProperty("/Resources").TryGetProperty("/Font", out _));
		}

		[Fact]
		public void FileAttachmentKeepsItsFile()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				FileReference file = FileReference.Create(doc, new MemoryStream(Encoding.ASCII.GetBytes("data")), "data.txt", "text/plain", null, null);
				NewPage(doc).Annotations.Add(FileAttachment.Create(doc, new Point { X = 50, Y = 250 }, file, Rgb(doc, 0, 0.5, 0)));
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				var attachment = Assert.IsType<FileAttachment>(Assert.Single(doc.Pages[0].Annotations));
				Assert.Equal("data.txt", attachment.AttachedFile.Name);
				// PushPin is the icon when none is given.
				Assert.Equal(FileAttachmentIcon.PushPin, attachment.Icon);
				// The icon box is 20 by 20 and hangs below the given point, so 50,250 gives 50 to
				// 70 across and 230 to 250 up.
				Assert.Equal(new Rectangle { Left = 50, Bottom = 230, Right = 70, Top = 250 }, attachment.BoundingBox);
				Assert.Equal(new double[] { 0, 0.5, 0 }, attachment.Paint.Color);
			}
			Assert.True(Inspect(pdf).Annotations["/FileAttachment"].TryGetProperty("/FS", out _));
		}

		[Fact]
		public void CustomStampAppearanceIsTheGroupAGeneratorDrawsInto()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				CustomStamp stamp = CustomStamp.Create(doc, new Rectangle { Left = 100, Bottom = 100, Right = 160, Top = 130 });
				// The appearance group takes the rectangle's size: 160 - 100 = 60 wide.
				Assert.Equal(60, stamp.Appearance.Size.Width);
				using (var generator = new ContentGenerator(stamp.Appearance.Content, false))
					generator.PaintPath(PathThrough((0, 0), (60, 30)), null, new Stroke(Rgb(doc, 1, 0, 0), 1));
				NewPage(doc).Annotations.Add(stamp);
			});

			using (Document doc = TestPdf.Open(pdf))
				Assert.IsType<CustomStamp>(Assert.Single(doc.Pages[0].Annotations));
			var (annotations, objects) = Inspect(pdf);
			// A custom stamp is written without /Name, and what was drawn makes its appearance
			// stream non-empty.
			Assert.False(annotations["/Stamp"].TryGetProperty("/Name", out _));
			Assert.NotEqual(0, NormalAppearance(annotations["/Stamp"], objects).GetProperty("dict").GetProperty("/Length").GetInt32());
		}

		[Fact]
		public void CopiedAnnotationsLandOnAPageOfAnotherDocumentWithoutTheirSourcePage()
		{
			byte[] pdf;
			using (Document source = OpenKinds())
			{
				AnnotationList sourceList = source.Pages[0].Annotations;
				pdf = TestPdf.Create(doc =>
				{
					AnnotationList list = NewPage(doc).Annotations;
					list.Add(Annotation.Copy(doc, sourceList[4])); // the stamp, with its popup
					list.Add(Annotation.Copy(doc, sourceList[2])); // the reply, without what it replies to
				});
			}

			using (Document doc = TestPdf.Open(pdf))
			{
				// Only the page made here is written; the source page does not come along.
				Assert.Single(doc.Pages);
				AnnotationList list = doc.Pages[0].Annotations;
				// The stamp's popup is copied as its own annotation. Two copies therefore give
				// three entries, with the popup right after the stamp.
				Assert.Equal(3, list.Count);
				var stamp = Assert.IsType<Stamp>(list[0]);
				Assert.True(stamp.Popup.IsOpen);
				Assert.True(stamp.Popup.Equals(list[1]));
				Assert.Equal("Bob", ((StickyNote)list[2]).Info.Author);
			}
			var (annotations, _) = Inspect(pdf);
			// /IRT is dropped because the annotation it pointed to was not copied.
			Assert.False(annotations["/Text"].TryGetProperty("/IRT", out _));
		}

		[Fact]
		public void InvalidArgumentsAreRefused()
		{
			TestPdf.Create(doc =>
			{
				var stroke = new Stroke(Rgb(doc, 0, 0, 0), 1);
				var box = new Rectangle { Left = 0, Bottom = 0, Right = 10, Top = 10 };
				Assert.Throws<ArgumentNullException>(() => LineAnnotation.Create(null, default, default, stroke));
				Assert.Throws<ArgumentNullException>(() => LineAnnotation.Create(doc, default, default, null));

				PdfToolboxException Refused(Func<object> create) => Assert.Throws<PdfToolboxException>(create);
				// An annotation with neither stroke nor fill is refused.
				Assert.Equal(ErrorCode.IllegalArgument, Refused(() => RectangleAnnotation.Create(doc, box, null, null)).ErrorCode);
				// Right -1 is left of Left 0, giving a negative width.
				Assert.Equal(ErrorCode.IllegalArgument, Refused(() => EllipseAnnotation.Create(doc, new Rectangle { Right = -1, Top = 5 }, stroke, null)).ErrorCode);
				// A single point is too few for a polyline, and an empty path is too few for ink.
				Assert.Equal(ErrorCode.IllegalArgument, Refused(() => PolyLineAnnotation.Create(doc, PathThrough((1, 1)), stroke)).ErrorCode);
				Assert.Equal(ErrorCode.IllegalArgument, Refused(() => InkAnnotation.Create(doc, new Path(), stroke)).ErrorCode);
				Assert.Equal(ErrorCode.IllegalArgument, Refused(() => Highlight.CreateFromQuadrilaterals(doc, new QuadrilateralList(), Rgb(doc, 1, 1, 0))).ErrorCode);
				Paint foreign = Paint.Create(doc, ColorSpace.CreateProcessColorSpace(doc, ProcessColorSpaceType.Gray), new[] { 0.5 }, null);
				// A paint belongs to the document it was made in, and another document refuses it.
				TestPdf.Create(other =>
					Assert.Equal(ErrorCode.IllegalArgument, Refused(() => FreeText.Create(other, box, "x", foreign)).ErrorCode));

				AnnotationList list = NewPage(doc).Annotations;
				LineAnnotation line = LineAnnotation.Create(doc, default, new Point { X = 5, Y = 5 }, stroke);
				list.Add(line);
				// An annotation can be on only one list. Adding it again, here or on another page,
				// is an illegal state.
				Assert.Equal(ErrorCode.IllegalState, Assert.Throws<PdfToolboxException>(() => list.Add(line)).ErrorCode);
				Assert.Equal(ErrorCode.IllegalState, Assert.Throws<PdfToolboxException>(() => NewPage(doc).Annotations.Add(line)).ErrorCode);
				// The list holds only index 0, and an out-of-range index throws ItemNotFound.
				Assert.Equal(ErrorCode.ItemNotFound, Assert.Throws<PdfToolboxException>(() => list[1]).ErrorCode);
				// A created line has no line ending fill until one is set.
				Assert.Equal(ErrorCode.ItemNotFound, Assert.Throws<PdfToolboxException>(() => line.LineEndingFill).ErrorCode);
			});
		}
	}
}
