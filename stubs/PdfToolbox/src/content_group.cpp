// Stand-in for the native PdfToolbox library: groups (form XObjects): create, copy from a page,
// size, content, isolated and knockout.
#include "content_shared.h"

#include <qpdf/QPDFMatrix.hh>
#include <qpdf/QPDFPageObjectHelper.hh>

using namespace ptx;

namespace ptx
{
Rectangle formBox(QPDFObjectHandle form)
{
	Rectangle b = toRectangle(form.getDict().getKey("/BBox"));
	QPDFObjectHandle matrix = form.getDict().getKey("/Matrix");
	if (!matrix.isMatrix())
		return b;
	auto r = QPDFMatrix(matrix.getArrayAsMatrix()).transformRectangle(QPDFObjectHandle::Rectangle(b.left, b.bottom, b.right, b.top));
	return Rectangle{r.llx, r.lly, r.urx, r.ury};
}
} // namespace ptx

namespace
{
PdfObject& groupOf(void* handle)
{
	PdfObject& g = get<PdfObject>(handle, "group");
	checkOpen(g.doc);
	if (!g.oh.isStream() || !g.oh.getDict().getKey("/Subtype").isNameAndEquals("/Form"))
		fail(IllegalArgument, "The group is not a form XObject.");
	return g;
}

int32_t getFlag(void* handle, const char* key)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle flag = groupOf(handle).oh.getDict().getKey("/Group").getKeyIfDict(key);
		return flag.isBool() && flag.getBoolValue();
	});
}

// Sets /I or /K of the group's transparency group attributes, adding them when needed.
int32_t setFlag(void* handle, const char* key, int32_t value)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle dict = groupOf(handle).oh.getDict();
		if (!dict.getKey("/Group").isDictionary())
		{
			QPDFObjectHandle attributes = QPDFObjectHandle::newDictionary();
			attributes.replaceKey("/Type", QPDFObjectHandle::newName("/Group"));
			attributes.replaceKey("/S", QPDFObjectHandle::newName("/Transparency"));
			dict.replaceKey("/Group", attributes);
		}
		dict.getKey("/Group").replaceKey(key, QPDFObjectHandle::newBool(value != 0));
		return 1;
	});
}
} // namespace

PTX_API void* PtxPdfContent_Group_Create(void* document, const Size* size)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (!(size->width > 0 && size->height > 0))
			fail(IllegalArgument, "The group size must be positive.");
		QPDFObjectHandle form = QPDFObjectHandle::newStream(&doc->q(), "");
		QPDFObjectHandle dict = form.getDict();
		dict.replaceKey("/Type", QPDFObjectHandle::newName("/XObject"));
		dict.replaceKey("/Subtype", QPDFObjectHandle::newName("/Form"));
		dict.replaceKey("/BBox", rectangleArray(Rectangle{0, 0, size->width, size->height}));
		dict.replaceKey("/Resources", QPDFObjectHandle::newDictionary());
		return new PdfObject(doc, form);
	});
}

// The page's content and resources as a form XObject (turned as the page is shown). The form holds
// content only, so the page's annotations, links and form fields stay out of it whatever the options.
PTX_API void* PtxPdfContent_Group_CopyFromPage(void* document, void* pageHandle, void* options)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		PdfObject& page = get<PdfObject>(pageHandle, "page");
		checkOpen(page.doc);
		if (!page.oh.isPageObject())
			fail(IllegalArgument, "The page is not a page.");
		page.doc->q().pushInheritedAttributesToPage();
		QPDFObjectHandle form = QPDFPageObjectHelper(page.oh).getFormXObjectForPage(true);
		return new PdfObject(doc, copyForeign(doc, page.doc, form));
	});
}

PTX_API int32_t PtxPdfContent_Group_GetSize(void* handle, Size* size)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		Rectangle b = formBox(groupOf(handle).oh);
		*size = Size{b.right - b.left, b.top - b.bottom};
		return 1;
	});
}

PTX_API void* PtxPdfContent_Group_GetContent(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& g = groupOf(handle);
		return new ContentObject(g.doc, g.oh);
	});
}

PTX_API int32_t PtxPdfContent_Group_GetIsolated(void* handle)
{
	return getFlag(handle, "/I");
}

PTX_API int32_t PtxPdfContent_Group_SetIsolated(void* handle, int32_t isolated)
{
	return setFlag(handle, "/I", isolated);
}

PTX_API int32_t PtxPdfContent_Group_GetKnockout(void* handle)
{
	return getFlag(handle, "/K");
}

PTX_API int32_t PtxPdfContent_Group_SetKnockout(void* handle, int32_t knockout)
{
	return setFlag(handle, "/K", knockout);
}
