using System;
using System.Diagnostics;
using System.IO;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Pdf;

namespace TalvoDor.BraviRen.PdfToolbox.Tests
{
	/// <summary>Makes PDF files for the tests: created in memory, written at Dispose, opened again.</summary>
	internal static class TestPdf
	{
		/// <summary>Creates a document, lets <paramref name="fill"/> add to it, and returns the written bytes.</summary>
		public static byte[] Create(Action<Document> fill, Conformance? conformance = null, Encryption encryption = null)
		{
			// The stream is left open by this method; the document writes to it only at Dispose,
			// so ToArray must come after the using block. ToArray still works on a closed
			// MemoryStream.
			var stream = new MemoryStream();
			using (Document doc = Document.Create(stream, conformance, encryption))
				fill(doc);
			return stream.ToArray();
		}

		/// <summary>A document with one page of each size.</summary>
		public static byte[] WithPages(params Size[] sizes)
		{
			return Create(doc =>
			{
				foreach (Size size in sizes)
					doc.Pages.Add(Page.Create(doc, size));
			});
		}

		public static Document Open(byte[] pdf, string password = null)
		{
			return Document.Open(new MemoryStream(pdf), password);
		}

		public static string DataPath(string name)
		{
			return Path.Combine(AppContext.BaseDirectory, "data", name);
		}

		/// <summary>Runs a qpdf or poppler tool on the PDF (FILE in the arguments) and returns its output.</summary>
		public static string Tool(string program, byte[] pdf, params string[] args)
		{
			// The temp file is created empty and overwritten here; finally deletes it even when
			// the tool fails.
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, pdf);
			try
			{
				var info = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
				foreach (string arg in args)
					info.ArgumentList.Add(arg == "FILE" ? file : arg);
				using (Process p = Process.Start(info))
				{
					// Stderr is drained and dropped so a full stderr pipe cannot stall the tool
					// while stdout is read to the end.
					p.ErrorDataReceived += (sender, e) => { };
					p.BeginErrorReadLine();
					string output = p.StandardOutput.ReadToEnd();
					p.WaitForExit();
					return output;
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>The file in qpdf's QDF form: decrypted, uncompressed, one object after the other.</summary>
		public static string Qdf(byte[] pdf)
		{
			// "-" sends the output to stdout. Object streams are off so every object appears as
			// readable text.
			return Tool("qpdf", pdf, "--qdf", "--object-streams=disable", "--no-original-object-ids", "--decrypt", "FILE", "-");
		}
	}
}
