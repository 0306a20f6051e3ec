/*
 * Checks document and page metadata: info properties and custom entries set on a new document, XMP
 * metadata shared by the document and a page and copied to another document, and the inputs
 * Metadata.Create refuses. Values are set inside TestPdf.Create and compared after reopening the
 * written bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using Xunit;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class MetadataTests
	{
		/// <summary>
		/// The title holds an escaped ampersand, so reading "&amp;" back checks that XML entities
		/// are decoded; the create date carries a +01:00 offset that must survive.
		/// </summary>
		private const string Xmp = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">" +
			"<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\">" +
			"<dc:title><rdf:Alt><rdf:li xml:lang=\"x-default\">From XMP &amp; more</rdf:li></rdf:Alt></dc:title>" +
			"<xmp:CreateDate>2021-03-04T05:06:07+01:00</xmp:CreateDate></rdf:Description></rdf:RDF></x:xmpmeta>";

		[Fact]
		public void InfoEntriesAndCustomEntriesAreWrittenAndReadBack()
		{
			var created = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.FromHours(-5));
			byte[] pdf = TestPdf.Create(doc =>
			{
				doc.Pages.Add(Page.Create(doc, new Size { Width = 10, Height = 10 }));
				Metadata m = doc.Metadata;
				m.Title = "Tïtle";
				m.Author = "Author";
				m.Subject = "Subject";
				m.Keywords = "a, b";
				m.Creator = "Creator";
				m.CreationDate = created;
				m.CustomEntries.Add("Client", "ACME");
				m.CustomEntries["Job"] = "42";
				m.CustomEntries["Gone"] = "x";
				// Remove returns true for an existing key, so "Gone" never reaches the written
				// file.
				Assert.True(m.CustomEntries.Remove("Gone"));
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				Metadata m = doc.Metadata;
				Assert.Equal(("Tïtle", "Author", "Subject", "a, b", "Creator"), (m.Title, m.Author, m.Subject, m.Keywords, m.Creator));
				// Producer and ModificationDate were never set in the callback, so their values
				// come from the library during writing.
				Assert.Equal(Sdk.ProducerFullName, m.Producer);
				Assert.Equal(created, m.CreationDate);
				Assert.NotNull(m.ModificationDate);
				// Metadata built only from properties has no XMP stream.
				Assert.Null(m.Xmp);
				Assert.Equal(new[] { "Client=ACME", "Job=42" }, m.CustomEntries.Select(e => e.Key + "=" + e.Value));
				// Standard keys such as Title stay out of CustomEntries even when they are set,
				// and writing one through CustomEntries is refused.
				Assert.False(m.CustomEntries.ContainsKey("Title"));
				var e = Assert.Throws<PdfToolboxException>(() => m.CustomEntries["Title"] = "x");
				Assert.Equal(ErrorCode.IllegalArgument, e.ErrorCode);
				Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => m.CustomEntries["Missing"]);
			}
		}

		[Fact]
		public void MetadataFromXmpGoesToTheDocumentAndPagesAndCopiesToAnother()
		{
			byte[] pdf = TestPdf.Create(doc =>
			{
				Page page = Page.Create(doc, new Size { Width = 10, Height = 10 });
				doc.Pages.Add(page);
				Metadata m = Metadata.Create(doc, new MemoryStream(Encoding.UTF8.GetBytes(Xmp)));
				doc.Metadata = m;
				// The same Metadata object is assigned to both the document and the page.
				page.Metadata = m;
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				Assert.Equal("From XMP & more", doc.Metadata.Title);
				Assert.Equal(new DateTimeOffset(2021, 3, 4, 5, 6, 7, TimeSpan.FromHours(1)), doc.Metadata.CreationDate);
				Metadata page = doc.Pages[0].Metadata;
				Assert.Equal("From XMP & more", page.Title);
				// Page metadata read back from the file is read-only, so setting a property
				// throws.
				Assert.Throws<PdfToolboxException>(() => page.Title = "x");
				byte[] copy = TestPdf.Create(target => target.Metadata = Metadata.Copy(target, doc.Metadata));
				using (Document copied = TestPdf.Open(copy))
				{
					Assert.Equal("From XMP & more", copied.Metadata.Title);
					Assert.Contains("dc:title", new StreamReader(copied.Metadata.Xmp).ReadToEnd());
				}
			}
		}

		[Fact]
		public void MetadataCreateRefusesWhatIsNotXmpAndOldVersions()
		{
			using (Document doc = Document.Create(new MemoryStream(), Conformance.Pdf13, null))
			{
				// XMP metadata is refused with a Conformance error when the document must conform
				// to PDF 1.3.
				var e = Assert.Throws<PdfToolboxException>(() => Metadata.Create(doc, new MemoryStream(Encoding.UTF8.GetBytes(Xmp))));
				Assert.Equal(ErrorCode.Conformance, e.ErrorCode);
			}
			using (Document doc = Document.Create(new MemoryStream(), null, null))
			{
				var e = Assert.Throws<PdfToolboxException>(() => Metadata.Create(doc, new MemoryStream(Encoding.UTF8.GetBytes("<x/>"))));
				// XML that is not an XMP packet is rejected as corrupt input.
				Assert.Equal(ErrorCode.Corrupt, e.ErrorCode);
				// A new page has no metadata until one is assigned.
				Assert.Null(Page.Create(doc, new Size { Width = 1, Height = 1 }).Metadata);
			}
		}
	}
}
