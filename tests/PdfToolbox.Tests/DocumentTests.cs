/*
 * Checks the document-level API: the SDK version and licensing call, opening and creating
 * documents, page access, encryption and permissions, conformance levels, and moving annotations
 * through FDF. Documents are written with TestPdf helpers or Document.Create and CreateWithFdf
 * into memory. They are then reopened to confirm that each setting reached the output. Failures
 * are asserted through their ErrorCode.
 */
using System;
using System.IO;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using Xunit;
using Size = TalvoDor.BraviRen.PdfToolbox.Geometry.Real.Size;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class DocumentTests
	{
		[Fact]
		public void SdkVersionIsReadableAndInitializeRefusesEveryKey()
		{
			Assert.Matches(@"^\d+\.\d+\.\d+$", Sdk.Version);
			// Both a real key with a null second argument and an empty key with one are refused
			// with the license exception.
			Assert.Throws<PdfToolboxLicenseException>(() => Sdk.Initialize("any-key", null));
			Assert.Throws<PdfToolboxLicenseException>(() => Sdk.Initialize("", "suffix"));
		}

		[Fact]
		public void CreatedPagesReadBackAfterOpening()
		{
			byte[] pdf = TestPdf.WithPages(new Size { Width = 595, Height = 842 }, new Size { Width = 300, Height = 200 });

			using (Document doc = TestPdf.Open(pdf))
			{
				Assert.Equal(2, doc.Pages.Count);
				Size second = doc.Pages[1].Size;
				Assert.Equal(300, second.Width);
				Assert.Equal(200, second.Height);
				Rectangle box = doc.Pages[0].MediaBox;
				Assert.Equal(new Rectangle { Left = 0, Bottom = 0, Right = 595, Top = 842 }, box);
				// Pages compare by the page they refer to, so two lookups of index 0 are equal.
				Assert.Equal(doc.Pages[0], doc.Pages[0]);
				Assert.NotEqual(doc.Pages[0], doc.Pages[1]);
			}
		}

		[Fact]
		public void EncryptedDocumentOpensOnlyWithItsPassword()
		{
			byte[] pdf = TestPdf.Create(doc => doc.Pages.Add(Page.Create(doc, new Size { Width = 100, Height = 100 })),
				null, new Encryption("user", "owner", Permission.Print | Permission.Copy | Permission.SupportDisabilities));

			using (Document doc = TestPdf.Open(pdf, "user"))
			{
				Assert.Single(doc.Pages);
				// The permission flags given at creation read back exactly when the file is opened
				// with the user password.
				Assert.Equal(Permission.Print | Permission.Copy | Permission.SupportDisabilities, doc.Permissions);
			}
			var e = Assert.Throws<PdfToolboxException>(() => TestPdf.Open(pdf, "wrong"));
			Assert.Equal(ErrorCode.Password, e.ErrorCode);
		}

		[Fact]
		public void OpeningSomethingThatIsNotAPdfThrows()
		{
			var e = Assert.Throws<PdfToolboxException>(() => TestPdf.Open(Encoding.ASCII.GetBytes("this is plain text, not a PDF")));
			Assert.Equal(ErrorCode.Corrupt, e.ErrorCode);
			// A null stream is a .NET argument error, not a PdfToolboxException.
			Assert.Throws<ArgumentNullException>(() => Document.Open(null, null));
		}

		[Fact]
		public void PageIndexOutOfRangeReportsItemNotFound()
		{
			using (Document doc = TestPdf.Open(TestPdf.WithPages(new Size { Width = 10, Height = 10 })))
			{
				// An index past the last page reports ItemNotFound rather than an
				// ArgumentOutOfRangeException.
				var e = Assert.Throws<PdfToolboxException>(() => doc.Pages[1]);
				Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);
			}
		}

		[Fact]
		public void ConformanceSetsTheVersionAndPdfALevelAndEncryptionKeepsItsSettings()
		{
			var encryption = new Encryption("u", "o", Permission.Print);
			// Changes to the Encryption object after construction are what gets written, so the
			// file opens with "user" and reports All, while the owner password keeps its
			// constructor value.
			encryption.UserPassword = "user";
			encryption.Permissions = Permission.All;
			Assert.Equal("user", encryption.UserPassword);
			Assert.Equal("o", encryption.OwnerPassword);
			byte[] encrypted = TestPdf.Create(doc => doc.Pages.Add(Page.Create(doc, new Size { Width = 10, Height = 10 })),
				Conformance.Pdf16, encryption);
			byte[] pdfa = TestPdf.Create(doc => doc.Pages.Add(Page.Create(doc, new Size { Width = 10, Height = 10 })), Conformance.PdfA2B);

			using (Document doc = TestPdf.Open(encrypted, "user"))
			{
				Assert.Equal(Conformance.Pdf16, doc.Conformance);
				Assert.Equal(Permission.All, doc.Permissions);
			}
			using (Document doc = TestPdf.Open(pdfa))
			{
				Assert.Equal(Conformance.PdfA2B, doc.Conformance);
				// Without encryption, Permissions is null rather than All.
				Assert.Null(doc.Permissions);
				Assert.Contains("<pdfaid:part>2</pdfaid:part>", new StreamReader(doc.Metadata.Xmp).ReadToEnd());
			}
			// PDF/A-2b output carries a PDF 1.7 header.
			Assert.StartsWith("%PDF-1.7", Encoding.ASCII.GetString(pdfa, 0, 8));
		}

		[Fact]
		public void CreateRejectsInvalidConformanceAndEncryptedPdfA()
		{
			var e = Assert.Throws<PdfToolboxException>(() => Document.Create(new MemoryStream(), (Conformance)0x1800, null));
			Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
			// PDF/A forbids encryption, so this combination is a Conformance error, whereas the
			// undefined value above is an IllegalArgument.
			e = Assert.Throws<PdfToolboxException>(() => Document.Create(new MemoryStream(), Conformance.PdfA1B, new Encryption("u", "o", Permission.All)));
			Assert.Equal(ErrorCode.Conformance, e.ErrorCode);
		}

		[Fact]
		public void FdfTakesTheMarkupAnnotationsAndOpenWithFdfPutsThemBack()
		{
			var pdf = new MemoryStream();
			var fdf = new MemoryStream();
			using (Document source = Document.Open(File.OpenRead(TestPdf.DataPath("doc_source.pdf")), null))
			using (Document doc = Document.CreateWithFdf(pdf, fdf, null, null))
				doc.Pages.AddRange(PageList.Copy(doc, source.Pages.GetRange(0, 1), null));

			Assert.StartsWith("%FDF-1.2", Encoding.ASCII.GetString(fdf.ToArray(), 0, 8));
			Assert.Contains("/Square", TestPdf.Qdf(fdf.ToArray()));
			Assert.DoesNotContain("/Square", TestPdf.Qdf(pdf.ToArray()));
			Assert.Contains("/Widget", TestPdf.Qdf(pdf.ToArray()));

			byte[] merged = TestPdf.Create(target =>
			{
				// OpenWithFdf merges the FDF annotations back onto the pages, so the copied page
				// carries /Square again.
				using (Document doc = Document.OpenWithFdf(new MemoryStream(pdf.ToArray()), new MemoryStream(fdf.ToArray()), null))
					target.Pages.Add(Page.Copy(target, doc.Pages[0], null));
			});
			Assert.Contains("/Square", TestPdf.Qdf(merged));
		}
	}
}
