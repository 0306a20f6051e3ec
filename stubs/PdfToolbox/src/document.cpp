// Stand-in for the native PdfToolbox library: documents (open, create, write at close, FDF),
// encryption, page lists and pages.
#include "doc_shared.h"

#include <qpdf/Pipeline.hh>
#include <qpdf/Buffer.hh>
#include <qpdf/QPDFPageObjectHelper.hh>
#include <qpdf/QPDFWriter.hh>

#include <algorithm>
#include <set>

using namespace ptx;

PTX_API size_t Ptx_Sdk_GetProducerFullNameW(char16_t* buffer, size_t size);

namespace
{
struct EncryptionObject : Object
{
	std::string user, owner;
	int32_t permissions = 0;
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

const std::set<int> Conformances = {0x1000, 0x1100, 0x1200, 0x1300, 0x1400, 0x1500, 0x1600, 0x1700, 0x2000, 0x1411, 0x1412,
	0x1721, 0x1722, 0x1723, 0x1731, 0x1732, 0x1733};

// The markup annotations (PDF 32000 12.5.6.2) go to the FDF of CreateWithFdf.
const std::set<std::string> MarkupSubtypes = {"/Text", "/FreeText", "/Line", "/Square", "/Circle", "/Polygon", "/PolyLine",
	"/Highlight", "/Underline", "/Squiggly", "/StrikeOut", "/Stamp", "/Caret", "/Ink", "/FileAttachment", "/Sound", "/Redact"};

std::string versionOf(int conformance)
{
	return std::to_string(conformance >> 12) + "." + std::to_string((conformance >> 8) & 0xF);
}

std::string producer()
{
	std::u16string s(Ptx_Sdk_GetProducerFullNameW(nullptr, 0), u'\0');
	Ptx_Sdk_GetProducerFullNameW(&s[0], s.size());
	s.pop_back();
	return toUtf8(s);
}

// Moves the markup annotations (with their pop-ups) out of the pages into a new FDF document
// whose annotations carry the index of their page in /Page.
std::string extractFdf(Doc& doc)
{
	auto isMarkup = [](QPDFObjectHandle annot) {
		QPDFObjectHandle subtype = annot.getKey("/Subtype");
		return subtype.isName() && MarkupSubtypes.count(subtype.getName()) > 0;
	};
	std::vector<QPDFObjectHandle> moved;
	std::vector<QPDFObjectHandle> pages = doc.q().getAllPages();
	for (size_t i = 0; i < pages.size(); ++i)
	{
		QPDFObjectHandle pageAnnots = pages[i].getKey("/Annots");
		if (!pageAnnots.isArray())
			continue;
		QPDFObjectHandle kept = QPDFObjectHandle::newArray();
		for (auto& annot : pageAnnots.aitems())
		{
			bool popup = annot.getKey("/Subtype").isNameAndEquals("/Popup");
			if (!(isMarkup(annot) || (popup && isMarkup(annot.getKey("/Parent")))))
			{
				kept.appendItem(annot);
				continue;
			}
			// /P would drag the page (and through it the page tree) into the FDF.
			annot.removeKey("/P");
			annot.replaceKey("/Page", QPDFObjectHandle::newInteger(int64_t(i)));
			moved.push_back(annot.isIndirect() ? annot : doc.q().makeIndirectObject(annot));
		}
		pages[i].replaceKey("/Annots", kept);
	}
	QPDF fdf;
	fdf.emptyPDF();
	QPDFObjectHandle annots = QPDFObjectHandle::newArray();
	for (auto& annot : moved)
		annots.appendItem(fdf.copyForeignObject(annot));
	QPDFObjectHandle root = fdf.getRoot();
	root.removeKey("/Type");
	root.removeKey("/Pages");
	root.replaceKey("/FDF", QPDFObjectHandle::newDictionary());
	root.getKey("/FDF").replaceKey("/Annots", annots);
	QPDFWriter w(fdf);
	w.setOutputMemory();
	w.forcePDFVersion("1.2");
	w.write();
	std::shared_ptr<Buffer> buffer = w.getBufferSharedPointer();
	std::string bytes(reinterpret_cast<char*>(buffer->getBuffer()), buffer->getSize());
	bytes.replace(0, 8, "%FDF-1.2"); // the same length, so the offsets in the xref stay right
	return bytes;
}

void encrypt(QPDFWriter& w, const Doc& doc, const std::string& version)
{
	int32_t p = doc.permissions;
	bool accessibility = p & 512, extract = p & 16, assemble = p & 1024, annotate = p & 32, fill = p & 256, modify = p & 8;
	qpdf_r3_print_e print = (p & 2048) ? qpdf_r3p_full : (p & 4) ? qpdf_r3p_low : qpdf_r3p_none;
	const char* user = doc.userPassword.c_str();
	const char* owner = doc.ownerPassword.c_str();
	if (version >= "1.7")
		w.setR6EncryptionParameters(user, owner, accessibility, extract, assemble, annotate, fill, modify, print, true);
	else if (version >= "1.5")
		w.setR4EncryptionParametersInsecure(user, owner, accessibility, extract, assemble, annotate, fill, modify, print, true,
			version >= "1.6");
	else
		w.setR3EncryptionParametersInsecure(user, owner, accessibility, extract, assemble, annotate, fill, modify, print);
	w.setMinimumPDFVersion(version);
}

void writeDocument(Doc& doc)
{
	for (auto& step : doc.beforeWrite)
		step(doc);
	QPDF& q = doc.q();
	QPDFObjectHandle info = q.getTrailer().getKey("/Info");
	info.replaceKey("/Producer", textString(producer()));
	info.replaceKey("/ModDate", QPDFObjectHandle::newString(nowPdfDate()));
	if (doc.conformance & 0xFF)
		recordPdfA(doc, (doc.conformance >> 4) & 0xF, doc.conformance & 0xF);
	if (doc.fdfOutput)
	{
		std::string fdf = extractFdf(doc);
		doc.fdfOutput->write(reinterpret_cast<const unsigned char*>(fdf.data()), fdf.size());
	}
	QPDFWriter w(q);
	DescriptorPipeline pipeline(*doc.output);
	w.setOutputPipeline(&pipeline);
	std::string version = versionOf(doc.conformance);
	if (doc.encrypt)
		encrypt(w, doc, version);
	else
		w.forcePDFVersion(version);
	w.write();
}

std::shared_ptr<Doc> readDocument(const StreamDescriptor* stream, const char16_t* password)
{
	auto doc = std::make_shared<Doc>();
	doc->input = readAll(stream);
	doc->pdf = std::make_shared<QPDF>();
	doc->q().setSuppressWarnings(true);
	doc->q().processMemoryFile("input.pdf", doc->input.data(), doc->input.size(), password ? toUtf8(password).c_str() : nullptr);
	doc->q().getAllPages();
	return doc;
}

// Puts the annotations of an FDF onto the pages their /Page names.
void mergeFdf(const DocPtr& doc, const StreamDescriptor* stream)
{
	DocPtr fdf = readDocument(stream, nullptr);
	QPDFObjectHandle annots = fdf->q().getRoot().getKey("/FDF").getKey("/Annots");
	if (!annots.isArray())
		fail(Corrupt, "The FDF has no annotations array.");
	std::vector<QPDFObjectHandle> pages = doc->q().getAllPages();
	for (auto& annot : annots.aitems())
	{
		QPDFObjectHandle index = annot.getKey("/Page");
		if (!index.isInteger() || index.getIntValue() < 0 || size_t(index.getIntValue()) >= pages.size())
			fail(Corrupt, "An FDF annotation names a page the document does not have.");
		QPDFObjectHandle page = pages[size_t(index.getIntValue())];
		QPDFObjectHandle copy = copyForeign(doc, fdf, annot);
		copy.removeKey("/Page");
		copy.replaceKey("/P", page);
		if (!page.getKey("/Annots").isArray())
			page.replaceKey("/Annots", QPDFObjectHandle::newArray());
		page.getKey("/Annots").appendItem(copy);
	}
}

DocPtr createDocument(const StreamDescriptor* stream, const int32_t* conformance, void* encryption)
{
	auto doc = std::make_shared<Doc>();
	doc->conformance = conformance ? *conformance : 0x1700;
	if (!Conformances.count(doc->conformance))
		fail(IllegalArgument, "The conformance is not valid.");
	if (encryption)
	{
		EncryptionObject& e = get<EncryptionObject>(encryption, "encryption");
		if (doc->conformance & 0xFF)
			fail(Conformance, "PDF/A does not allow encryption.");
		doc->encrypt = true;
		doc->userPassword = e.user;
		doc->ownerPassword = e.owner;
		doc->permissions = e.permissions;
	}
	doc->output.reset(new OutputStream(stream));
	doc->pdf = std::make_shared<QPDF>();
	doc->q().emptyPDF();
	doc->q().getTrailer().replaceKey("/Info", doc->q().makeIndirectObject(QPDFObjectHandle::newDictionary()));
	return doc;
}

QPDFObjectHandle pageOf(void* handle)
{
	PdfObject& page = get<PdfObject>(handle, "page");
	checkOpen(page.doc);
	return page.oh;
}

PageListObject& listOf(void* handle)
{
	PageListObject& list = get<PageListObject>(handle, "page list");
	checkOpen(list.doc);
	return list;
}

// Writes a page box that is not inherited; 0 with no error when the page has none.
int32_t getBox(void* handle, const char* key, Rectangle* box)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle value = pageOf(handle).getKey(key);
		if (value.isNull())
			return 0;
		*box = toRectangle(value);
		return 1;
	});
}

void addPages(PageListObject& list, const std::vector<QPDFObjectHandle>& added)
{
	auto pages = list.pages();
	for (auto& page : added)
		if (std::any_of(pages.begin(), pages.end(), [&](QPDFObjectHandle p) { return p.isSameObjectAs(page); }))
			fail(IllegalState, "The page is already in the list.");
	for (auto& page : added)
		if (list.live)
			list.doc->q().addPage(page, false);
		else
			list.fixed.push_back(page);
}
} // namespace

namespace ptx
{
std::string streamBytes(QPDFObjectHandle stream)
{
	std::shared_ptr<Buffer> data = stream.getStreamData(qpdf_dl_all);
	return std::string(reinterpret_cast<char*>(data->getBuffer()), data->getSize());
}

int conformanceOf(const DocPtr& doc)
{
	if (doc->conformance)
		return doc->conformance;
	std::string v = doc->q().getPDFVersion();
	int major = v.size() > 0 ? v[0] - '0' : 1, minor = v.size() > 2 ? v[2] - '0' : 7;
	QPDFObjectHandle xmp = doc->q().getRoot().getKey("/Metadata");
	return (major << 12) | (minor << 8) | (xmp.isStream() ? pdfaOf(streamBytes(xmp)) : 0);
}

void requireVersion(const DocPtr& doc, int version, const char* what)
{
	if ((conformanceOf(doc) & 0xFF00) < version)
		fail(Conformance, std::string(what) + " needs PDF " + versionOf(version) + " or later.");
}

DocPtr writableDocOf(void* documentHandle)
{
	DocPtr doc = docOf(documentHandle);
	if (!doc->output)
		fail(IllegalArgument, "The document was opened, not created: it is not writable.");
	return doc;
}
} // namespace ptx

// ---- Document

PTX_API void* PtxPdf_Document_OpenW(const StreamDescriptor* stream, const char16_t* password)
{
	return guard<void*>(nullptr, [&]() -> void* { return new DocumentObject(readDocument(stream, password)); });
}

PTX_API void* PtxPdf_Document_OpenWithFdfW(const StreamDescriptor* pdfStream, const StreamDescriptor* fdfStream,
	const char16_t* password)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = readDocument(pdfStream, password);
		mergeFdf(doc, fdfStream);
		return new DocumentObject(doc);
	});
}

PTX_API void* PtxPdf_Document_Create(const StreamDescriptor* stream, const int32_t* conformance, void* encryption)
{
	return guard<void*>(nullptr, [&]() -> void* { return new DocumentObject(createDocument(stream, conformance, encryption)); });
}

PTX_API void* PtxPdf_Document_CreateWithFdf(const StreamDescriptor* pdfStream, const StreamDescriptor* fdfStream,
	const int32_t* conformance, void* encryption)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = createDocument(pdfStream, conformance, encryption);
		doc->fdfOutput.reset(new OutputStream(fdfStream));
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
			doc->fdfOutput.reset();
		}
		doc->sources.clear();
		return 1;
	});
}

PTX_API int32_t PtxPdf_Document_GetConformance(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return conformanceOf(docOf(handle)); });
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
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(listOf(handle).pages().size()); });
}

PTX_API void* PtxPdf_PageList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PageListObject& list = listOf(handle);
		auto pages = list.pages();
		if (index < 0 || size_t(index) >= pages.size())
			fail(ItemNotFound, "The page index is out of range.");
		return new PdfObject(list.doc, pages[size_t(index)]);
	});
}

PTX_API void* PtxPdf_PageList_GetRange(void* handle, int32_t index, int32_t count)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PageListObject& list = listOf(handle);
		auto pages = list.pages();
		if (index < 0 || count < 0 || size_t(index) + size_t(count) > pages.size())
			fail(ItemNotFound, "The page range is out of range.");
		auto range = new PageListObject;
		range->doc = list.doc;
		range->fixed.assign(pages.begin() + index, pages.begin() + index + count);
		return range;
	});
}

PTX_API int32_t PtxPdf_PageList_Add(void* handle, void* pageHandle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PageListObject& list = listOf(handle);
		PdfObject& page = get<PdfObject>(pageHandle, "page");
		checkSameDocument(list.doc, page.doc, "page");
		addPages(list, {page.oh});
		return 1;
	});
}

PTX_API int32_t PtxPdf_PageList_AddRange(void* handle, void* otherHandle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PageListObject& list = listOf(handle);
		PageListObject& other = listOf(otherHandle);
		checkSameDocument(list.doc, other.doc, "page list");
		addPages(list, other.pages());
		return 1;
	});
}

// ---- Page

PTX_API void* PtxPdf_Page_Create(void* document, const Size* size)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = writableDocOf(document);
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

PTX_API int32_t PtxPdf_Page_GetBleedBox(void* handle, Rectangle* box)
{
	return getBox(handle, "/BleedBox", box);
}

PTX_API int32_t PtxPdf_Page_GetTrimBox(void* handle, Rectangle* box)
{
	return getBox(handle, "/TrimBox", box);
}

PTX_API int32_t PtxPdf_Page_GetArtBox(void* handle, Rectangle* box)
{
	return getBox(handle, "/ArtBox", box);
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

// The rectangle (usually one of the page's boxes) becomes the media box; the crop box goes.
PTX_API int32_t PtxPdf_Page_UpdateSize(void* handle, const Rectangle* rectangle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle page = pageOf(handle);
		if (!rectangle || !(rectangle->right > rectangle->left) || !(rectangle->top > rectangle->bottom))
			fail(IllegalArgument, "The rectangle must have a positive width and height.");
		page.replaceKey("/MediaBox", rectangleArray(*rectangle));
		page.removeKey("/CropBox");
		return 1;
	});
}

PTX_API int32_t PtxPdf_Page_Rotate(void* handle, int32_t rotation)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFPageObjectHelper page(pageOf(handle));
		if (rotation % 90 != 0 || rotation < 0 || rotation > 270)
			fail(IllegalArgument, "The rotation must be 0, 90, 180 or 270 degrees.");
		page.rotatePage(rotation, true);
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
