using System;
using System.IO;
using System.Text;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Internal;
using TalvoDor.BraviRen.PdfToolbox.Pdf;
using Xunit;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	public class DocumentTests
	{
		[Fact]
		public void SdkVersionIsReadableAndInitializeRefusesEveryKey()
		{
			Assert.Matches(@"^\d+\.\d+\.\d+$", Sdk.Version);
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
			Assert.Throws<ArgumentNullException>(() => Document.Open(null, null));
		}

		[Fact]
		public void PageIndexOutOfRangeReportsItemNotFound()
		{
			using (Document doc = TestPdf.Open(TestPdf.WithPages(new Size { Width = 10, Height = 10 })))
			{
				var e = Assert.Throws<PdfToolboxException>(() => doc.Pages[1]);
				Assert.Equal(ErrorCode.ItemNotFound, e.ErrorCode);
			}
		}
	}
}
