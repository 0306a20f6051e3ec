/*
 * Tests links, destinations, the outline and viewer settings. Most tests build a document with
 * TestPdf.Create, reopen the written bytes with TestPdf.Open and read the results back through the
 * object model. Details the model does not return, such as a link's border or its action
 * dictionary, are read from qpdf's JSON output through QpdfObjects and Links. Fixtures come from
 * nav_sample.pdf (Sample) or from pages made by AddPage. Copy tests keep the source document open
 * until the copy into the other document is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Content;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Navigation;
using Xunit;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class NavigationTests
	{
		/// <summary>
		/// Size of every page that AddPage makes; Box and the quadrilaterals below lie inside it.
		/// </summary>
		static readonly Size A6 = new Size { Width = 300, Height = 400 };
		/// <summary>
		/// Shared link and destination rectangle, 100 wide and 40 high; several read-back
		/// assertions compare against it, so changing it changes those expectations too.
		/// </summary>
		static readonly Rectangle Box = new Rectangle { Left = 10, Bottom = 20, Right = 110, Top = 60 };

		/// <summary>
		/// The caller owns the returned document and must dispose it; no password is passed.
		/// </summary>
		static Document Sample()
		{
			return Document.Open(File.OpenRead(TestPdf.DataPath("nav_sample.pdf")), null);
		}

		/// <summary>
		/// Page.Create alone does not place the page; adding it to doc.Pages does, so pages are
		/// indexed in the order of the calls.
		/// </summary>
		static Page AddPage(Document doc)
		{
			Page page = Page.Create(doc, A6);
			doc.Pages.Add(page);
			return page;
		}

		/// <summary>
		/// Takes every eight numbers as one quadrilateral's P1 to P4 x,y pairs; Quads(1, 1, 9, 1,
		/// 9, 9, 1, 9) gives one square with corners (1,1), (9,1), (9,9), (1,9). A length that is
		/// not a multiple of eight throws IndexOutOfRangeException on the last group.
		/// </summary>
		static QuadrilateralList Quads(params double[] v)
		{
			var list = new QuadrilateralList();
			for (int i = 0; i < v.Length; i += 8)
				list.Add(new Quadrilateral
				{
					P1 = new Point { X = v[i], Y = v[i + 1] }, P2 = new Point { X = v[i + 2], Y = v[i + 3] },
					P3 = new Point { X = v[i + 4], Y = v[i + 5] }, P4 = new Point { X = v[i + 6], Y = v[i + 7] },
				});
			return list;
		}

		/// <summary>The values of the written file's objects other than streams, as qpdf shows them in its JSON.</summary>
		static List<JsonElement> QpdfObjects(byte[] pdf)
		{
			// Tool writes the bytes to a temporary file, which replaces FILE, and returns qpdf's
			// JSON version 2 output, limited to the qpdf key.
			string json = TestPdf.Tool("qpdf", pdf, "--json=2", "--json-key=qpdf", "FILE");
			// The second element of the qpdf array maps each object key to that object.
			var objects = JsonDocument.Parse(json).RootElement.GetProperty("qpdf")[1];
			// Keeps only entries keyed obj: that carry a plain value, so streams are left out;
			// Clone makes each element independent of the parsed JsonDocument.
			return objects.EnumerateObject().Where(o => o.Name.StartsWith("obj:") && o.Value.TryGetProperty("value", out _))
				.Select(o => o.Value.GetProperty("value").Clone()).ToList();
		}

		static IEnumerable<JsonElement> Links(List<JsonElement> objects)
		{
			// The ValueKind check comes first because TryGetProperty throws on arrays and other
			// non-object values; qpdf writes PDF names with their leading slash, so the comparison
			// includes it.
			return objects.Where(o => o.ValueKind == JsonValueKind.Object && o.TryGetProperty("/Subtype", out var s) && s.GetString() == "/Link");
		}

		/// <summary>
		/// Expects the fixture's first page to hold an internal link followed by a web link, with
		/// the flags, areas and targets asserted below.
		/// </summary>
		[Fact]
		public void LinksOfAnExistingPageReadAsTheirKinds()
		{
			using (Document doc = Sample())
			{
				LinkList links = doc.Pages[0].Links;
				Assert.Equal(2, links.Count);
				Assert.Equal(new[] { typeof(InternalLink), typeof(WebLink) }, links.Select(l => l.GetType()));
				// IndexOf must find the element that the indexer returns.
				Assert.Equal(1, links.IndexOf(links[1]));

				var internalLink = (InternalLink)links[0];
				Assert.True(internalLink.Hidden);
				Assert.True(internalLink.NoPrint);
				QuadrilateralList area = internalLink.ActiveArea;
				Assert.Equal(2, area.Count);
				Assert.Equal(new Point { X = 60, Y = 20 }, area[1].P4);
				// The link's destination is a name, and Target resolves it to a fit-rectangle
				// destination on the second page.
				var named = Assert.IsType<NamedDestination>(internalLink.Destination);
				var target = Assert.IsType<FitRectangleDestination>(named.Target);
				Assert.Equal(new Rectangle { Left = 10, Bottom = 20, Right = 110, Top = 220 }, target.Rectangle);
				Assert.Equal(doc.Pages[1], target.Page);

				var web = (WebLink)links[1];
				Assert.Equal("https://example.org/a", web.Uri);
				Assert.False(web.Hidden);
				Assert.False(web.NoPrint);
				// The expected bounding box has Left below Right and Bottom below Top.
				Rectangle normalized = new Rectangle { Left = 150, Bottom = 300, Right = 200, Top = 350 };
				Assert.Equal(normalized, web.BoundingBox);
				Assert.Equal(1, web.ActiveArea.Count);
				Assert.Equal(new Point { X = 150, Y = 300 }, web.ActiveArea[0].P1);
			}
		}

		/// <summary>
		/// Creates one link of each creation kind on the first page, reopens the file, and checks
		/// the border in the raw qpdf objects.
		/// </summary>
		[Fact]
		public void CreatedLinksAreWrittenWithTheirActionsAndBorder()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				Page first = AddPage(doc), second = AddPage(doc);
				var web = WebLink.Create(doc, Box, "https://example.org/old");
				// Setting Uri replaces the value passed to Create; only the new one is expected
				// after writing.
				web.Uri = "https://example.org/new";
				Paint red = Paint.Create(doc, ColorSpace.CreateProcessColorSpace(doc, ProcessColorSpaceType.Rgb), new[] { 1.0, 0, 0 }, null);
				web.BorderStyle = new Stroke(red, 2);
				first.Links.Add(web);
				// The two quadrilaterals span x 0 to 50, y 0 to 10 and x 0 to 30, y 20 to 40;
				// their union, 0,0 to 50,40, is the bounding box asserted after reading back.
				first.Links.Add(WebLink.CreateFromQuadrilaterals(doc, Quads(0, 0, 50, 0, 50, 10, 0, 10, 0, 20, 30, 20, 30, 40, 0, 40), "mailto:a@example.org"));
				first.Links.Add(InternalLink.Create(doc, Box, FitPageDestination.Create(doc, second, false)));
				first.Links.Add(InternalLink.CreateFromQuadrilaterals(doc, Quads(1, 1, 9, 1, 9, 9, 1, 9), FitPageDestination.Create(doc, first, true)));
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				LinkList links = doc.Pages[0].Links;
				Assert.Equal("https://example.org/new", ((WebLink)links[0]).Uri);
				Assert.Equal(Box, links[0].BoundingBox);
				var fromQuads = (WebLink)links[1];
				Assert.Equal("mailto:a@example.org", fromQuads.Uri);
				Assert.Equal(new Rectangle { Left = 0, Bottom = 0, Right = 50, Top = 40 }, fromQuads.BoundingBox);
				Assert.Equal(2, fromQuads.ActiveArea.Count);
				var toSecond = (FitPageDestination)((InternalLink)links[2]).Destination;
				Assert.Equal(doc.Pages[1], toSecond.Page);
				Assert.False(toSecond.FitActualContent);
				Assert.True(((FitPageDestination)((InternalLink)links[3]).Destination).FitActualContent);
			}
			// Single requires exactly one of the four links to carry /BS; only the web link was
			// given a border style.
			JsonElement border = Links(QpdfObjects(pdf)).Single(l => l.TryGetProperty("/BS", out _));
			// /W holds the stroke width 2, and /C holds the red paint's three colour components.
			Assert.Equal(2, border.GetProperty("/BS").GetProperty("/W").GetDouble());
			Assert.Equal(new[] { 1.0, 0, 0 }, border.GetProperty("/C").EnumerateArray().Select(c => c.GetDouble()));
		}

		[Fact]
		public void EmbeddedPdfLinkOpensARegisteredEmbeddedFileAlsoWhenCopied()
		{
			// Filled inside the callback, because the link must be copied while its own document
			// is still open.
			byte[] copied = null;
			byte[] pdf = TestPdf.Create(doc =>
			{
				Page page = AddPage(doc);
				FileReference file = FileReference.Create(doc, new MemoryStream(TestPdf.WithPages(A6)), "inner.pdf", "application/pdf", null, null);
				var link = EmbeddedPdfLink.Create(doc, Box, file);
				// NewWindow is nullable and starts unset; a link created without setting it still
				// reads null after writing.
				Assert.Null(link.NewWindow);
				link.NewWindow = true;
				page.Links.Add(link);
				page.Links.Add(EmbeddedPdfLink.CreateFromQuadrilaterals(doc, Quads(0, 0, 5, 0, 5, 5, 0, 5), file));
				// A nested Create writes a second document that holds only a copy of the first
				// link.
				copied = TestPdf.Create(other => AddPage(other).Links.Add(Link.Copy(other, link)));
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				LinkList links = doc.Pages[0].Links;
				Assert.True(((EmbeddedPdfLink)links[0]).NewWindow);
				Assert.Null(Assert.IsType<EmbeddedPdfLink>(links[1]).NewWindow);
			}
			using (Document doc = TestPdf.Open(copied))
				Assert.True(((EmbeddedPdfLink)doc.Pages[0].Links[0]).NewWindow);
			// The original and the copy must both write the same embedded-goto action and register
			// the file under the same name.
			foreach (byte[] written in new[] { pdf, copied })
			{
				List<JsonElement> objects = QpdfObjects(written);
				foreach (JsonElement action in Links(objects).Select(l => l.GetProperty("/A")))
				{
					Assert.Equal("/GoToE", action.GetProperty("/S").GetString());
					Assert.Equal("/C", action.GetProperty("/T").GetProperty("/R").GetString());
					// The name asserted here is the one also expected in the name tree below.
					Assert.Equal("u:inner.pdf", action.GetProperty("/T").GetProperty("/N").GetString());
				}
				// The file is registered once in the EmbeddedFiles name tree.
				Assert.Single(objects.Where(o => o.ValueKind == JsonValueKind.Object && o.TryGetProperty("/Names", out var names) &&
					names.ValueKind == JsonValueKind.Array).SelectMany(o => o.GetProperty("/Names").EnumerateArray()),
					n => n.ValueKind == JsonValueKind.String && n.GetString() == "u:inner.pdf");
			}
		}

		/// <summary>
		/// Copies both links of the sample's first page into a new document and checks that their
		/// kinds, web address, named destination and areas survive.
		/// </summary>
		[Fact]
		public void CopiedLinksKeepTheirTargetsInTheOtherDocument()
		{
			byte[] pdf;
			using (Document source = Sample())
				pdf = TestPdf.Create(doc =>
				{
					Page page = AddPage(doc);
					foreach (Link link in source.Pages[0].Links)
						page.Links.Add(Link.Copy(doc, link));
				});

			using (Document doc = TestPdf.Open(pdf))
			{
				LinkList links = doc.Pages[0].Links;
				Assert.Equal("https://example.org/a", ((WebLink)links[1]).Uri);
				// The copy keeps the named destination instead of resolving it.
				Assert.IsType<NamedDestination>(((InternalLink)links[0]).Destination);
				Assert.Equal(2, links[0].ActiveArea.Count);
			}
		}

		// Two pages; a link on the first leads to the second.
		static byte[] LinkToSecondPage()
		{
			// Used by the two copy tests below, which reopen the written file as their source.
			return TestPdf.Create(doc =>
			{
				Page first = AddPage(doc), second = AddPage(doc);
				first.Links.Add(InternalLink.Create(doc, Box, FitPageDestination.Create(doc, second, false)));
			});
		}

		/// <summary>
		/// All pages are copied in order, and the link is checked before the target document is
		/// written or disposed.
		/// </summary>
		[Fact]
		public void LinkOfACopiedPageLeadsToTheCopiedTargetBeforeWriting()
		{
			using (Document source = TestPdf.Open(LinkToSecondPage()))
			using (Document doc = Document.Create(new MemoryStream(), null, null))
			{
				foreach (Page page in source.Pages)
					doc.Pages.Add(Page.Copy(doc, page, null));
				var dest = (FitPageDestination)((InternalLink)doc.Pages[0].Links[0]).Destination;
				Assert.Equal(doc.Pages[1], dest.Page);
			}
		}

		[Fact]
		public void CopiedInternalLinkLeadsToTheCopyOfItsPage()
		{
			// Only the second page and then the link are copied; the link is expected to point at
			// that page's copy.
			using (Document source = TestPdf.Open(LinkToSecondPage()))
			using (Document doc = Document.Create(new MemoryStream(), null, null))
			{
				doc.Pages.Add(Page.Copy(doc, source.Pages[1], null));
				var link = (InternalLink)Link.Copy(doc, source.Pages[0].Links[0]);
				Assert.Equal(doc.Pages[0], ((FitPageDestination)link.Destination).Page);
			}
		}

		[Fact]
		public void FitDestinationsAndOpenDestinationReadBackAfterWriting()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				Page first = AddPage(doc), second = AddPage(doc);
				// A new document has no open destination until one is set.
				Assert.Null(doc.OpenDestination);
				first.Links.Add(InternalLink.Create(doc, Box, FitWidthDestination.Create(doc, second, true)));
				first.Links.Add(InternalLink.Create(doc, Box, FitHeightDestination.Create(doc, first, false)));
				var rectangle = FitRectangleDestination.Create(doc, second, Box);
				doc.OpenDestination = rectangle;
				// For an explicit destination, Target yields a destination with the same
				// rectangle.
				Assert.Equal(Box, ((FitRectangleDestination)rectangle.Target).Rectangle);
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				LinkList links = doc.Pages[0].Links;
				var width = Assert.IsType<FitWidthDestination>(((InternalLink)links[0]).Destination);
				Assert.True(width.FitActualContent);
				Assert.Equal(doc.Pages[1], width.Page);
				var height = Assert.IsType<FitHeightDestination>(((InternalLink)links[1]).Destination);
				Assert.False(height.FitActualContent);
				Assert.Equal(doc.Pages[0], height.Target.Page);
				var open = Assert.IsType<FitRectangleDestination>(doc.OpenDestination);
				Assert.Equal(Box, open.Rectangle);
				Assert.Equal(doc.Pages[1], open.Page);
				// Assigning null clears the open destination.
				doc.OpenDestination = null;
				Assert.Null(doc.OpenDestination);
			}
		}

		[Fact]
		public void OutlineReadsNestedItemsAndResolvesNamedDestinations()
		{
			using (Document doc = Sample())
			{
				OutlineItemList outline = doc.Outline;
				// Top-level titles come back in document order.
				Assert.Equal(new[] { "Chapter 1", "Kapitel 2" }, outline.Select(i => i.Title));
				Assert.Equal(doc.Pages[0], Assert.IsType<FitPageDestination>(outline[0].Destination).Page);
				Assert.IsType<LocationZoomDestination>(outline[1].Destination);
				// An item without children gives an empty list, not null.
				Assert.Empty(outline[1].Children);

				OutlineItemList sections = outline[0].Children;
				Assert.Equal(new[] { "Section 1.1", "Section 1.2" }, sections.Select(i => i.Title));
				Assert.IsType<FitRectangleDestination>(sections[0].Destination.Target);
				// The second section's named destination resolves to a fit-width destination on
				// the second page.
				var old = Assert.IsType<FitWidthDestination>(sections[1].Destination.Target);
				Assert.Equal(doc.Pages[1], old.Page);

				// A named open destination is kept as a GoTo action.
				doc.OpenDestination = sections[0].Destination;
				Assert.IsType<FitRectangleDestination>(Assert.IsType<NamedDestination>(doc.OpenDestination).Target);
			}
			// A document without an outline gives an empty list.
			using (Document empty = TestPdf.Open(TestPdf.WithPages(A6)))
				Assert.Empty(empty.Outline);
		}

		[Fact]
		public void ViewerSettingsReadBackAndCopyToAnotherDocument()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				AddPage(doc);
				// The settings object stays tied to the document, so setting its properties is
				// enough for them to be written.
				ViewerSettings settings = doc.ViewerSettings;
				settings.PageDisplay = PageDisplay.TwoColumnLeft;
				settings.ActivePane = ViewerNavigationPane.Thumbnails;
				settings.FullScreen = true;
				settings.HideToolbar = true;
				settings.DisplayDocumentTitle = true;
			});

			using (Document opened = TestPdf.Open(pdf))
			{
				ViewerSettings read = opened.ViewerSettings;
				Assert.Equal(PageDisplay.TwoColumnLeft, read.PageDisplay);
				Assert.Equal(ViewerNavigationPane.Thumbnails, read.ActivePane);
				Assert.True(read.FullScreen);
				Assert.True(read.HideToolbar);
				// A setting never assigned reads back as false.
				Assert.False(read.HideMenubar);
				Assert.True(read.DisplayDocumentTitle);

				byte[] copied = TestPdf.Create(doc =>
				{
					AddPage(doc);
					// Copy creates settings owned by the new document; changing the copy leaves
					// read unchanged, as the last assertion of this block shows.
					ViewerSettings copy = ViewerSettings.Copy(doc, read);
					copy.FullScreen = false;
					copy.HideMenubar = true;
					// Assigning is needed here; assigning another document's settings directly is
					// refused in the next test.
					doc.ViewerSettings = copy;
				});
				using (Document doc = TestPdf.Open(copied))
				{
					ViewerSettings settings = doc.ViewerSettings;
					Assert.False(settings.FullScreen);
					Assert.Equal(ViewerNavigationPane.Thumbnails, settings.ActivePane);
					Assert.Equal(PageDisplay.TwoColumnLeft, settings.PageDisplay);
					Assert.True(settings.HideMenubar);
					Assert.True(settings.HideToolbar);
				}
				Assert.True(read.FullScreen);
			}
			using (Document plain = TestPdf.Open(TestPdf.WithPages(A6)))
			{
				// PageDisplay and ActivePane are nullable and read null when the file does not set
				// them.
				Assert.Null(plain.ViewerSettings.PageDisplay);
				Assert.Null(plain.ViewerSettings.ActivePane);
			}
		}

		[Fact]
		public void InvalidLinkAndDestinationArgumentsAreRefused()
		{
			TestPdf.Create(doc =>
			{
				Page page = AddPage(doc);
				Assert.Throws<ArgumentNullException>(() => WebLink.Create(doc, Box, null));
				Assert.Throws<ArgumentNullException>(() => InternalLink.Create(doc, Box, null));
				var web = WebLink.Create(doc, Box, "https://example.org");
				Assert.Throws<ArgumentNullException>(() => web.Uri = null);

				// An empty quadrilateral list gives IllegalArgument, not ArgumentNullException.
				var e = Assert.Throws<PdfToolboxException>(() => WebLink.CreateFromQuadrilaterals(doc, new QuadrilateralList(), "https://example.org"));
				Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);

				page.Links.Add(web);
				// A link already on a page cannot be added again.
				e = Assert.Throws<PdfToolboxException>(() => page.Links.Add(web));
				Assert.Equal(ErrorCode.IllegalState, e.ErrorCode);
				// An index past the end gives ItemNotFound.
				e = Assert.Throws<PdfToolboxException>(() => page.Links[1]);
				Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);

				using (Document other = Sample())
				{
					// A destination from another document is refused.
					e = Assert.Throws<PdfToolboxException>(() => InternalLink.Create(doc, Box, FitPageDestination.Create(other, other.Pages[0], false)));
					Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
					e = Assert.Throws<PdfToolboxException>(() => doc.ViewerSettings = other.ViewerSettings);
					Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
					// The copied link keeps its name, which this document does not define.
					var copy = (InternalLink)Link.Copy(doc, other.Pages[0].Links[0]);
					// The copy itself succeeds; the error comes only when Target tries to resolve
					// the name.
					e = Assert.Throws<PdfToolboxException>(() => copy.Destination.Target);
					Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);
				}
			});
		}
	}
}
