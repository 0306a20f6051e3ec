// Creates a PDF with two pages of different sizes and a title, writes it to the path given,
// opens it again and prints the page count and sizes.
using System;
using System.IO;
using TalvoDor.BraviRen.PdfToolbox.Geometry.Real;
using TalvoDor.BraviRen.PdfToolbox.Pdf;

if (args.Length != 1)
{
	Console.Error.WriteLine("usage: dotnet run --project examples/CreatePdf -- OUTPUT.pdf");
	return 1;
}

using (FileStream output = File.Create(args[0]))
using (Document doc = Document.Create(output, null, null))
{
	doc.Metadata.Title = "Two pages";
	doc.Pages.Add(Page.Create(doc, new Size { Width = 595, Height = 842 }));
	doc.Pages.Add(Page.Create(doc, new Size { Width = 842, Height = 595 }));
}

using (FileStream input = File.OpenRead(args[0]))
using (Document doc = Document.Open(input, null))
{
	Console.WriteLine($"{args[0]}: \"{doc.Metadata.Title}\", {doc.Pages.Count} pages");
	foreach (Page page in doc.Pages)
		Console.WriteLine($"  {page.Size.Width} x {page.Size.Height}");
}
return 0;
