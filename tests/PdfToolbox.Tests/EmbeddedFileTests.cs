/*
 * Round-trips embedded files through a written PDF and checks which additions are refused. Each
 * test builds a document with TestPdf.Create, reopens the bytes with TestPdf.Open and compares
 * what was set with what is read back. Plain and associated files live in separate lists, and
 * AllEmbeddedFiles reports both together.
 */
using System;
using System.IO;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using Xunit;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class EmbeddedFileTests
	{
		/// <summary>
		/// Copies from the stream's current position to its end, so a Data stream is expected to
		/// start unread.
		/// </summary>
		private static byte[] Read(Stream stream)
		{
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			return buffer.ToArray();
		}

		[Fact]
		public void PlainAndAssociatedFilesAreWrittenAndReadBack()
		{
			byte[] data = Encoding.UTF8.GetBytes("a,b\n1,2\n");
			var date = new DateTimeOffset(2022, 6, 7, 8, 9, 10, TimeSpan.Zero);
			byte[] pdf = TestPdf.Create(doc =>
			{
				doc.PlainEmbeddedFiles.Add(FileReference.Create(doc, new MemoryStream(data), "table.csv", "text/csv", "A table", date));
				// The null media type and null date come back as null after reopening, as the
				// asserts below check.
				FileReference source = FileReference.Create(doc, new MemoryStream(new byte[] { 1, 2, 3 }), "source.bin", null, null, null);
				source.AssociationRelationship = "Source";
				doc.AssociatedFiles.Add(source);
			});

			using (Document doc = TestPdf.Open(pdf))
			{
				FileReference table = Assert.Single(doc.PlainEmbeddedFiles);
				Assert.Equal(("table.csv", "text/csv", "A table"), (table.Name, table.MediaType, table.Description));
				Assert.Equal(date, table.ModificationDate);
				Assert.Equal(data, Read(table.Data));
				FileReference source = Assert.Single(doc.AssociatedFiles);
				Assert.Equal("Source", source.AssociationRelationship);
				Assert.Null(source.MediaType);
				Assert.Null(source.ModificationDate);
				// One plain file plus one associated file gives the count of 2.
				Assert.Equal(2, doc.AllEmbeddedFiles.Count);

				// FileReference.Copy moves the file into the other document, and the copy is then
				// checked by its bytes alone.
				byte[] copy = TestPdf.Create(target => target.PlainEmbeddedFiles.Add(FileReference.Copy(target, table)));
				using (Document copied = TestPdf.Open(copy))
					Assert.Equal(data, Read(copied.PlainEmbeddedFiles[0].Data));
			}
		}

		[Fact]
		public void AddingTwiceOrToAllFilesFails()
		{
			using (Document doc = Document.Create(new MemoryStream(), null, null))
			{
				doc.PlainEmbeddedFiles.Add(FileReference.Create(doc, new MemoryStream(new byte[1]), "a.txt", null, null, null));
				// This is a different object with the same name "a.txt", and it still counts as a
				// duplicate, so the name decides Exists.
				FileReference same = FileReference.Create(doc, new MemoryStream(new byte[1]), "a.txt", null, null, null);
				var e = Assert.Throws<PdfToolboxException>(() => doc.PlainEmbeddedFiles.Add(same));
				Assert.Equal(ErrorCode.Exists, e.ErrorCode);
				// AllEmbeddedFiles only reflects the other two lists, so adding to it is an
				// illegal state rather than a duplicate.
				e = Assert.Throws<PdfToolboxException>(() => doc.AllEmbeddedFiles.Add(same));
				Assert.Equal(ErrorCode.IllegalState, e.ErrorCode);
				// An index into an empty list raises ItemNotFound, not
				// ArgumentOutOfRangeException.
				e = Assert.Throws<PdfToolboxException>(() => doc.AssociatedFiles[0]);
				Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);
				Assert.Throws<ArgumentNullException>(() => FileReference.Create(doc, null, "b.txt", null, null, null));
			}
		}
	}
}
