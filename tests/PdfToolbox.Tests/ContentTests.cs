/*
 * Exercises the content API end to end: colour spaces, paints, paths, images, image masks, groups,
 * fonts and text. Each test builds objects inside a document that TestPdf.Create writes, then
 * checks the result in one of two ways: it reads properties back, or it inspects text from
 * TestPdf.Qdf and from tools such as pdftotext, pdfimages, qpdf and pdffonts. Most drawing goes
 * through DrawPage onto one 300 by 200 page, and Rectangle, Rgb and AssertError are shared
 * shortcuts. Several assertions compare exact content-stream operator sequences, so any change to
 * how operators are formatted breaks them.
 */
using System;
using System.IO;
using System.Linq;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using Xunit;
using ContentPath = TalvoDor.BraviRen.PdfToolbox.Pdf.Content.Path;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class ContentTests
	{
		/// <summary>
		/// Used by DrawPage; the stamp test relies on its width of 300 when it checks the copied
		/// page's group size.
		/// </summary>
		private static readonly Size PageSize = new Size { Width = 300, Height = 200 };

		/// <summary>xMin, yMin, xMax, yMax (from the top) of a word in the output of pdftotext -bbox.</summary>
		private static double[] WordBox(string words, string word)
		{
			// Lazy groups stop at the next quote, so each group captures one attribute value, and
			// only the first matching word in the output is used.
			var m = System.Text.RegularExpressions.Regex.Match(words, $"xMin=\"(.*?)\" yMin=\"(.*?)\" xMax=\"(.*?)\" yMax=\"(.*?)\">{word}<");
			Assert.True(m.Success, word + " is not on the page");
			// Group 0 is the whole match, so Skip(1) leaves the four coordinates in order;
			// invariant culture keeps the decimal point independent of the machine's locale.
			// pdftotext measures y downward from the top, so a lower line has a larger yMax.
			return m.Groups.Values.Skip(1).Select(g => double.Parse(g.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		}

		/// <summary>Writes a one-page document whose page content <paramref name="draw"/> generates.</summary>
		private static byte[] DrawPage(Action<Document, ContentGenerator> draw)
		{
			return TestPdf.Create(doc =>
			{
				Page page = Page.Create(doc, PageSize);
				// The generator is disposed before the page joins the page list; disposal closes a
				// Save that is still open with Q, as the path test's last assertion shows.
				using (var generator = new ContentGenerator(page.Content, false))
					draw(doc, generator);
				doc.Pages.Add(page);
			});
		}

		private static Paint Rgb(Document doc, params double[] color)
		{
			// Paint.Create checks the component count against the colour space, so Rgb(doc, 1)
			// throws IllegalArgument; a null transparency leaves Paint.Transparency null.
			return Paint.Create(doc, ColorSpace.CreateProcessColorSpace(doc, ProcessColorSpaceType.Rgb), color, null);
		}

		private static ContentPath Rectangle(double left, double bottom, double right, double top)
		{
			// One closed subpath, counter-clockwise from the bottom-left; Rectangle(10, 10, 110,
			// 60) is written as "10 10 m 110 10 l 110 60 l 10 60 l h".
			var path = new ContentPath();
			using (var generator = new PathGenerator(path))
			{
				generator.MoveTo(new Point { X = left, Y = bottom });
				generator.LineTo(new Point { X = right, Y = bottom });
				generator.LineTo(new Point { X = right, Y = top });
				generator.LineTo(new Point { X = left, Y = top });
				generator.CloseSubpath();
			}
			return path;
		}

		private static void AssertError(ErrorCode code, Action action)
		{
			// Assert.Throws requires exactly PdfToolboxException, so a derived exception type
			// would fail these checks.
			Assert.Equal(code, Assert.Throws<PdfToolboxException>(action).ErrorCode);
		}

		[Fact]
		public void ColorSpacesAndPaintsReadBack()
		{
			TestPdf.Create(doc =>
			{
				ColorSpace cmyk = ColorSpace.CreateProcessColorSpace(doc, ProcessColorSpaceType.Cmyk);
				Assert.IsType<DeviceCmykColorSpace>(cmyk);
				Assert.Equal(4, cmyk.ComponentCount);

				var transparency = new Transparency(0.5) { BlendMode = BlendMode.Multiply };
				// The colour array and the transparency's alpha and blend mode must all read back
				// unchanged from the paint.
				Paint paint = Paint.Create(doc, cmyk, new[] { 0, 0.25, 0.5, 1.0 }, transparency);
				Assert.Equal(cmyk, paint.ColorSpace);
				Assert.Equal(new[] { 0, 0.25, 0.5, 1.0 }, paint.Color);
				Assert.Equal(0.5, paint.Transparency.Alpha);
				Assert.Equal(BlendMode.Multiply, paint.Transparency.BlendMode);
				Assert.Null(Rgb(doc, 1, 0, 0).Transparency);

				IccBasedColorSpace icc;
				using (Stream profile = File.OpenRead(TestPdf.DataPath("content_rgb.icc")))
					icc = IccBasedColorSpace.Create(doc, profile);
				Assert.Equal(3, icc.ComponentCount);
				// Colour spaces are copied into a second, independent document: the ICC space
				// keeps its three components and device CMYK stays a device space.
				TestPdf.Create(other =>
				{
					Assert.Equal(3, IccBasedColorSpace.Copy(other, icc).ComponentCount);
					Assert.IsType<DeviceCmykColorSpace>(ColorSpace.Copy(other, cmyk));
				});
			});
		}

		[Fact]
		public void OutputIntentIsWrittenAndReadBack()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				// A new document has no output intent; the one set here must survive saving, and
				// assigning null on the reopened document removes it.
				Assert.Null(doc.OutputIntent);
				using (Stream profile = File.OpenRead(TestPdf.DataPath("content_rgb.icc")))
					doc.OutputIntent = IccBasedColorSpace.Create(doc, profile);
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				Assert.Equal(3, doc.OutputIntent.ComponentCount);
				doc.OutputIntent = null;
				Assert.Null(doc.OutputIntent);
			}
		}

		[Fact]
		public void ColorInputIsChecked()
		{
			TestPdf.Create(doc =>
			{
				ColorSpace rgb = ColorSpace.CreateProcessColorSpace(doc, ProcessColorSpaceType.Rgb);
				// One component for a three-component RGB space is a count mismatch, and 200 zero
				// bytes are not a usable ICC profile.
				AssertError(ErrorCode.IllegalArgument, () => Paint.Create(doc, rgb, new[] { 1.0 }, null));
				AssertError(ErrorCode.IllegalArgument, () => IccBasedColorSpace.Create(doc, new MemoryStream(new byte[200])));
				// A colour space belongs to the document that created it, so using it for another
				// document's paint or output intent is refused.
				TestPdf.Create(other => AssertError(ErrorCode.IllegalArgument,
					() => Paint.Create(other, rgb, new[] { 1.0, 0, 0 }, null)));
				using (Stream profile = File.OpenRead(TestPdf.DataPath("content_rgb.icc")))
				{
					IccBasedColorSpace icc = IccBasedColorSpace.Create(doc, profile);
					TestPdf.Create(other => AssertError(ErrorCode.IllegalArgument, () => other.OutputIntent = icc));
				}
			});
		}

		[Fact]
		public void PathsAreFilledStrokedAndClippedOnThePage()
		{
			ContentPath path = Rectangle(10, 10, 110, 60);
			using (var generator = new PathGenerator(path))
			{
				generator.MoveTo(new Point { X = 20, Y = 20 });
				generator.LineTo(new Point { X = 40, Y = 40 });
			}
			// The second MoveTo starts a new subpath, so the path holds two: the closed rectangle
			// and the open diagonal.
			Assert.Equal(2, path.Count());

			byte[] pdf = DrawPage((doc, generator) =>
			{
				generator.Save();
				// A = D = 1 with E = 5, F = 7 is a pure translation by (5, 7), written as "1 0 0 1
				// 5 7 cm".
				generator.Transform(new AffineTransform { A = 1, D = 1, E = 5, F = 7 });
				// Even-odd clipping is written as W* followed by n, which ends the path without
				// painting it.
				generator.ClipWithPath(Rectangle(0, 0, 150, 100), InsideRule.EvenOdd);
				var fill = new Fill(Rgb(doc, 1, 0, 0)) { InsideRule = InsideRule.EvenOdd };
				generator.PaintPath(path, fill, new Stroke(Rgb(doc, 0, 0, 1), 2.5));
				generator.Restore();
				generator.PaintPath(path, null, new Stroke(Paint.Create(doc, ColorSpace.CreateProcessColorSpace(doc, ProcessColorSpaceType.Gray),
					new[] { 0.5 }, new Transparency(0.25)), 1));
				generator.Save();
			});

			string qdf = TestPdf.Qdf(pdf);
			Assert.Contains("1 0 0 1 5 7 cm\n0 0 m\n150 0 l\n150 100 l\n0 100 l\nh\nW* n\n", qdf);
			// Fill plus stroke with the even-odd rule is one B* operation; the first Q closes the
			// state PaintPath opens around its colour and width settings, the second is the
			// Restore matching Save.
			Assert.Contains("1 0 0 rg\n0 0 1 RG\n2.5 w\n10 10 m\n110 10 l\n110 60 l\n10 60 l\nh\n20 20 m\n40 40 l\nB*\nQ\nQ\n", qdf);
			// The gray stroke's 0.25 alpha needs an ExtGState, named /GS1, carrying stroking alpha
			// /CA 0.25; gray level 0.5 is set with G.
			Assert.Contains("/GS1 gs\n0.5 G\n1 w\n", qdf);
			Assert.Contains("/CA 0.25", qdf);
			// The final Save is left open, so disposal balances it: q followed directly by Q
			// before the stream ends.
			Assert.Contains("S\nQ\nq\nQ\nendstream", qdf);
		}

		[Fact]
		public void GeneratorRulesAreChecked()
		{
			DrawPage((doc, generator) =>
			{
				// Restore without a matching Save is a state error, not an argument error.
				AssertError(ErrorCode.IllegalState, generator.Restore);
				AssertError(ErrorCode.IllegalArgument, () => generator.PaintPath(new ContentPath(), new Fill(Rgb(doc, 0, 0, 0)), null));
				// 7 is not one of the InsideRule values.
				AssertError(ErrorCode.IllegalArgument, () => generator.ClipWithPath(Rectangle(0, 0, 1, 1), (InsideRule)7));
				TestPdf.Create(other => AssertError(ErrorCode.IllegalArgument,
					() => generator.PaintPath(Rectangle(0, 0, 1, 1), new Fill(Rgb(other, 0, 0, 0)), null)));
				// A group's content cannot paint that same group.
				Group group = Group.Create(doc, new Size { Width = 10, Height = 10 });
				using (var inner = new ContentGenerator(group.Content, false))
					AssertError(ErrorCode.IllegalArgument, () => inner.PaintGroup(group, null, null));
			});
		}

		[Fact]
		public void ImagesAndImageMasksArePlacedOnThePage()
		{
			byte[] pdf = DrawPage((doc, generator) =>
			{
				Image jpeg, png;
				ImageMask mask;
				using (Stream s = File.OpenRead(TestPdf.DataPath("content_red.jpg")))
					jpeg = Image.Create(doc, s);
				using (Stream s = File.OpenRead(TestPdf.DataPath("content_alpha.png")))
					png = Image.Create(doc, s);
				using (Stream s = File.OpenRead(TestPdf.DataPath("content_mask.png")))
					mask = ImageMask.Create(doc, s);
				using (Stream s = File.OpenRead(TestPdf.DataPath("content_mask.png")))
				{
					Image oneBit = Image.Create(doc, s);
					// A 1-bit gray PNG loaded as an ordinary image keeps its bit depth and becomes
					// a DeviceGray image, not a mask.
					Assert.Equal(1, oneBit.BitsPerComponent);
					Assert.IsType<DeviceGrayColorSpace>(oneBit.ColorSpace);
				}
				Assert.Equal(6, jpeg.Size.Width);
				Assert.Equal(4, jpeg.Size.Height);
				Assert.Equal(8, jpeg.BitsPerComponent);
				Assert.IsType<DeviceRgbColorSpace>(jpeg.ColorSpace);
				Assert.Equal(3, png.Size.Width);
				Assert.IsType<DeviceRgbColorSpace>(png.ColorSpace);
				Assert.Equal(10, mask.Size.Width);
				Assert.Equal(2, mask.Size.Height);

				generator.PaintImage(jpeg, new Rectangle { Left = 10, Bottom = 10, Right = 70, Top = 50 });
				generator.PaintImage(png, new Rectangle { Left = 100, Bottom = 10, Right = 130, Top = 30 });
				generator.PaintImageMask(mask, new Rectangle { Left = 150, Bottom = 10, Right = 250, Top = 30 }, Rgb(doc, 0, 0, 1));
			});

			// pdfimages -list prints two header lines, and the third column of each remaining row
			// is the type: the PNG with alpha yields an image plus an smask, and the mask a
			// stencil.
			string[] rows = TestPdf.Tool("pdfimages", pdf, "-list", "FILE").Split('\n').Skip(2).Where(l => l.Length > 0).ToArray();
			Assert.Equal(new[] { "image", "image", "smask", "stencil" }, rows.Select(r => r.Split(' ', StringSplitOptions.RemoveEmptyEntries)[2]));
			Assert.Contains("jpeg", rows[0]);
			// The image's unit square is scaled to the 60 by 40 rectangle (70 − 10, 50 − 10) and
			// moved to (10, 10).
			Assert.Contains("60 0 0 40 10 10 cm", TestPdf.Qdf(pdf));
		}

		/// <summary>A PNG chunk: length, type, data and CRC.</summary>
		private static byte[] PngChunk(string type, params byte[] data)
		{
			// The CRC covers the chunk type and data but not the length.
			byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
			}
			// The final CRC is inverted, and both length and CRC are reversed into PNG's
			// big-endian byte order.
			return BitConverter.GetBytes(data.Length).Reverse().Concat(body).Concat(BitConverter.GetBytes(~crc).Reverse()).ToArray();
		}

		[Fact]
		public void PaletteImageMaskIsTheSameAsTheGrayOne()
		{
			// content_mask.png (1-bit gray) made a 1-bit palette PNG: colour type 3 and a black and white palette.
			byte[] gray = File.ReadAllBytes(TestPdf.DataPath("content_mask.png"));
			// After the 8-byte signature come IHDR's 4-byte length and 4-byte type, so its 13 data
			// bytes start at offset 16; byte 9 of that data is the colour type.
			byte[] header = gray.Skip(16).Take(13).ToArray();
			header[9] = 3;
			// Skip(33) drops signature 8 + length 4 + type 4 + data 13 + CRC 4, so the original
			// IHDR is replaced and every later chunk is kept.
			byte[] palette = gray.Take(8).Concat(PngChunk("IHDR", header)).Concat(PngChunk("PLTE", 0, 0, 0, 255, 255, 255))
				.Concat(gray.Skip(33)).ToArray();
			byte[] pdf = DrawPage((doc, generator) =>
			{
				foreach (byte[] png in new[] { gray, palette })
					generator.PaintImageMask(ImageMask.Create(doc, new MemoryStream(png)),
						new Rectangle { Left = 10, Bottom = 10, Right = 110, Top = 30 }, Rgb(doc, 0, 0, 1));
			});

			string json = TestPdf.Tool("qpdf", pdf, "--json", "--json-key=qpdf", "--json-stream-data=inline", "FILE");
			// Index 1 of the "qpdf" array holds the objects; only streams whose dictionary has
			// /ImageMask are kept, and their inline data is compared.
			string[] masks = System.Text.Json.JsonDocument.Parse(json).RootElement.GetProperty("qpdf")[1].EnumerateObject()
				.Where(o => o.Value.TryGetProperty("stream", out var s) && s.GetProperty("dict").TryGetProperty("/ImageMask", out _))
				.Select(o => o.Value.GetProperty("stream").GetProperty("data").GetString()).ToArray();
			Assert.Equal(2, masks.Length);
			// Both masks must carry identical stream data, so palette entries black and white must
			// map like gray 0 and 1.
			Assert.Equal(masks[0], masks[1]);
		}

		[Fact]
		public void UnsuitableImagesAreRefused()
		{
			TestPdf.Create(doc =>
			{
				// Only the GIF signature is given; an unsupported format is reported as
				// Unsupported, not as Corrupt.
				AssertError(ErrorCode.Unsupported, () => Image.Create(doc, new MemoryStream(System.Text.Encoding.ASCII.GetBytes("GIF89a..."))));
				using (Stream s = File.OpenRead(TestPdf.DataPath("content_alpha.png")))
					AssertError(ErrorCode.IllegalArgument, () => ImageMask.Create(doc, s));
				using (Stream s = File.OpenRead(TestPdf.DataPath("content_red.jpg")))
					AssertError(ErrorCode.IllegalArgument, () => ImageMask.Create(doc, s));
				byte[] png = File.ReadAllBytes(TestPdf.DataPath("content_alpha.png"));
				// The first 40 bytes end partway through the PNG, which is reported as Corrupt.
				AssertError(ErrorCode.Corrupt, () => Image.Create(doc, new MemoryStream(png.Take(40).ToArray())));
			});
		}

		[Fact]
		public void GroupsAreDrawnAndStampedOntoPages()
		{
			byte[] source = TestPdf.Create(doc =>
			{
				Page page = Page.Create(doc, PageSize);
				Font font = Font.CreateFromSystem(doc, "DejaVu Sans", null, false);
				Text text = Text.Create(doc);
				using (var t = new TextGenerator(text, font, 10, new Point { X = 20, Y = 150 }))
					t.Show("Stamped");
				using (var generator = new ContentGenerator(page.Content, false))
					generator.PaintText(text);
				doc.Pages.Add(page);
			});

			byte[] pdf = DrawPage((doc, generator) =>
				{
					Group group = Group.Create(doc, new Size { Width = 100, Height = 50 });
					using (var inner = new ContentGenerator(group.Content, false))
						inner.PaintPath(Rectangle(0, 0, 100, 50), new Fill(Rgb(doc, 0, 1, 0)), null);
					// Groups start non-isolated; isolation appears in the output as /I true.
					Assert.False(group.Isolated);
					group.Isolated = true;
					group.Knockout = true;
					Assert.True(group.Isolated && group.Knockout);
					// The 100 by 50 group is painted into a 50 by 25 rectangle, so it is scaled by
					// 0.5 each way with no offset: "0.5 0 0 0.5 0 0 cm".
					generator.PaintGroup(group, new Rectangle { Left = 0, Bottom = 0, Right = 50, Top = 25 }, new Transparency(0.5));

					Group stamp;
					using (Document src = TestPdf.Open(source))
						stamp = Group.CopyFromPage(doc, src.Pages[0], null);
					Assert.Equal(300, stamp.Size.Width);
					generator.PaintGroup(stamp, new Rectangle { Left = 150, Bottom = 100, Right = 300, Top = 200 }, null);
				});

			string qdf = TestPdf.Qdf(pdf);
			Assert.Contains("/I true", qdf);
			Assert.Contains("0.5 0 0 0.5 0 0 cm\n/X1 Do", qdf);
			// The stamp is scaled by 150/300 = 0.5 and moved to (150, 100), so the word drawn at x
			// = 20 lands at 150 + 20 × 0.5 = 160.
			Assert.Equal(160, WordBox(TestPdf.Tool("pdftotext", pdf, "-bbox", "FILE", "-"), "Stamped")[0], 3);
		}

		[Fact]
		public void FontsGiveTheirMetrics()
		{
			TestPdf.Create(doc =>
			{
				Font sans = Font.CreateFromSystem(doc, "DejaVu Sans", "Book", true);
				Assert.Equal("DejaVuSans", sans.BaseFont);
				Assert.Equal(FontWeight.Normal, sans.Weight);
				Assert.Equal(0, sans.ItalicAngle);
				// Metrics are fractions of the font size; ascent 1901/2048 is about 0.928.
				Assert.Equal(1901.0 / 2048, sans.Ascent, 3);
				Assert.Equal(-483.0 / 2048, sans.Descent, 3);
				Assert.Equal(1493.0 / 2048, sans.CapHeight, 3);
				// For this font the leading equals ascent minus descent: 1901 + 483 = 2384.
				Assert.Equal(2384.0 / 2048, sans.Leading.Value, 3);
				Assert.Equal(1401.0 / 2048, sans.GetCharacterWidth('A'), 6);

				using (Stream file = File.OpenRead("/usr/share/fonts/truetype/dejavu/DejaVuSans-BoldOblique.ttf"))
				{
					Font bold = Font.Create(doc, file, false);
					Assert.Equal(FontWeight.Bold, bold.Weight);
					Assert.True(bold.ItalicAngle < 0);
				}
				// An unknown family still yields a font with a BaseFont rather than an error.
				Assert.NotNull(Font.CreateFromSystem(doc, "No Such Family", null, false).BaseFont);
				AssertError(ErrorCode.IllegalArgument, () => Font.Create(doc, new MemoryStream(new byte[100]), true));
				// A code point the font has no glyph for is refused.
				AssertError(ErrorCode.IllegalArgument, () => sans.GetCharacterWidth(0x10FFFD));
			});
		}

		[Fact]
		public void TextIsWrittenWhereAskedAndExtractable()
		{
			double width = 0;
			byte[] pdf = DrawPage((doc, generator) =>
			{
				Font font = Font.CreateFromSystem(doc, "DejaVu Sans", null, true);
				Text text = Text.Create(doc);
				using (var t = new TextGenerator(text, font, 12, new Point { X = 50, Y = 150 }))
				{
					t.Fill = Rgb(doc, 0, 0, 1);
					t.Stroke = new Stroke(Rgb(doc, 1, 0, 0), 0.5);
					// Measured at the same size 12 as shown, so width is the advance of "Hello"
					// and must match its box width.
					width = t.GetWidth("Hello");
					t.ShowLine("Hello");
					// ShowLine has already advanced, so the step from Hello to Second uses the
					// font's own leading, 12 × 2384/2048 ≈ 13.97; the 30 applies only from here
					// on.
					t.Leading = 30;
					t.ShowLine("Second line");
					// MoveTo is absolute: from y 150 to 20 is 130, the yMax difference asserted
					// for Moved.
					t.MoveTo(new Point { X = 200, Y = 20 });
					t.Show("Moved");
				}
				generator.PaintText(text);
				Text clip = Text.Create(doc);
				// The start point is null, and text used only for clipping is written with render
				// mode 7 ("7 Tr"); pdftotext still extracts it.
				using (var t = new TextGenerator(clip, font, 40, null))
					t.Show("Clip");
				generator.ClipWithText(clip);
			});

			string words = TestPdf.Tool("pdftotext", pdf, "-bbox", "FILE", "-");
			double[] hello = WordBox(words, "Hello"), second = WordBox(words, "Second"), moved = WordBox(words, "Moved");
			Assert.Equal(50, hello[0], 3);
			Assert.Equal(50 + width, hello[2], 3);
			Assert.Equal(50, second[0], 3);
			Assert.Equal(12 * 2384.0 / 2048, second[3] - hello[3], 3);
			Assert.Equal(200, moved[0], 3);
			Assert.Equal(130, moved[3] - hello[3], 3);
			Assert.Contains("Clip", words);
			Assert.Contains("7 Tr", TestPdf.Qdf(pdf));
			Assert.Contains("DejaVuSans", TestPdf.Tool("pdffonts", pdf, "FILE"));
		}

		[Fact]
		public void TextMeasuresWithSpacingAndScaling()
		{
			TestPdf.Create(doc =>
			{
				Font font = Font.CreateFromSystem(doc, "DejaVu Sans", null, false);
				double a = font.GetCharacterWidth('a') * 10, space = font.GetCharacterWidth(' ') * 10;
				using (var t = new TextGenerator(Text.Create(doc), font, 10, null))
				{
					// The width is the sum of advances at size 10: a + space + a.
					Assert.Equal(2 * a + space, t.GetWidth("a a"), 6);
					t.CharacterSpacing = 1;
					t.WordSpacing = 2;
					// Character spacing is added after each of the 3 characters (+3), and word
					// spacing after the single space (+2).
					Assert.Equal(2 * a + space + 3 + 2, t.GetWidth("a a"), 6);
					t.HorizontalScaling = 0.5;
					// Horizontal scaling multiplies the whole width, spacing included.
					Assert.Equal((2 * a + space + 3 + 2) / 2, t.GetWidth("a a"), 6);
					AssertError(ErrorCode.IllegalArgument, () => t.FontSize = 0);
					AssertError(ErrorCode.IllegalArgument, () => t.Show("\U0010FFFD"));
				}
			});
		}

		[Fact]
		public void TextWithAnOpenGeneratorCannotBePainted()
		{
			DrawPage((doc, generator) =>
			{
				Text text = Text.Create(doc);
				using (new TextGenerator(text, Font.CreateFromSystem(doc, "DejaVu Sans", null, false), 10, null))
					AssertError(ErrorCode.IllegalState, () => generator.PaintText(text));
			});
		}
	}
}
