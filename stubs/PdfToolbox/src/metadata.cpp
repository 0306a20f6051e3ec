// Stand-in for the native PdfToolbox library: document metadata (the Info dictionary).
#include "ptx.h"

using namespace ptx;

namespace
{
struct MetadataObject : PdfObject
{
	using PdfObject::PdfObject;
};

QPDFObjectHandle infoOf(void* handle)
{
	MetadataObject& m = get<MetadataObject>(handle, "metadata");
	checkOpen(m.doc);
	return m.oh;
}

size_t getText(void* handle, const char* key, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		QPDFObjectHandle value = infoOf(handle).getKey(key);
		return value.isString() ? putString(textOf(value), buffer, size) : 0;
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
} // namespace

PTX_API void* PtxPdf_Document_GetMetadata(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		QPDFObjectHandle trailer = doc->q().getTrailer();
		if (!trailer.getKey("/Info").isDictionary())
			trailer.replaceKey("/Info", doc->q().makeIndirectObject(QPDFObjectHandle::newDictionary()));
		return new MetadataObject(doc, trailer.getKey("/Info"));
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
