// Stand-in for the native PdfToolbox library: what the document area's files share
// (page lists, copying objects between documents, document versions, XMP).
#pragma once

#include "ptx.h"

namespace ptx
{
// Document.Pages is live (it shows the document's page tree); GetRange and Copy give fixed lists.
struct PageListObject : Object
{
	DocPtr doc;
	bool live = false;
	std::vector<QPDFObjectHandle> fixed;
	std::vector<QPDFObjectHandle> pages() const
	{
		return live ? doc->q().getAllPages() : fixed;
	}
};

// The decoded data of a stream.
std::string streamBytes(QPDFObjectHandle stream);

// The C# Conformance value of a document: its PDF version and PDF/A level (document.cpp).
int conformanceOf(const DocPtr& doc);
// Fails with Conformance if the document's PDF version is below major.minor (0x1400 = 1.4).
void requireVersion(const DocPtr& doc, int version, const char* what);
// The document of a handle that pages are created or copied in; fails with IllegalArgument unless it was created.
DocPtr writableDocOf(void* documentHandle);

// The PDF/A part and level (1 B, 2 A, 3 U) an XMP packet claims, 0 if none (metadata.cpp).
int pdfaOf(const std::string& xmp);
// Records the document's PDF/A level in its XMP, making the XMP from the Info dictionary if needed.
void recordPdfA(Doc& doc, int part, int level);
} // namespace ptx
