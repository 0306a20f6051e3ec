/*
 * Tests page creation, copying, merging and splitting against doc_source.pdf and forms_sample.pdf.
 * Results are checked in the reopened document or as text searches over TestPdf.Qdf's uncompressed
 * output. PageCopyOptions chooses what copying does with links, annotations, form fields, the
 * outline and named destinations, and null options use the defaults. Some tests check the errors
 * raised by copying, by the page lists and by pages in opened or nonconforming documents.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Geometry;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using TalvoDor.BraviRen.PdfToolbox.Pdf.Forms;
using Xunit;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class PageTests
	{
		/// <summary>
		/// The caller owns and must dispose the returned document; no password is passed.
		/// </summary>
		private static Document OpenSource()
		{
			return Document.Open(File.OpenRead(TestPdf.DataPath("doc_source.pdf")), null);
		}

		private static Document OpenForms()
		{
			return Document.Open(File.OpenRead(TestPdf.DataPath("forms_sample.pdf")), null);
		}

		/// <summary>
		/// Adds a 100 by 100 page and then all source pages, so the merged file has three pages
		/// with the source pages at indexes 1 and 2.
		/// </summary>
		[Fact]
		public void MergingKeepsLinksFieldsOutlineAndNamedDestinations()
		{
			byte[] merged = TestPdf.Create(target =>
			{
				target.Pages.Add(Page.Create(target, new Size { Width = 100, Height = 100 }));
				using (Document source = OpenSource())
					target.Pages.AddRange(PageList.Copy(target, source.Pages, null));
			});

			using (Document doc = TestPdf.Open(merged))
			{
				Assert.Equal(3, doc.Pages.Count);
				Assert.Equal(new Rectangle { Left = 10, Bottom = 10, Right = 190, Top = 190 }, doc.Pages[1].TrimBox);
				Assert.Equal(200, doc.Pages[2].Size.Width);
			}
			string text = TestPdf.Qdf(merged);
			Assert.Contains("/Title (Second)", text);
			Assert.Contains("/Fields [", text);
			Assert.Contains("(p2)", text);
			// Splitting the text on the marker and subtracting one counts its occurrences, so the
			// file holds exactly two link annotations.
			Assert.Equal(2, text.Split("/Subtype /Link").Length - 1);
			Assert.Contains("/Dest [", text);
		}

		[Fact]
		public void CopyOptionsFlattenOrRemoveWhatTheyName()
		{
			var options = new PageCopyOptions
			{
				Annotations = CopyStrategy.Flatten,
				FormFields = FormFieldCopyStrategy.Remove,
				Links = CopyStrategy.Remove,
				CopyOutlineItems = false,
			};
			byte[] copied = TestPdf.Create(target =>
			{
				using (Document source = OpenSource())
					target.Pages.AddRange(PageList.Copy(target, source.Pages, options));
			});

			string text = TestPdf.Qdf(copied);
			Assert.DoesNotContain("/Square", text);
			Assert.DoesNotContain("/Widget", text);
			Assert.DoesNotContain("/Link", text);
			Assert.DoesNotContain("/Outlines", text);
			// The flattened annotations and fields are expected to be drawn as XObjects whose
			// names match /Fxo followed by digits.
			Assert.Matches(@"/Fxo\d+ Do", text);
		}

		/// <summary>
		/// Each source page is copied alone into its own file; the first page loses its link but
		/// keeps its widget.
		/// </summary>
		[Fact]
		public void SplittingDropsLinksToPagesLeftBehind()
		{
			var parts = new System.Collections.Generic.List<byte[]>();
			using (Document source = OpenSource())
				foreach (Page page in source.Pages)
					parts.Add(TestPdf.Create(target => target.Pages.Add(Page.Copy(target, page, null))));

			Assert.Equal(2, parts.Count);
			string first = TestPdf.Qdf(parts[0]);
			Assert.DoesNotContain("/Link", first);
			Assert.Contains("/Widget", first);
			using (Document doc = TestPdf.Open(parts[1]))
				Assert.Single(doc.Pages);
		}

		[Fact]
		public void FormPagesCopyWithTheFormsDefaultAppearance()
		{
			byte[] copied = TestPdf.Create(target =>
			{
				using (Document source = OpenForms())
					target.Pages.AddRange(PageList.Copy(target, source.Pages, null));
				// The source form's field city must be in the target's fields before writing.
				Assert.True(target.FormFields.ContainsKey("city"));
			});

			Assert.Contains("/DA (/Helv 0 Tf 0 g)", TestPdf.Qdf(copied));
		}

		/// <summary>
		/// After the second copy, person appears again as person_1 with the same children, while
		/// size gains a second widget.
		/// </summary>
		[Fact]
		public void CopyingAFormTwiceRenamesTheSecondCopyAsWholeTrees()
		{
			byte[] copied = TestPdf.Create(target =>
			{
				using (Document source = OpenForms())
					for (int i = 0; i < 2; i++)
						target.Pages.AddRange(PageList.Copy(target, source.Pages, null));
			});

			using (Document doc = TestPdf.Open(copied))
			{
				Assert.Equal(new[] { "name", "pin" }, ((SubForm)doc.FormFields["person"]).Children.Keys);
				Assert.Equal(new[] { "name", "pin" }, ((SubForm)doc.FormFields["person_1"]).Children.Keys);
				Assert.Equal(2, ((Field)doc.FormFields["size"]).Widgets.Count);
			}
		}

		[Fact]
		public void PagesAreNeitherCreatedNorCopiedInAnOpenedDocument()
		{
			// Opened documents can neither create pages nor receive copies of them.
			var size = new Size { Width = 100, Height = 100 };
			using (Document opened = OpenSource())
			using (Document created = Document.Create(new MemoryStream(), null, null))
			{
				var e = Assert.Throws<PdfToolboxException>(() => Page.Create(opened, size));
				Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
				e = Assert.Throws<PdfToolboxException>(() => Page.Copy(opened, Page.Create(created, size), null));
				Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
			}
		}

		[Fact]
		public void PageCopyOptionsReadBackWhatWasSetAndRejectUnknownValues()
		{
			var options = new PageCopyOptions();
			// A new options object defaults SignedSignatures to Remove.
			Assert.Equal(RemovalStrategy.Remove, options.SignedSignatures);
			options.Links = CopyStrategy.Flatten;
			options.Annotations = CopyStrategy.Remove;
			options.FormFields = FormFieldCopyStrategy.Flatten;
			options.SignedSignatures = RemovalStrategy.Flatten;
			options.UnsignedSignatures = CopyStrategy.Remove;
			options.CopyOutlineItems = false;
			options.CopyAssociatedFiles = false;
			options.CopyLogicalStructure = false;
			options.FormFieldConflictResolution = NameConflictResolution.Merge;
			options.NamedDestinations = NamedDestinationCopyStrategy.Resolve;
			options.OptimizeResources = false;
			Assert.Equal(CopyStrategy.Flatten, options.Links);
			Assert.Equal(CopyStrategy.Remove, options.Annotations);
			Assert.Equal(FormFieldCopyStrategy.Flatten, options.FormFields);
			Assert.Equal(RemovalStrategy.Flatten, options.SignedSignatures);
			Assert.Equal(CopyStrategy.Remove, options.UnsignedSignatures);
			Assert.False(options.CopyOutlineItems || options.CopyAssociatedFiles || options.CopyLogicalStructure || options.OptimizeResources);
			Assert.Equal(NameConflictResolution.Merge, options.FormFieldConflictResolution);
			Assert.Equal(NamedDestinationCopyStrategy.Resolve, options.NamedDestinations);
			// 7 is not a declared CopyStrategy value, so the setter refuses it.
			var e = Assert.Throws<PdfToolboxException>(() => options.Links = (CopyStrategy)7);
			Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
		}

		[Fact]
		public void ResolvedNamedDestinationsBecomeExplicitAndFieldsOfTheSameNameAreRenamed()
		{
			var options = new PageCopyOptions { NamedDestinations = NamedDestinationCopyStrategy.Resolve };
			byte[] copied = TestPdf.Create(target =>
			{
				using (Document source = OpenSource())
				{
					target.Pages.AddRange(PageList.Copy(target, source.Pages, options));
					// The first page is copied again after the full copy, so its field named name
					// clashes and is written as name_1; with Resolve the (p2) name string no
					// longer appears.
					target.Pages.Add(Page.Copy(target, source.Pages[0], options));
				}
			});

			string text = TestPdf.Qdf(copied);
			Assert.DoesNotContain("(p2)", text);
			Assert.Contains("/T (name_1)", text);
		}

		[Fact]
		public void CopyingAndListsReportTheirErrors()
		{
			using (Document source = OpenSource())
			using (Document target = Document.Create(new MemoryStream(), Conformance.Pdf14, null))
			{
				var e = Assert.Throws<PdfToolboxException>(() => Page.Copy(target, source.Pages[0], null));
				Assert.Equal(ErrorCode.Conformance, e.ErrorCode);
				// A range of two pages starting at index 1 runs past the end of a two-page list.
				e = Assert.Throws<PdfToolboxException>(() => source.Pages.GetRange(1, 2));
				Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);
				// A page that already belongs to the list cannot be added again; a page of another
				// document cannot be added at all.
				e = Assert.Throws<PdfToolboxException>(() => source.Pages.Add(source.Pages[0]));
				Assert.Equal(ErrorCode.IllegalState, e.ErrorCode);
				e = Assert.Throws<PdfToolboxException>(() => target.Pages.Add(source.Pages[0]));
				Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
				Assert.Throws<ArgumentNullException>(() => PageList.Copy(target, null, null));
			}
		}

		[Fact]
		public void UpdateSizeAndRotateChangeWhatAViewerShows()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				Page page = Page.Create(doc, new Size { Width = 300, Height = 200 });
				doc.Pages.Add(page);
				// The new media box is 100 wide and 50 high; the two turns add up to /Rotate 270.
				page.UpdateSize(new Rectangle { Left = 10, Bottom = 20, Right = 110, Top = 70 });
				page.Rotate(Rotation.Clockwise);
				page.Rotate(Rotation.UpsideDown);
				// A box of zero width is refused.
				var e = Assert.Throws<PdfToolboxException>(() => page.UpdateSize(new Rectangle { Left = 10, Bottom = 10, Right = 10, Top = 20 }));
				Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				Page page = doc.Pages[0];
				// The odd number of quarter turns swaps the reported size to 50 by 100.
				Assert.Equal(new Size { Width = 50, Height = 100 }, page.Size);
				Assert.Equal(new Rectangle { Left = 10, Bottom = 20, Right = 110, Top = 70 }, page.MediaBox);
				// UpdateSize leaves the trim, bleed and art boxes unset.
				Assert.Null(page.TrimBox);
				Assert.Null(page.BleedBox);
				Assert.Null(page.ArtBox);
			}
			Assert.Contains("/Rotate 270", TestPdf.Qdf(pdf));
		}
	}
}
