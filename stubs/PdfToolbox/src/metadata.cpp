// Stand-in for the native PdfToolbox library: document and page metadata (the Info dictionary and
// XMP), the custom Info entries (StringMap) and the PDF/A identification in the XMP.
#include "doc_shared.h"

#include <algorithm>
#include <cstdio>
#include <cstring>

using namespace ptx;

namespace
{
// A metadata: an Info dictionary (none for a page's) and the dictionary whose /Metadata is the XMP
// stream (the catalog, a page, or a private dictionary for metadata not yet given to anything).
struct MetadataObject : PdfObject
{
	mutable QPDFObjectHandle info, holder;
	MetadataObject(DocPtr d, QPDFObjectHandle i, QPDFObjectHandle h)
		: PdfObject(std::move(d), i.isDictionary() ? i : h.getKey("/Metadata")), info(i), holder(h)
	{
	}
	std::string xmp() const
	{
		QPDFObjectHandle stream = holder.getKey("/Metadata");
		return stream.isStream() ? streamBytes(stream) : "";
	}
};

struct StringMapObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle info;
};

// The Info keys, the XMP properties that hold the same, and whether the value is a date.
struct Entry
{
	const char* key;
	const char* property;
	bool date;
};
const Entry Entries[] = {{"/Title", "dc:title", false}, {"/Author", "dc:creator", false}, {"/Subject", "dc:description", false},
	{"/Keywords", "pdf:Keywords", false}, {"/Creator", "xmp:CreatorTool", false}, {"/Producer", "pdf:Producer", false},
	{"/CreationDate", "xmp:CreateDate", true}, {"/ModDate", "xmp:ModifyDate", true}, {"/Trapped", nullptr, false}};

const Entry* entryOf(const std::string& key)
{
	for (const Entry& e : Entries)
		if (key == e.key)
			return &e;
	return nullptr;
}

std::string unescapeXml(std::string s)
{
	static const std::pair<const char*, const char*> entities[] = {
		{"&lt;", "<"}, {"&gt;", ">"}, {"&quot;", "\""}, {"&apos;", "'"}, {"&amp;", "&"}};
	for (auto& e : entities)
		for (size_t at = 0; (at = s.find(e.first, at)) != std::string::npos; at += 1)
			s.replace(at, std::string(e.first).size(), e.second);
	return s;
}

std::string escapeXml(const std::string& s)
{
	std::string out;
	for (char c : s)
		out += c == '<' ? "&lt;" : c == '>' ? "&gt;" : c == '&' ? "&amp;" : c == '"' ? "&quot;" : std::string(1, c);
	return out;
}

// A simple XMP property: an attribute (name="value"), an element's text, or its first rdf:li.
bool xmpProperty(const std::string& xmp, const std::string& name, std::string* value)
{
	size_t at = xmp.find(name + "=\"");
	if (at != std::string::npos)
	{
		size_t start = at + name.size() + 2;
		*value = unescapeXml(xmp.substr(start, xmp.find('"', start) - start));
		return true;
	}
	at = xmp.find("<" + name);
	size_t close = xmp.find("</" + name + ">", at);
	if (at == std::string::npos || close == std::string::npos || !std::strchr("> \t\r\n", xmp[at + 1 + name.size()]))
		return false;
	std::string inner = xmp.substr(xmp.find('>', at) + 1, close - xmp.find('>', at) - 1);
	size_t li = inner.find("<rdf:li");
	if (li != std::string::npos)
	{
		size_t start = inner.find('>', li) + 1;
		inner = inner.substr(start, inner.find("</rdf:li>", start) - start);
	}
	*value = unescapeXml(inner);
	return true;
}

// "2024-05-06T07:08:09+02:00" (XMP) as "D:20240506070809+02'00'" (PDF), and back.
std::string pdfDateOfIso(const std::string& iso)
{
	std::string digits, zone;
	for (size_t i = 0; i < iso.size(); ++i)
		if (iso[i] >= '0' && iso[i] <= '9')
			digits += iso[i];
		else if (i >= 10 && (iso[i] == '+' || iso[i] == '-' || iso[i] == 'Z'))
		{
			zone = iso.substr(i);
			break;
		}
	if (zone.size() >= 6)
		zone = zone.substr(0, 3) + "'" + zone.substr(4, 2) + "'";
	return "D:" + digits.substr(0, 14) + zone;
}

std::string isoOfPdfDate(const std::string& pdf)
{
	Date d;
	if (!parsePdfDate(pdf, &d))
		return "";
	char buffer[64];
	int offset = d.offsetMinutes < 0 ? -d.offsetMinutes : d.offsetMinutes;
	std::snprintf(buffer, sizeof buffer, "%04d-%02d-%02dT%02d:%02d:%02d%c%02d:%02d", d.year, d.month, d.day, d.hour, d.minute,
		d.second, d.offsetMinutes < 0 ? '-' : '+', offset / 60, offset % 60);
	return buffer;
}

// The Info value of a key, or the XMP's when the metadata has no Info dictionary (a page's).
bool valueOf(const MetadataObject& m, const Entry& e, std::string* value)
{
	checkOpen(m.doc);
	if (m.info.isDictionary())
	{
		QPDFObjectHandle v = m.info.getKey(e.key);
		*value = textOf(v);
		return v.isString();
	}
	if (!xmpProperty(m.xmp(), e.property, value))
		return false;
	if (e.date)
		*value = pdfDateOfIso(*value);
	return true;
}

QPDFObjectHandle infoOf(void* handle)
{
	MetadataObject& m = get<MetadataObject>(handle, "metadata");
	checkOpen(m.doc);
	if (!m.info.isDictionary())
		fail(Unsupported, "Page metadata is XMP only; the stand-in cannot edit XMP properties (use Metadata.Create).");
	return m.info;
}

size_t getText(void* handle, const char* key, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		std::string value;
		return valueOf(get<MetadataObject>(handle, "metadata"), *entryOf(key), &value) ? putString(value, buffer, size) : 0;
	});
}

int32_t setText(void* handle, const char* key, const char16_t* value)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle info = infoOf(handle);
		if (value)
			info.replaceKey(key, textString(toUtf8(value)));
		else
			info.removeKey(key);
		return 1;
	});
}

int32_t getDate(void* handle, const char* key, Date* date)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		std::string value;
		if (!valueOf(get<MetadataObject>(handle, "metadata"), *entryOf(key), &value))
			return 0;
		if (!date || !parsePdfDate(value, date))
			fail(Corrupt, std::string("The date ") + key + " is malformed.");
		return 1;
	});
}

// XMP for the values of an Info dictionary.
std::string xmpOfInfo(QPDFObjectHandle info)
{
	std::string properties;
	for (const Entry& e : Entries)
	{
		QPDFObjectHandle v = info.getKey(e.key);
		if (!e.property || !v.isString())
			continue;
		std::string text = escapeXml(e.date ? isoOfPdfDate(v.getUTF8Value()) : v.getUTF8Value());
		std::string name = e.property;
		if (name == "dc:creator")
			text = "<rdf:Seq><rdf:li>" + text + "</rdf:li></rdf:Seq>";
		else if (name.compare(0, 3, "dc:") == 0)
			text = "<rdf:Alt><rdf:li xml:lang=\"x-default\">" + text + "</rdf:li></rdf:Alt>";
		properties += "<" + name + ">" + text + "</" + name + ">\n";
	}
	return "<?xpacket begin=\"\xEF\xBB\xBF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n"
		   "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">\n"
		   "<rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" "
		   "xmlns:pdf=\"http://ns.adobe.com/pdf/1.3/\" xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\">\n" +
		properties + "</rdf:Description>\n</rdf:RDF></x:xmpmeta>\n<?xpacket end=\"w\"?>";
}

QPDFObjectHandle xmpStream(QPDF& q, const std::string& xmp)
{
	QPDFObjectHandle stream = QPDFObjectHandle::newStream(&q, xmp);
	stream.getDict().replaceKey("/Type", QPDFObjectHandle::newName("/Metadata"));
	stream.getDict().replaceKey("/Subtype", QPDFObjectHandle::newName("/XML"));
	return stream;
}

// Free-standing metadata of a document: a new Info dictionary and XMP stream.
MetadataObject* newMetadata(const DocPtr& doc, QPDFObjectHandle info, const std::string& xmp)
{
	QPDFObjectHandle holder = QPDFObjectHandle::newDictionary();
	if (!xmp.empty())
		holder.replaceKey("/Metadata", xmpStream(doc->q(), xmp));
	return new MetadataObject(doc, doc->q().makeIndirectObject(info), holder);
}

StringMapObject& mapOf(void* handle)
{
	StringMapObject& map = get<StringMapObject>(handle, "string map");
	checkOpen(map.doc);
	return map;
}

// The custom Info keys, without the slash, in the dictionary's (sorted) order; iterators are indexes.
std::vector<std::string> customKeys(const StringMapObject& map)
{
	std::vector<std::string> keys;
	for (auto& key : map.info.getKeys())
		if (!entryOf(key))
			keys.push_back(key.substr(1));
	return keys;
}

std::string keyAt(const StringMapObject& map, int32_t it)
{
	auto keys = customKeys(map);
	if (it < 0 || size_t(it) >= keys.size())
		fail(IllegalArgument, "The iterator is out of range.");
	return "/" + keys[size_t(it)];
}
} // namespace

namespace ptx
{
int pdfaOf(const std::string& xmp)
{
	std::string part, level;
	if (!xmpProperty(xmp, "pdfaid:part", &part) || !xmpProperty(xmp, "pdfaid:conformance", &level))
		return 0;
	size_t code = std::string("BAU").find(level);
	return part.size() == 1 && part[0] >= '1' && part[0] <= '3' && code != std::string::npos ? (part[0] - '0') * 16 + int(code) + 1 : 0;
}

void recordPdfA(Doc& doc, int part, int level)
{
	QPDFObjectHandle root = doc.q().getRoot();
	std::string xmp = root.getKey("/Metadata").isStream() ? streamBytes(root.getKey("/Metadata"))
														  : xmpOfInfo(doc.q().getTrailer().getKey("/Info"));
	size_t end = xmp.rfind("</rdf:RDF>");
	if (end == std::string::npos)
		fail(Corrupt, "The document's XMP has no rdf:RDF element.");
	if (!pdfaOf(xmp))
		xmp.insert(end, "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\"><pdfaid:part>" +
				std::to_string(part) + "</pdfaid:part><pdfaid:conformance>" + std::string(1, "BAU"[level - 1]) +
				"</pdfaid:conformance></rdf:Description>\n");
	root.replaceKey("/Metadata", xmpStream(doc.q(), xmp));
}
} // namespace ptx

// ---- Metadata

PTX_API void* PtxPdf_Document_GetMetadata(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		QPDFObjectHandle trailer = doc->q().getTrailer();
		if (!trailer.getKey("/Info").isDictionary())
			trailer.replaceKey("/Info", doc->q().makeIndirectObject(QPDFObjectHandle::newDictionary()));
		return new MetadataObject(doc, trailer.getKey("/Info"), doc->q().getRoot());
	});
}

PTX_API int32_t PtxPdf_Document_SetMetadata(void* document, void* metadata)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		DocPtr doc = docOf(document);
		MetadataObject& m = get<MetadataObject>(metadata, "metadata");
		checkSameDocument(doc, m.doc, "metadata");
		QPDFObjectHandle xmp = m.holder.getKey("/Metadata");
		if (m.info.isDictionary())
			doc->q().getTrailer().replaceKey("/Info", m.info);
		if (xmp.isStream())
			doc->q().getRoot().replaceKey("/Metadata", xmp);
		else
			doc->q().getRoot().removeKey("/Metadata");
		return 1;
	});
}

PTX_API void* PtxPdf_Page_GetMetadata(void* page)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& p = get<PdfObject>(page, "page");
		checkOpen(p.doc);
		return p.oh.getKey("/Metadata").isStream() ? new MetadataObject(p.doc, QPDFObjectHandle::newNull(), p.oh) : nullptr;
	});
}

PTX_API int32_t PtxPdf_Page_SetMetadata(void* page, void* metadata)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& p = get<PdfObject>(page, "page");
		checkOpen(p.doc);
		if (!metadata)
		{
			p.oh.removeKey("/Metadata");
			return 1;
		}
		MetadataObject& m = get<MetadataObject>(metadata, "metadata");
		checkSameDocument(p.doc, m.doc, "metadata");
		requireVersion(p.doc, 0x1400, "Page metadata");
		QPDFObjectHandle xmp = m.holder.getKey("/Metadata");
		p.oh.replaceKey("/Metadata", xmp.isStream() ? xmp : xmpStream(p.doc->q(), xmpOfInfo(m.info)));
		return 1;
	});
}

PTX_API size_t PtxPdf_Metadata_GetTitleW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Title", buffer, size);
}

PTX_API int32_t PtxPdf_Metadata_SetTitleW(void* handle, const char16_t* value)
{
	return setText(handle, "/Title", value);
}

PTX_API size_t PtxPdf_Metadata_GetAuthorW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Author", buffer, size);
}

PTX_API int32_t PtxPdf_Metadata_SetAuthorW(void* handle, const char16_t* value)
{
	return setText(handle, "/Author", value);
}

PTX_API size_t PtxPdf_Metadata_GetSubjectW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Subject", buffer, size);
}

PTX_API int32_t PtxPdf_Metadata_SetSubjectW(void* handle, const char16_t* value)
{
	return setText(handle, "/Subject", value);
}

PTX_API size_t PtxPdf_Metadata_GetKeywordsW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Keywords", buffer, size);
}

PTX_API int32_t PtxPdf_Metadata_SetKeywordsW(void* handle, const char16_t* value)
{
	return setText(handle, "/Keywords", value);
}

PTX_API size_t PtxPdf_Metadata_GetCreatorW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Creator", buffer, size);
}

PTX_API int32_t PtxPdf_Metadata_SetCreatorW(void* handle, const char16_t* value)
{
	return setText(handle, "/Creator", value);
}

PTX_API size_t PtxPdf_Metadata_GetProducerW(void* handle, char16_t* buffer, size_t size)
{
	return getText(handle, "/Producer", buffer, size);
}

PTX_API int32_t PtxPdf_Metadata_GetCreationDate(void* handle, Date* date)
{
	return getDate(handle, "/CreationDate", date);
}

PTX_API int32_t PtxPdf_Metadata_SetCreationDate(void* handle, const Date* date)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle info = infoOf(handle);
		if (date)
			info.replaceKey("/CreationDate", QPDFObjectHandle::newString(formatPdfDate(*date)));
		else
			info.removeKey("/CreationDate");
		return 1;
	});
}

PTX_API int32_t PtxPdf_Metadata_GetModificationDate(void* handle, Date* date)
{
	return getDate(handle, "/ModDate", date);
}

PTX_API int32_t PtxPdf_Metadata_GetXmp(void* handle, StreamDescriptor* stream)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		MetadataObject& m = get<MetadataObject>(handle, "metadata");
		checkOpen(m.doc);
		if (!m.holder.getKey("/Metadata").isStream())
			return 0;
		fillStream(stream, m.xmp());
		return 1;
	});
}

PTX_API void* PtxPdf_Metadata_GetCustomEntries(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto map = new StringMapObject;
		map->info = infoOf(handle);
		map->doc = get<MetadataObject>(handle).doc;
		return map;
	});
}

// Metadata from an XMP packet; its Info dictionary takes the values the XMP has.
PTX_API void* PtxPdf_Metadata_Create(void* document, const StreamDescriptor* xmp)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		requireVersion(doc, 0x1400, "XMP metadata");
		std::string bytes = readAll(xmp);
		if (bytes.find("<rdf:RDF") == std::string::npos || bytes.find("</rdf:RDF>") == std::string::npos)
			fail(Corrupt, "The stream is not an XMP packet (it has no rdf:RDF element).");
		QPDFObjectHandle info = QPDFObjectHandle::newDictionary();
		for (const Entry& e : Entries)
		{
			std::string value;
			if (e.property && xmpProperty(bytes, e.property, &value))
				info.replaceKey(e.key, e.date ? QPDFObjectHandle::newString(pdfDateOfIso(value)) : textString(value));
		}
		return newMetadata(doc, info, bytes);
	});
}

PTX_API void* PtxPdf_Metadata_Copy(void* document, void* metadata)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		MetadataObject& m = get<MetadataObject>(metadata, "metadata");
		checkOpen(m.doc);
		requireVersion(doc, conformanceOf(m.doc) & 0xFF00, "Copying this metadata");
		QPDFObjectHandle info = m.info.isDictionary() ? QPDFObjectHandle::parse(m.info.unparseResolved())
													  : QPDFObjectHandle::newDictionary();
		return newMetadata(doc, info, m.xmp());
	});
}

// ---- StringMap (the custom entries of an Info dictionary)

PTX_API int32_t Ptx_StringMap_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(customKeys(mapOf(handle)).size()); });
}

PTX_API int32_t Ptx_StringMap_GetBegin(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		mapOf(handle);
		return 0;
	});
}

PTX_API int32_t Ptx_StringMap_GetEnd(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t { return int32_t(customKeys(mapOf(handle)).size()); });
}

PTX_API int32_t Ptx_StringMap_GetNext(void* handle, int32_t it)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		if (it < 0 || size_t(it) >= customKeys(mapOf(handle)).size())
			fail(IllegalArgument, "The iterator is out of range.");
		return it + 1;
	});
}

PTX_API int32_t Ptx_StringMap_GetW(void* handle, const char16_t* key)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		auto keys = customKeys(mapOf(handle));
		auto found = std::find(keys.begin(), keys.end(), toUtf8(key));
		if (!key || found == keys.end())
			fail(ItemNotFound, "The key is not in the map.");
		return int32_t(found - keys.begin());
	});
}

PTX_API size_t Ptx_StringMap_GetKeyW(void* handle, int32_t it, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t { return putString(keyAt(mapOf(handle), it).substr(1), buffer, size); });
}

// 0 with no error for a value that is not a string.
PTX_API size_t Ptx_StringMap_GetValueW(void* handle, int32_t it, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		StringMapObject& map = mapOf(handle);
		QPDFObjectHandle value = map.info.getKey(keyAt(map, it));
		return value.isString() ? putString(textOf(value), buffer, size) : 0;
	});
}

PTX_API int32_t Ptx_StringMap_SetW(void* handle, const char16_t* key, const char16_t* value)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		StringMapObject& map = mapOf(handle);
		std::string name = "/" + toUtf8(key);
		if (!key || name.size() == 1 || entryOf(name))
			fail(IllegalArgument, "The key must be a custom entry's name, not empty or a standard Info entry.");
		if (!value)
			fail(IllegalArgument, "The value must not be null.");
		map.info.replaceKey(name, textString(toUtf8(value)));
		return 1;
	});
}

PTX_API int32_t Ptx_StringMap_Remove(void* handle, int32_t it)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		StringMapObject& map = mapOf(handle);
		map.info.removeKey(keyAt(map, it));
		return 1;
	});
}

PTX_API int32_t Ptx_StringMap_Clear(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		StringMapObject& map = mapOf(handle);
		for (auto& key : customKeys(map))
			map.info.removeKey("/" + key);
		return 1;
	});
}
