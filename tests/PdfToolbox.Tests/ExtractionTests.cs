/*
 * Checks that ContentExtractor turns a page's content into typed elements and that those elements
 * survive being copied into other documents. Most tests open the shared sample file, extract with
 * a chosen UngroupingSelection, and compare element types, boxes, transforms and glyph positions
 * rounded to three decimals. Elements go into another document in two steps: they are copied into
 * the target with ContentElement.Copy or Page.Copy, then appended with ContentGenerator. The
 * written bytes are reopened with TestPdf.Open and extracted again. One test renders the source
 * and the copy with pdftoppm and requires identical greyscale output.
 */
using System;
using System.IO;
using System.Linq;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using Xunit;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class ExtractionTests
	{
		// extract_elements.pdf: WinAnsi Helvetica text, a ToUnicode Type0 text, a /Differences text, a stroked and a
		// filled path, an image, an image mask under /ca 0.5, a plain form XObject, a transparency group, a shading and an inline image.
		private static Document OpenElements()
		{
			return Document.Open(File.OpenRead(TestPdf.DataPath("extract_elements.pdf")), null);
		}

		/// <summary>
		/// Ungrouping defaults to None here, so each group comes back as a single GroupElement
		/// unless the caller asks otherwise.
		/// </summary>
		private static ContentElement[] Elements(Content content, UngroupingSelection ungrouping = UngroupingSelection.None)
		{
			return new ContentExtractor(content) { Ungrouping = ungrouping }.ToArray();
		}

		private static string TextOf(TextElement element)
		{
			// Glyph texts are joined with no separator, so a space appears only as its own glyph,
			// as in "Hi €".
			return string.Concat(element.Select(g => g.Text));
		}

		// Shows the string in DejaVu Sans at 12 pt from (10, 50) on the page; returns its width.
		private static double ShowText(Document doc, Page page, string shown)
		{
			Text text = Text.Create(doc);
			double width;
			using (var generator = new TextGenerator(text, Font.CreateFromSystem(doc, "DejaVu Sans", null, true), 12, new Point { X = 10, Y = 50 }))
			{
				generator.Show(shown);
				// The width is measured on the same string and font size that was shown, so tests
				// can compare it with the sum of the extracted glyph widths.
				width = generator.GetWidth(shown);
			}
			using (var content = new ContentGenerator(page.Content, false))
				content.PaintText(text);
			return width;
		}

		private static void AssertBox(double left, double bottom, double right, double top, Rectangle box)
		{
			// Rounding every edge to three decimals keeps floating-point noise from failing the
			// exact array comparison.
			Assert.Equal(new[] { left, bottom, right, top }, new[] { box.Left, box.Bottom, box.Right, box.Top }.Select(v => Math.Round(v, 3)));
		}

		[Fact]
		public void PageElementsComeInOrderWithTheirBoxesInPageCoordinates()
		{
			using (Document doc = OpenElements())
			{
				ContentElement[] elements = Elements(doc.Pages[0].Content);

				// The order follows the content stream, matching the sample description above; the
				// last item is a bare ContentElement, in the place of the inline image.
				Assert.Equal(new[] { typeof(TextElement), typeof(TextElement), typeof(TextElement), typeof(PathElement), typeof(PathElement),
					typeof(ImageElement), typeof(ImageMaskElement), typeof(GroupElement), typeof(GroupElement), typeof(ShadingElement), typeof(ContentElement) },
					elements.Select(e => e.GetType()));
				AssertBox(20, 20, 120, 60, elements[3].BoundingBox);
				AssertBox(200, 100, 240, 130, elements[5].BoundingBox);
				// The image transform maps the unit square onto the box checked above: x runs from
				// E = 200 to 200 + A = 240, and y from F = 100 to 100 + D = 130.
				Assert.Equal(new AffineTransform { A = 40, D = 30, E = 200, F = 100 }, elements[5].Transform);
				AssertBox(100, 150, 200, 250, elements[7].BoundingBox);
				AssertBox(20, 60, 80, 120, elements[9].BoundingBox);
				AssertBox(270, 20, 280, 30, elements[10].BoundingBox);
			}
		}

		[Fact]
		public void GlyphsGiveTheTextThroughEncodingDifferencesAndToUnicodeAtItsPositions()
		{
			using (Document doc = OpenElements())
			{
				TextElement[] texts = Elements(doc.Pages[0].Content).OfType<TextElement>().ToArray();

				Assert.Equal(new[] { "Hi €", "Жαβ", "Ä€" }, texts.Select(TextOf));
				Glyph[] helvetica = texts[0].ToArray();
				// Glyphs sit side by side: the second starts at 20 + 7.22 = 27.22, where 7.22 is
				// the first glyph's width asserted below, and all glyphs share the baseline y =
				// 250.
				Assert.Equal(new[] { 20, 27.22, 29.44, 32.22 }, helvetica.Select(g => Math.Round(g.Position.X, 3)));
				Assert.All(helvetica, g => Assert.Equal(250, g.Position.Y));
				Assert.Equal(7.22, helvetica[0].Width, 3);
				Assert.Equal(new[] { 10.0, 14, 20 }, texts[1].Select(g => Math.Round(g.Width, 3)));
				Assert.Equal(new[] { 20.0, 36 }, texts[2].Select(g => Math.Round(g.Position.X, 3)));
			}
		}

		[Fact]
		public void UngroupingDecidesWhichGroupsGiveTheirInnerElements()
		{
			using (Document doc = OpenElements())
			{
				Content content = doc.Pages[0].Content;
				Assert.Equal(UngroupingSelection.None, new ContentExtractor(content).Ungrouping);

				ContentElement[] all = Elements(content, UngroupingSelection.All);
				Assert.Empty(all.OfType<GroupElement>());
				// With everything ungrouped, the group's text is the last text element and carries
				// the transform scale 2 with offset (100, 150). Its first glyph at x = 110
				// therefore sat at x = 5 in the group's own space, since 2 * 5 + 100 = 110.
				TextElement inner = all.OfType<TextElement>().Last();
				Assert.Equal("In", TextOf(inner));
				Assert.Equal(new AffineTransform { A = 2, D = 2, E = 100, F = 150 }, inner.Transform);
				Assert.Equal(110, inner.First().Position.X, 3);

				// SafelyUngroupable leaves exactly one group intact, the one whose box is checked
				// below, between the extremes None and All.
				GroupElement kept = Assert.Single(Elements(content, UngroupingSelection.SafelyUngroupable).OfType<GroupElement>());
				AssertBox(250, 250, 270, 270, kept.BoundingBox);

				// Unspecified is not a selectable mode, so the setter refuses it with
				// IllegalArgument.
				var e = Assert.Throws<PdfToolboxException>(() => new ContentExtractor(content).Ungrouping = UngroupingSelection.Unspecified);
				Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
			}
		}

		[Fact]
		public void ImageMaskElementPaintsWithTheFillColourAndAlpha()
		{
			using (Document doc = OpenElements())
			{
				ImageMaskElement mask = Elements(doc.Pages[0].Content).OfType<ImageMaskElement>().Single();

				// The mask's Paint gives the fill colour and the alpha in force where it was
				// painted, here /ca 0.5.
				Paint paint = mask.Paint;
				Assert.Equal(new[] { 0.0, 1, 0 }, paint.Color);
				Assert.Equal(0.5, paint.Transparency.Alpha);
			}
		}

		[Fact]
		public void ImagesAndGroupsReadThroughTheirObjects()
		{
			using (Document doc = OpenElements())
			{
				ContentElement[] elements = Elements(doc.Pages[0].Content);

				Image image = ((ImageElement)elements[5]).Image;
				// Image sizes are integer pixel counts from Geometry.Integer, while the group size
				// below is a real-valued Size.
				Assert.Equal(new Geometry.Integer.Size { Width = 2, Height = 2 }, image.Size);
				Assert.Equal(8, image.BitsPerComponent);
				Assert.Equal(3, image.ColorSpace.ComponentCount);
				Assert.Equal(new Geometry.Integer.Size { Width = 8, Height = 1 }, ((ImageMaskElement)elements[6]).ImageMask.Size);
				Group plain = ((GroupElement)elements[7]).Group, transparent = ((GroupElement)elements[8]).Group;
				Assert.Equal(new Size { Width = 100, Height = 100 }, plain.Size);
				// A group's own Content extracts like a page's and yields the same inner text that
				// ungrouping exposed.
				Assert.Equal("In", TextOf(Elements(plain.Content).OfType<TextElement>().Single()));
				Assert.False(plain.Isolated);
				Assert.True(transparent.Isolated);
				Assert.False(transparent.Knockout);
			}
		}

		[Fact]
		public void CopiedElementsFollowTheTransformSetOnThem()
		{
			using (Document source = OpenElements())
			using (Document target = Document.Create(new MemoryStream(), null, null))
			{
				// Copying alone keeps the element's geometry, and the checks below follow from
				// replacing its Transform.
				var text = (TextElement)ContentElement.Copy(target, Elements(source.Pages[0].Content)[0]);

				// With scale 2 and offset (10, 0), the first glyph at its extracted position (20,
				// 250) moves to (2 * 20 + 10, 2 * 250) = (50, 500), and its width 7.22 doubles to
				// 14.44.
				text.Transform = new AffineTransform { A = 2, D = 2, E = 10, F = 0 };
				Assert.Equal("Hi €", TextOf(text));
				Assert.Equal(50, text.First().Position.X, 3);
				Assert.Equal(500, text.First().Position.Y, 3);
				Assert.Equal(14.44, text.First().Width, 3);
				Assert.Equal(50, text.BoundingBox.Left, 3);
			}
		}

		[Fact]
		public void TextOfAPageCopiedIntoADocumentBeingCreatedExtracts()
		{
			using (Document source = OpenElements())
			using (Document target = Document.Create(new MemoryStream(), null, null))
			{
				// The page is copied into a document that is still being created, and its text
				// extracts without the document being written first.
				Page copy = Page.Copy(target, source.Pages[0], null);
				Assert.Equal(new[] { "Hi €", "Жαβ", "Ä€" }, Elements(copy.Content).OfType<TextElement>().Select(TextOf));
			}
		}

		[Fact]
		public void AppendedElementsShowInAnotherDocumentWithTheirResources()
		{
			byte[] pdf;
			using (Document source = OpenElements())
				pdf = TestPdf.Create(target =>
				{
					Page page = Page.Create(target, new Size { Width = 300, Height = 300 });
					using (var generator = new ContentGenerator(page.Content, false))
					{
						ContentElement[] elements = Elements(source.Pages[0].Content);
						// An element taken straight from another document is refused; it must
						// first be copied into the target, as the loop below does.
						var e = Assert.Throws<PdfToolboxException>(() => generator.AppendContentElement(elements[0]));
						Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
						foreach (ContentElement element in elements)
							generator.AppendContentElement(element is GroupElement g && g.BoundingBox.Left == 100
								? GroupElement.CopyWithoutContent(target, g) : ContentElement.Copy(target, element));
					}
					target.Pages.Add(page);
				});

			using (Document doc = TestPdf.Open(pdf))
			{
				ContentElement[] elements = Elements(doc.Pages[0].Content);
				// All 11 elements survive the round trip, the emptied group included.
				Assert.Equal(11, elements.Length);
				Assert.Equal(new[] { "Hi €", "Жαβ", "Ä€" }, elements.OfType<TextElement>().Select(TextOf));
				Assert.Equal(27.22, elements.OfType<TextElement>().First().ElementAt(1).Position.X, 3);
				AssertBox(200, 100, 240, 130, elements[5].BoundingBox);
				Assert.Equal(new[] { 0.0, 1, 0 }, ((ImageMaskElement)elements[6]).Paint.Color);
				// Fully ungrouped, the page gives 10 elements; the group copied without content
				// has no inner elements to contribute.
				Assert.Equal(10, Elements(doc.Pages[0].Content, UngroupingSelection.All).Length);
			}
		}

		[Fact]
		public void TextWrittenByTheTextGeneratorExtractsBackWithItsWidths()
		{
			double width = 0;
			byte[] pdf = TestPdf.Create(doc =>
			{
				Page page = Page.Create(doc, new Size { Width = 200, Height = 100 });
				// The measured width is captured inside the creation callback so it can be used in
				// the checks after reopening.
				width = ShowText(doc, page, "Grüße");
				doc.Pages.Add(page);
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				Glyph[] glyphs = Elements(doc.Pages[0].Content).OfType<TextElement>().SelectMany(t => t).ToArray();
				Assert.Equal("Grüße", string.Concat(glyphs.Select(g => g.Text)));
				Assert.Equal(10, glyphs[0].Position.X, 3);
				Assert.Equal(width, glyphs.Sum(g => g.Width), 2);
				// The last glyph starts at the run's start plus the total width minus its own
				// width, so the extracted widths tile the run exactly.
				Assert.Equal(glyphs[0].Position.X + width - glyphs[4].Width, glyphs[4].Position.X, 2);
			}
		}

		[Fact]
		public void TextWrittenByTheTextGeneratorExtractsAndCopiesBeforeItsDocumentIsWritten()
		{
			double width = 0;
			byte[] pdf = TestPdf.Create(target =>
			{
				// This source document is never written: extraction and copying happen while it is
				// open, and the using block disposes it at the end of the callback.
				using (Document doc = Document.Create(new MemoryStream(), null, null))
				{
					Page page = Page.Create(doc, new Size { Width = 200, Height = 100 });
					width = ShowText(doc, page, "Hello World");
					var element = (TextElement)Elements(page.Content).Single();
					Assert.Equal("Hello World", TextOf(element));
					Assert.Equal(width, element.Sum(g => g.Width), 2);
					Page copy = Page.Create(target, page.Size);
					using (var content = new ContentGenerator(copy.Content, false))
						content.AppendContentElement(ContentElement.Copy(target, element));
					target.Pages.Add(copy);
				}
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				var copied = (TextElement)Elements(doc.Pages[0].Content).Single();
				Assert.Equal("Hello World", TextOf(copied));
				Assert.Equal(width, copied.Sum(g => g.Width), 2);
			}
		}

		[Fact]
		public void ElementsCopiedOneByOneKeepTheClipsAndGroupBoxesTheyWerePaintedIn()
		{
			// Builds an open square from four points; a fill closes it implicitly, and the same
			// helper supplies the clip path.
			Pdf.Content.Path Square(double low, double high)
			{
				var path = new Pdf.Content.Path();
				using (var generator = new PathGenerator(path))
				{
					generator.MoveTo(new Point { X = low, Y = low });
					generator.LineTo(new Point { X = high, Y = low });
					generator.LineTo(new Point { X = high, Y = high });
					generator.LineTo(new Point { X = low, Y = high });
				}
				return path;
			}
			var size = new Size { Width = 100, Height = 100 };
			byte[] source = TestPdf.Create(doc =>
			{
				Page page = Page.Create(doc, size);
				var blue = new Fill(Paint.Create(doc, ColorSpace.CreateProcessColorSpace(doc, ProcessColorSpaceType.Rgb), new[] { 0.0, 0, 1 }, null));
				// The group is 10 by 10 units but its square reaches 50, so what shows in the
				// 70–80 box depends on the group's bounds clipping the square.
				Group group = Group.Create(doc, new Size { Width = 10, Height = 10 });
				using (var generator = new ContentGenerator(group.Content, false))
					generator.PaintPath(Square(0, 50), blue, null);
				using (var generator = new ContentGenerator(page.Content, false))
				{
					generator.Save();
					// Only the 20–40 part of the page-sized blue square shows, and the Restore
					// afterwards keeps this clip from applying to the group.
					generator.ClipWithPath(Square(20, 40), InsideRule.NonZeroWindingNumber);
					generator.PaintPath(Square(0, 100), blue, null);
					generator.Restore();
					generator.PaintGroup(group, new Rectangle { Left = 70, Bottom = 70, Right = 80, Top = 80 }, null);
				}
				doc.Pages.Add(page);
			});
			byte[] copy;
			using (Document doc = TestPdf.Open(source))
				copy = TestPdf.Create(target =>
				{
					Page page = Page.Create(target, size);
					using (var generator = new ContentGenerator(page.Content, false))
						foreach (ContentElement element in Elements(doc.Pages[0].Content, UngroupingSelection.All))
							generator.AppendContentElement(ContentElement.Copy(target, element));
					target.Pages.Add(page);
				});

			// P5 is the binary greyscale PGM header, and comparing the whole output compares every
			// pixel of the two renderings.
			string rendered = TestPdf.Tool("pdftoppm", source, "-gray", "FILE");
			Assert.StartsWith("P5", rendered);
			Assert.Equal(rendered, TestPdf.Tool("pdftoppm", copy, "-gray", "FILE"));
		}

		[Fact]
		public void NullArgumentsAndClosedDocumentsAreRefused()
		{
			Assert.Throws<ArgumentNullException>(() => new ContentExtractor(null));
			using (Document empty = TestPdf.Open(TestPdf.WithPages(new Size { Width = 10, Height = 10 })))
				Assert.Empty(new ContentExtractor(empty.Pages[0].Content));
			// The source is not in a using block because it is disposed partway through, to test
			// copying from a closed document.
			Document source = OpenElements();
			ContentElement element = Elements(source.Pages[0].Content)[0];
			using (Document target = Document.Create(new MemoryStream(), null, null))
			{
				Assert.Throws<ArgumentNullException>(() => ContentElement.Copy(target, null));
				Assert.Throws<ArgumentNullException>(() => GroupElement.CopyWithoutContent(null, null));
				source.Dispose();
				// The element was extracted before its document was closed, and copying it
				// afterwards is an illegal state.
				var closed = Assert.Throws<PdfToolboxException>(() => ContentElement.Copy(target, element));
				Assert.Equal(ErrorCode.IllegalState, closed.ErrorCode);
			}
		}
	}
}
