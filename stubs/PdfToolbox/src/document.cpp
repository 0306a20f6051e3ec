// Stand-in for the native PdfToolbox library: documents (open, create, write at close),
// encryption, page lists and pages.
#include "ptx.h"

#include <qpdf/Pipeline.hh>
#include <qpdf/QPDFPageObjectHelper.hh>
#include <qpdf/QPDFWriter.hh>

#include <algorithm>

using namespace ptx;

namespace
{
struct EncryptionObject : Object
{
	std::string user, owner;
	int32_t permissions = 0;
};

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

class DescriptorPipeline : public Pipeline
{
public:
	explicit DescriptorPipeline(OutputStream& out) : Pipeline("PdfToolbox output", nullptr), out(out) {}
	void write(unsigned char const* data, size_t len) override { out.write(data, len); }
	void finish() override {}

private:
	OutputStream& out;
};

const int32_t PermissionMask = 4 | 8 | 16 | 32 | 256 | 512 | 1024 | 2048;

std::string versionOf(int conformance)
{
	return std::to_string(conformance >> 12) + "." + std::to_string((conformance >> 8) & 0xF);
}

void writeDocument(Doc& doc)
{
	for (auto& step : doc.beforeWrite)
		step(doc);
	QPDF& q = doc.q();
	q.getTrailer().getKey("/Info").replaceKey("/Producer", textString(std::string("PdfToolbox stand-in ") + PTX_VERSION));
	q.getTrailer().getKey("/Info").replaceKey("/ModDate", QPDFObjectHandle::newString(nowPdfDate()));
	QPDFWriter w(q);
	DescriptorPipeline pipeline(*doc.output);
	w.setOutputPipeline(&pipeline);
	std::string version = versionOf(doc.conformance);
	if (doc.encrypt)
	{
		int32_t p = doc.permissions;
		bool accessibility = p & 512, extract = p & 16, assemble = p & 1024, annotate = p & 32, fill = p & 256, modify = p & 8;
		qpdf_r3_print_e print = (p & 2048) ? qpdf_r3p_full : (p & 4) ? qpdf_r3p_low : qpdf_r3p_none;
		if (version >= "1.7")
			w.setR6EncryptionParameters(doc.userPassword.c_str(), doc.ownerPassword.c_str(), accessibility, extract, assemble,
				annotate, fill, modify, print, true);
		else
			w.setR4EncryptionParametersInsecure(doc.userPassword.c_str(), doc.ownerPassword.c_str(), accessibility, extract,
				assemble, annotate, fill, modify, print, true, version >= "1.6");
		w.setMinimumPDFVersion(version);
	}
	else
		w.forcePDFVersion(version);
	w.write();
}

QPDFObjectHandle pageOf(void* handle)
{
	PdfObject& page = get<PdfObject>(handle, "page");
	checkOpen(page.doc);
	return page.oh;
}
} // namespace

// ---- Document

PTX_API void* PtxPdf_Document_OpenW(const StreamDescriptor* stream, const char16_t* password)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto doc = std::make_shared<Doc>();
		doc->input = readAll(stream);
		doc->pdf = std::make_shared<QPDF>();
		doc->q().setSuppressWarnings(true);
		doc->q().processMemoryFile("input.pdf", doc->input.data(), doc->input.size(), password ? toUtf8(password).c_str() : nullptr);
		doc->q().getAllPages();
		return new DocumentObject(doc);
	});
}

PTX_API void* PtxPdf_Document_Create(const StreamDescriptor* stream, const int32_t* conformance, void* encryption)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto doc = std::make_shared<Doc>();
		doc->output.reset(new OutputStream(stream));
		doc->conformance = conformance ? *conformance : 0x1700;
		if ((doc->conformance >> 12) < 1 || (doc->conformance >> 12) > 2)
			fail(IllegalArgument, "The conformance is not valid.");
		if (encryption)
		{
			EncryptionObject& e = get<EncryptionObject>(encryption, "encryption");
			doc->encrypt = true;
			doc->userPassword = e.user;
			doc->ownerPassword = e.owner;
			doc->permissions = e.permissions;
		}
		doc->pdf = std::make_shared<QPDF>();
		doc->q().emptyPDF();
		doc->q().getTrailer().replaceKey("/Info", doc->q().makeIndirectObject(QPDFObjectHandle::newDictionary()));
		return new DocumentObject(doc);
	});
}

PTX_API int32_t PtxPdf_Document_Close(void* handle)
{
	if (!handle)
		return 1;
	return guard<int32_t>(0, [&]() -> int32_t {
		std::unique_ptr<DocumentObject> object(&get<DocumentObject>(handle, "document"));
		DocPtr doc = object->doc;
		if (doc->closed)
			return 1;
		doc->closed = true;
		if (doc->output)
		{
			writeDocument(*doc);
			doc->output.reset();
		}
		return 1;
	});
}

PTX_API int32_t PtxPdf_Document_GetConformance(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		DocPtr doc = docOf(handle);
		if (doc->conformance)
			return doc->conformance;
		std::string v = doc->q().getPDFVersion();
		int major = v.size() > 0 ? v[0] - '0' : 1, minor = v.size() > 2 ? v[2] - '0' : 7;
		return (major << 12) | (minor << 8);
	});
}

PTX_API int32_t PtxPdf_Document_GetPermissions(void* handle, int32_t* permissions)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		DocPtr doc = docOf(handle);
		if (doc->output)
		{
			if (!doc->encrypt)
				return 0;
			*permissions = doc->permissions;
			return 1;
		}
		int R = 0, P = 0;
		if (!doc->q().isEncrypted(R, P))
			return 0;
		*permissions = P & PermissionMask;
		return 1;
	});
}

PTX_API void* PtxPdf_Document_GetPages(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto list = new PageListObject;
		list->doc = docOf(handle);
		list->live = true;
		return list;
	});
}

// ---- Encryption

PTX_API void* PtxPdf_Encryption_NewW(const char16_t* userPassword, const char16_t* ownerPassword, int32_t permissions)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto e = new EncryptionObject;
		e->user = toUtf8(userPassword);
		e->owner = toUtf8(ownerPassword);
		e->permissions = permissions;
		return e;
	});
}

PTX_API size_t PtxPdf_Encryption_GetUserPasswordW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putString(get<EncryptionObject>(handle).user, buffer, size); });
}

PTX_API int32_t PtxPdf_Encryption_SetUserPasswordW(void* handle, const char16_t* password)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		get<EncryptionObject>(handle).user = toUtf8(password);
		return 1;
	});
}

PTX_API size_t PtxPdf_Encryption_GetOwnerPasswordW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putString(get<EncryptionObject>(handle).owner, buffer, size); });
}

PTX_API int32_t PtxPdf_Encryption_SetOwnerPasswordW(void* handle, const char16_t* password)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		get<EncryptionObject>(handle).owner = toUtf8(password);
		return 1;
	});
}

PTX_API int32_t PtxPdf_Encryption_GetPermissions(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return get<EncryptionObject>(handle).permissions; });
}

PTX_API int32_t PtxPdf_Encryption_SetPermissions(void* handle, int32_t permissions)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		get<EncryptionObject>(handle).permissions = permissions;
		return 1;
	});
}

// ---- PageList

PTX_API int32_t PtxPdf_PageList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		PageListObject& list = get<PageListObject>(handle, "page list");
		checkOpen(list.doc);
		return int32_t(list.pages().size());
	});
}

PTX_API void* PtxPdf_PageList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PageListObject& list = get<PageListObject>(handle, "page list");
		checkOpen(list.doc);
		auto pages = list.pages();
		if (index < 0 || size_t(index) >= pages.size())
			fail(ItemNotFound, "The page index is out of range.");
		return new PdfObject(list.doc, pages[size_t(index)]);
	});
}

PTX_API int32_t PtxPdf_PageList_Add(void* handle, void* pageHandle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PageListObject& list = get<PageListObject>(handle, "page list");
		PdfObject& page = get<PdfObject>(pageHandle, "page");
		checkSameDocument(list.doc, page.doc, "page");
		auto pages = list.pages();
		if (std::any_of(pages.begin(), pages.end(), [&](QPDFObjectHandle p) { return p.isSameObjectAs(page.oh); }))
			fail(IllegalState, "The page is already in the list.");
		if (list.live)
			list.doc->q().addPage(page.oh, false);
		else
			list.fixed.push_back(page.oh);
		return 1;
	});
}

// ---- Page

PTX_API void* PtxPdf_Page_Create(void* document, const Size* size)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (!size || size->width <= 0 || size->height <= 0)
			fail(IllegalArgument, "The page size must be positive.");
		QPDFObjectHandle page = QPDFObjectHandle::newDictionary();
		page.replaceKey("/Type", QPDFObjectHandle::newName("/Page"));
		page.replaceKey("/MediaBox", rectangleArray(Rectangle{0, 0, size->width, size->height}));
		page.replaceKey("/Resources", QPDFObjectHandle::newDictionary());
		return new PdfObject(doc, doc->q().makeIndirectObject(page));
	});
}

PTX_API int32_t PtxPdf_Page_GetMediaBox(void* handle, Rectangle* box)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		*box = toRectangle(QPDFPageObjectHelper(pageOf(handle)).getMediaBox());
		return 1;
	});
}

// The size a viewer shows: the crop box (or media box), turned by /Rotate.
PTX_API int32_t PtxPdf_Page_GetSize(void* handle, Size* size)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFPageObjectHelper page(pageOf(handle));
		Rectangle r = toRectangle(page.getCropBox());
		QPDFObjectHandle rotate = page.getAttribute("/Rotate", false);
		int degrees = rotate.isInteger() ? int(((rotate.getIntValue() % 360) + 360) % 360) : 0;
		*size = Size{r.right - r.left, r.top - r.bottom};
		if (degrees == 90 || degrees == 270)
			std::swap(size->width, size->height);
		return 1;
	});
}

PTX_API void* PtxPdf_Page_GetContent(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& page = get<PdfObject>(handle, "page");
		checkOpen(page.doc);
		return new ContentObject(page.doc, page.oh);
	});
}
