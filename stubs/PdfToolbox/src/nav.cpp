// Stand-in for the native PdfToolbox library: navigation (destinations, named destinations, the open
// destination, the outline, and a page's links: web, internal and embedded PDF links).
#include "ptx.h"

#include <qpdf/QPDFEmbeddedFileDocumentHelper.hh>
#include <qpdf/QPDFFileSpecObjectHelper.hh>
#include <qpdf/QPDFNameTreeObjectHelper.hh>
#include <qpdf/QPDFPageObjectHelper.hh>

#include <algorithm>
#include <set>

using namespace ptx;

namespace
{
// A destination: a name or string (a named destination) or an array [page /Kind numbers...].
struct DestinationObject : PdfObject
{
	using PdfObject::PdfObject;
};

// The children of an outline item, or the top level of the outline (parent is the /Outlines dictionary
// or null when the document has none).
struct OutlineListObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle parent;
	std::vector<QPDFObjectHandle> items() const
	{
		std::vector<QPDFObjectHandle> out;
		std::set<QPDFObjGen> seen;
		if (!parent.isDictionary())
			return out;
		for (QPDFObjectHandle item = parent.getKey("/First"); item.isDictionary(); item = item.getKey("/Next"))
		{
			if (item.isIndirect() && !seen.insert(item.getObjGen()).second)
				break;
			out.push_back(item);
		}
		return out;
	}
};

struct OutlineItemObject : PdfObject
{
	using PdfObject::PdfObject;
};

// The links among a page's annotations, a live view.
struct LinkListObject : Object
{
	DocPtr doc;
	mutable QPDFObjectHandle page;
	std::vector<QPDFObjectHandle> links() const
	{
		std::vector<QPDFObjectHandle> out;
		QPDFObjectHandle annots = page.getKey("/Annots");
		if (annots.isArray())
			for (auto& a : annots.aitems())
				if (a.isDictionary() && a.getKey("/Subtype").isNameAndEquals("/Link"))
					out.push_back(a);
		return out;
	}
};

template <class T> const T& at(const std::vector<T>& items, int32_t index)
{
	if (index < 0 || size_t(index) >= items.size())
		fail(ItemNotFound, "The index is out of range.");
	return items[size_t(index)];
}

// ---- destinations

// The destination value of a /Dest entry or a GoTo action's /D; null if there is none.
QPDFObjectHandle destinationIn(QPDFObjectHandle holder)
{
	QPDFObjectHandle dest = holder.getKey("/Dest");
	QPDFObjectHandle action = holder.getKey("/A");
	if (dest.isNull() && action.isDictionary() && action.getKey("/S").isNameAndEquals("/GoTo"))
		dest = action.getKey("/D");
	return dest.isArray() || dest.isName() || dest.isString() ? dest : QPDFObjectHandle::newNull();
}

void* newDestination(const DocPtr& doc, QPDFObjectHandle dest)
{
	return dest.isNull() ? nullptr : new DestinationObject(doc, dest);
}

DestinationObject& destinationOf(void* handle)
{
	DestinationObject& d = get<DestinationObject>(handle, "destination");
	checkOpen(d.doc);
	return d;
}

std::string kindOf(QPDFObjectHandle dest)
{
	return dest.isArray() && dest.getArrayItem(1).isName() ? dest.getArrayItem(1).getName() : std::string();
}

int32_t destinationType(QPDFObjectHandle dest)
{
	if (!dest.isArray())
		return 1;
	std::string kind = kindOf(dest);
	if (kind == "/XYZ")
		return 3;
	if (kind == "/Fit" || kind == "/FitB")
		return 4;
	if (kind == "/FitH" || kind == "/FitBH")
		return 5;
	if (kind == "/FitV" || kind == "/FitBV")
		return 6;
	return kind == "/FitR" ? 7 : 2;
}

// The array a destination leads to: itself, or for a named one its entry in the catalog's /Dests
// (names) or in the /Names /Dests name tree (strings), which may be a dictionary with /D.
QPDFObjectHandle resolve(const DestinationObject& d)
{
	if (d.oh.isArray())
		return d.oh;
	QPDFObjectHandle root = d.doc->q().getRoot();
	QPDFObjectHandle value;
	if (d.oh.isName())
		value = root.getKey("/Dests").getKeyIfDict(d.oh.getName());
	else if (root.getKey("/Names").getKeyIfDict("/Dests").isDictionary())
		QPDFNameTreeObjectHelper(root.getKey("/Names").getKey("/Dests"), d.doc->q()).findObject(d.oh.getUTF8Value(), value);
	if (value.isDictionary())
		value = value.getKey("/D");
	if (!value.isArray())
		fail(ItemNotFound, "The named destination " + (d.oh.isName() ? d.oh.getName() : d.oh.getUTF8Value()) + " is not defined.");
	return value;
}

// A new destination [page kind numbers...] to a page of the document.
void* createDestination(void* document, void* pageHandle, const std::string& kind, const std::vector<double>& numbers)
{
	DocPtr doc = docOf(document);
	PdfObject& page = get<PdfObject>(pageHandle, "page");
	checkSameDocument(doc, page.doc, "page");
	QPDFObjectHandle dest = QPDFObjectHandle::newArray();
	dest.appendItem(page.oh);
	dest.appendItem(QPDFObjectHandle::newName(kind));
	for (double n : numbers)
		dest.appendItem(QPDFObjectHandle::newReal(n, 4, true));
	return new DestinationObject(doc, dest);
}

// A /Fit, /FitH (at the top of the crop box) or /FitV (at its left) destination, or its /FitB... form
// when fitting the actual content.
void* createFitDestination(void* document, void* pageHandle, int32_t fitActualContent, const std::string& kind)
{
	return guard<void*>(nullptr, [&]() -> void* {
		std::vector<double> numbers;
		if (kind != "/Fit")
		{
			Rectangle crop = toRectangle(QPDFPageObjectHelper(get<PdfObject>(pageHandle, "page").oh).getCropBox());
			numbers.push_back(kind == "/FitH" ? crop.top : crop.left);
		}
		return createDestination(document, pageHandle, fitActualContent ? "/FitB" + kind.substr(4) : kind, numbers);
	});
}

int32_t getFitActualContent(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return kindOf(destinationOf(handle).oh).compare(0, 5, "/FitB") == 0; });
}

// ---- links

PdfObject& linkOf(void* handle)
{
	PdfObject& link = get<PdfObject>(handle, "link");
	checkOpen(link.doc);
	if (!link.oh.isDictionary() || !link.oh.getKey("/Subtype").isNameAndEquals("/Link"))
		fail(IllegalArgument, "The annotation is not a link.");
	return link;
}

// The link's action if it is of the kind (/URI, /GoToE), else fails.
QPDFObjectHandle actionOf(void* handle, const std::string& kind)
{
	QPDFObjectHandle action = linkOf(handle).oh.getKey("/A");
	if (!action.isDictionary() || !action.getKey("/S").isNameAndEquals(kind))
		fail(IllegalArgument, "The link has no " + kind.substr(1) + " action.");
	return action;
}

// A new /Link annotation with the action, on the bounding box of the quadrilaterals (or on the rectangle
// when there are none).
void* createLink(const DocPtr& doc, const Rectangle* rectangle, void* quadrilaterals, QPDFObjectHandle action)
{
	QPDFObjectHandle link = QPDFObjectHandle::newDictionary();
	Rectangle box;
	if (quadrilaterals)
	{
		auto& quads = get<QuadrilateralListObject>(quadrilaterals, "active area").items;
		if (quads.empty())
			fail(IllegalArgument, "The active area must hold at least one quadrilateral.");
		box = Rectangle{quads[0].p1.x, quads[0].p1.y, quads[0].p1.x, quads[0].p1.y};
		QPDFObjectHandle points = QPDFObjectHandle::newArray();
		for (auto& q : quads)
			for (const Point& p : {q.p1, q.p2, q.p3, q.p4})
			{
				box = Rectangle{std::min(box.left, p.x), std::min(box.bottom, p.y), std::max(box.right, p.x), std::max(box.top, p.y)};
				points.appendItem(QPDFObjectHandle::newReal(p.x, 4, true));
				points.appendItem(QPDFObjectHandle::newReal(p.y, 4, true));
			}
		link.replaceKey("/QuadPoints", points);
	}
	else
	{
		if (!rectangle)
			fail(IllegalArgument, "The bounding box must not be null.");
		box = toRectangle(rectangleArray(*rectangle));
	}
	link.replaceKey("/Type", QPDFObjectHandle::newName("/Annot"));
	link.replaceKey("/Subtype", QPDFObjectHandle::newName("/Link"));
	link.replaceKey("/Rect", rectangleArray(box));
	link.replaceKey("/Border", QPDFObjectHandle::parse("[0 0 0]"));
	link.replaceKey("/A", action);
	return new PdfObject(doc, doc->q().makeIndirectObject(link));
}

QPDFObjectHandle webAction(const char16_t* uri)
{
	if (!uri)
		fail(IllegalArgument, "The URI must not be null.");
	QPDFObjectHandle action = QPDFObjectHandle::parse("<< /S /URI >>");
	action.replaceKey("/URI", QPDFObjectHandle::newString(toUtf8(uri)));
	return action;
}

QPDFObjectHandle goToAction(const DocPtr& doc, void* target)
{
	DestinationObject& d = destinationOf(target);
	checkSameDocument(doc, d.doc, "destination");
	QPDFObjectHandle action = QPDFObjectHandle::parse("<< /S /GoTo >>");
	action.replaceKey("/D", d.oh);
	return action;
}

// Puts the file specification into the /Names /EmbeddedFiles name tree (under its file name, made unique)
// unless it is there already, and returns its name there.
std::string registerEmbeddedFile(const DocPtr& doc, QPDFObjectHandle fileSpec)
{
	QPDFEmbeddedFileDocumentHelper files(doc->q());
	for (auto& entry : files.getEmbeddedFiles())
		if (entry.second->getObjectHandle().isSameObjectAs(fileSpec))
			return entry.first;
	std::string base = QPDFFileSpecObjectHelper(fileSpec).getFilename();
	std::string name = base;
	for (int n = 2; files.getEmbeddedFile(name); ++n)
		name = base + " (" + std::to_string(n) + ")";
	files.replaceEmbeddedFile(name, QPDFFileSpecObjectHelper(fileSpec));
	return name;
}

// A GoToE action to the first page of an embedded PDF, named in the EmbeddedFiles name tree.
QPDFObjectHandle embeddedAction(const DocPtr& doc, void* fileReference)
{
	PdfObject& file = get<PdfObject>(fileReference, "file reference");
	checkSameDocument(doc, file.doc, "file reference");
	if (!file.oh.isIndirect() || !file.oh.isDictionary() || !file.oh.getKey("/EF").getKeyIfDict("/F").isStream())
		fail(IllegalArgument, "The file reference is not an embedded file.");
	QPDFObjectHandle action = QPDFObjectHandle::parse("<< /S /GoToE /D [0 /Fit] /T << /R /C >> >>");
	action.getKey("/T").replaceKey("/N", textString(registerEmbeddedFile(doc, file.oh)));
	return action;
}

// The embedded file a GoToE action opens, by its name in the EmbeddedFiles name tree; null if not found.
QPDFObjectHandle embeddedFileOf(const DocPtr& doc, QPDFObjectHandle action)
{
	auto file = QPDFEmbeddedFileDocumentHelper(doc->q()).getEmbeddedFile(textOf(action.getKey("/T").getKeyIfDict("/N")));
	return file ? file->getObjectHandle() : QPDFObjectHandle::newNull();
}

int32_t flags(void* handle)
{
	QPDFObjectHandle f = linkOf(handle).oh.getKey("/F");
	return f.isInteger() ? int32_t(f.getIntValue()) : 0;
}
} // namespace

// ---- Destinations

PTX_API int32_t PtxPdfNav_Destination_GetType(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return destinationType(destinationOf(handle).oh); });
}

PTX_API int32_t PtxPdfNav_DirectDestination_GetType(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return destinationType(destinationOf(handle).oh) - 2; });
}

PTX_API void* PtxPdfNav_Destination_GetTarget(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DestinationObject& d = destinationOf(handle);
		return new DestinationObject(d.doc, resolve(d));
	});
}

PTX_API void* PtxPdfNav_DirectDestination_GetPage(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DestinationObject& d = destinationOf(handle);
		QPDFObjectHandle page = resolve(d).getArrayItem(0);
		if (!page.isIndirect() || !page.isPageObject())
			fail(Corrupt, "The destination does not name a page of this document.");
		return new PdfObject(d.doc, page);
	});
}

PTX_API void* PtxPdfNav_FitPageDestination_Create(void* document, void* page, int32_t fitActualContent)
{
	return createFitDestination(document, page, fitActualContent, "/Fit");
}

PTX_API void* PtxPdfNav_FitWidthDestination_Create(void* document, void* page, int32_t fitActualContent)
{
	return createFitDestination(document, page, fitActualContent, "/FitH");
}

PTX_API void* PtxPdfNav_FitHeightDestination_Create(void* document, void* page, int32_t fitActualContent)
{
	return createFitDestination(document, page, fitActualContent, "/FitV");
}

PTX_API int32_t PtxPdfNav_FitPageDestination_GetFitActualContent(void* handle)
{
	return getFitActualContent(handle);
}

PTX_API int32_t PtxPdfNav_FitWidthDestination_GetFitActualContent(void* handle)
{
	return getFitActualContent(handle);
}

PTX_API int32_t PtxPdfNav_FitHeightDestination_GetFitActualContent(void* handle)
{
	return getFitActualContent(handle);
}

PTX_API void* PtxPdfNav_FitRectangleDestination_Create(void* document, void* page, const Rectangle* rectangle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		if (!rectangle)
			fail(IllegalArgument, "The rectangle must not be null.");
		Rectangle r = toRectangle(rectangleArray(*rectangle));
		return createDestination(document, page, "/FitR", {r.left, r.bottom, r.right, r.top});
	});
}

PTX_API int32_t PtxPdfNav_FitRectangleDestination_GetRectangle(void* handle, Rectangle* rectangle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle dest = destinationOf(handle).oh;
		if (kindOf(dest) != "/FitR" || dest.getArrayNItems() < 6)
			fail(Corrupt, "The destination has no rectangle.");
		auto items = dest.getArrayAsVector();
		*rectangle = toRectangle(QPDFObjectHandle::newArray(std::vector<QPDFObjectHandle>(items.begin() + 2, items.begin() + 6)));
		return 1;
	});
}

// ---- Open destination (the catalog's /OpenAction, a destination array or a GoTo action)

PTX_API void* PtxPdf_Document_GetOpenDestination(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		QPDFObjectHandle open = doc->q().getRoot().getKey("/OpenAction");
		if (open.isArray())
			return newDestination(doc, open);
		QPDFObjectHandle holder = QPDFObjectHandle::newDictionary();
		holder.replaceKey("/A", open);
		return newDestination(doc, destinationIn(holder));
	});
}

PTX_API int32_t PtxPdf_Document_SetOpenDestination(void* document, void* destination)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		DocPtr doc = docOf(document);
		QPDFObjectHandle root = doc->q().getRoot();
		if (!destination)
			root.removeKey("/OpenAction");
		else
		{
			QPDFObjectHandle action = goToAction(doc, destination);
			root.replaceKey("/OpenAction", action.getKey("/D").isArray() ? action.getKey("/D") : action);
		}
		return 1;
	});
}

// ---- Outline

PTX_API void* PtxPdf_Document_GetOutline(void* document)
{
	return guard<void*>(nullptr, [&]() -> void* {
		auto list = new OutlineListObject;
		list->doc = docOf(document);
		list->parent = list->doc->q().getRoot().getKey("/Outlines");
		return list;
	});
}

PTX_API int32_t PtxPdfNav_OutlineItemList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		OutlineListObject& list = get<OutlineListObject>(handle, "outline item list");
		checkOpen(list.doc);
		return int32_t(list.items().size());
	});
}

PTX_API void* PtxPdfNav_OutlineItemList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		OutlineListObject& list = get<OutlineListObject>(handle, "outline item list");
		checkOpen(list.doc);
		return new OutlineItemObject(list.doc, at(list.items(), index));
	});
}

PTX_API size_t PtxPdfNav_OutlineItem_GetTitleW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		OutlineItemObject& item = get<OutlineItemObject>(handle, "outline item");
		checkOpen(item.doc);
		return putString(textOf(item.oh.getKey("/Title")), buffer, size);
	});
}

PTX_API void* PtxPdfNav_OutlineItem_GetDestination(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		OutlineItemObject& item = get<OutlineItemObject>(handle, "outline item");
		checkOpen(item.doc);
		return newDestination(item.doc, destinationIn(item.oh));
	});
}

PTX_API void* PtxPdfNav_OutlineItem_GetChildren(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		OutlineItemObject& item = get<OutlineItemObject>(handle, "outline item");
		checkOpen(item.doc);
		auto list = new OutlineListObject;
		list->doc = item.doc;
		list->parent = item.oh;
		return list;
	});
}

// ---- Link lists

PTX_API void* PtxPdf_Page_GetLinks(void* page)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& p = get<PdfObject>(page, "page");
		checkOpen(p.doc);
		auto list = new LinkListObject;
		list->doc = p.doc;
		list->page = p.oh;
		return list;
	});
}

PTX_API int32_t PtxPdfNav_LinkList_GetCount(void* handle)
{
	return guard<int32_t>(-1, [&]() -> int32_t {
		LinkListObject& list = get<LinkListObject>(handle, "link list");
		checkOpen(list.doc);
		return int32_t(list.links().size());
	});
}

PTX_API void* PtxPdfNav_LinkList_Get(void* handle, int32_t index)
{
	return guard<void*>(nullptr, [&]() -> void* {
		LinkListObject& list = get<LinkListObject>(handle, "link list");
		checkOpen(list.doc);
		return new PdfObject(list.doc, at(list.links(), index));
	});
}

PTX_API int32_t PtxPdfNav_LinkList_Add(void* handle, void* linkHandle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		LinkListObject& list = get<LinkListObject>(handle, "link list");
		PdfObject& link = linkOf(linkHandle);
		checkSameDocument(list.doc, link.doc, "link");
		auto links = list.links();
		if (link.oh.hasKey("/P") || std::any_of(links.begin(), links.end(), [&](QPDFObjectHandle l) { return l.isSameObjectAs(link.oh); }))
			fail(IllegalState, "The link is already on a page.");
		if (!list.page.getKey("/Annots").isArray())
			list.page.replaceKey("/Annots", QPDFObjectHandle::newArray());
		list.page.getKey("/Annots").appendItem(link.oh);
		link.oh.replaceKey("/P", list.page);
		return 1;
	});
}

// ---- Link

PTX_API int32_t PtxPdfNav_Link_GetType(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle link = linkOf(handle).oh;
		QPDFObjectHandle action = link.getKey("/A");
		if (action.isDictionary())
		{
			QPDFObjectHandle s = action.getKey("/S");
			return s.isNameAndEquals("/GoTo") ? 1 : s.isNameAndEquals("/URI") ? 2 : s.isNameAndEquals("/GoToE") ? 3 : 0;
		}
		return link.hasKey("/Dest") ? 1 : 0;
	});
}

PTX_API void* PtxPdfNav_Link_GetActiveArea(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		QPDFObjectHandle link = linkOf(handle).oh;
		auto list = std::make_unique<QuadrilateralListObject>();
		QPDFObjectHandle points = link.getKey("/QuadPoints");
		if (points.isArray() && points.getArrayNItems() > 0 && points.getArrayNItems() % 8 == 0)
		{
			std::vector<double> v;
			for (auto& n : points.aitems())
				v.push_back(n.isNumber() ? n.getNumericValue() : 0);
			for (size_t i = 0; i < v.size(); i += 8)
				list->items.push_back(Quadrilateral{{v[i], v[i + 1]}, {v[i + 2], v[i + 3]}, {v[i + 4], v[i + 5]}, {v[i + 6], v[i + 7]}});
		}
		else
		{
			Rectangle r = toRectangle(link.getKey("/Rect"));
			list->items.push_back(Quadrilateral{{r.left, r.bottom}, {r.right, r.bottom}, {r.right, r.top}, {r.left, r.top}});
		}
		return list.release();
	});
}

PTX_API int32_t PtxPdfNav_Link_GetBoundingBox(void* handle, Rectangle* box)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		*box = toRectangle(linkOf(handle).oh.getKey("/Rect"));
		return 1;
	});
}

PTX_API int32_t PtxPdfNav_Link_GetHidden(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return (flags(handle) & 2) != 0; });
}

PTX_API int32_t PtxPdfNav_Link_GetNoPrint(void* handle)
{
	return guard<int32_t>(0, [&]() -> int32_t { return (flags(handle) & 4) == 0; });
}

// The border: /BS with the stroke's width and /C with its colour; none for NULL.
PTX_API int32_t PtxPdfNav_Link_SetBorderStyle(void* handle, void* borderStyle)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		PdfObject& link = linkOf(handle);
		if (!borderStyle)
		{
			link.oh.removeKey("/BS");
			link.oh.removeKey("/C");
			link.oh.replaceKey("/Border", QPDFObjectHandle::parse("[0 0 0]"));
			return 1;
		}
		StrokeObject& stroke = get<StrokeObject>(borderStyle, "border style");
		checkSameDocument(link.doc, stroke.paint.doc, "border style");
		QPDFObjectHandle bs = QPDFObjectHandle::parse("<< /Type /Border /S /S >>");
		bs.replaceKey("/W", QPDFObjectHandle::newReal(stroke.lineWidth, 4, true));
		link.oh.replaceKey("/BS", bs);
		link.oh.replaceKey("/C", colorArray(stroke.paint));
		link.oh.removeKey("/Border");
		return 1;
	});
}

// A copy of the link in the target document, on no page. Pages its destination names become the pages
// already copied from them, or null; an embedded PDF it opens is copied and registered too.
PTX_API void* PtxPdfNav_Link_Copy(void* targetDocument, void* linkHandle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(targetDocument, "target document");
		PdfObject& link = linkOf(linkHandle);
		if (link.doc == doc)
		{
			QPDFObjectHandle copy = doc->q().makeIndirectObject(link.oh.shallowCopy());
			copy.removeKey("/P");
			return new PdfObject(doc, copy);
		}
		if (!link.oh.isIndirect())
			fail(Unsupported, "The stand-in copies only links that are indirect objects.");
		QPDFObjectHandle copy = copyForeign(doc, link.doc, link.oh);
		copy.removeKey("/P");
		QPDFObjectHandle dest = destinationIn(copy);
		if (dest.isArray() && dest.getArrayNItems() > 0 && dest.getArrayItem(0).isNull()) // a page that qpdf does not copy
			dest.setArrayItem(0, copiedPage(doc, link.doc->q(), destinationIn(link.oh).getArrayItem(0)));
		QPDFObjectHandle action = copy.getKey("/A");
		if (action.isDictionary() && action.getKey("/S").isNameAndEquals("/GoToE"))
		{
			QPDFObjectHandle file = embeddedFileOf(link.doc, link.oh.getKey("/A"));
			if (file.isIndirect())
				action.getKey("/T").replaceKey("/N", textString(registerEmbeddedFile(doc, copyForeign(doc, link.doc, file))));
		}
		return new PdfObject(doc, copy);
	});
}

// ---- WebLink

PTX_API void* PtxPdfNav_WebLink_CreateW(void* document, const Rectangle* boundingBox, const char16_t* uri)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		return createLink(doc, boundingBox, nullptr, webAction(uri));
	});
}

PTX_API void* PtxPdfNav_WebLink_CreateFromQuadrilateralsW(void* document, void* activeArea, const char16_t* uri)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (!activeArea)
			fail(IllegalArgument, "The active area must not be null.");
		return createLink(doc, nullptr, activeArea, webAction(uri));
	});
}

PTX_API size_t PtxPdfNav_WebLink_GetUriW(void* handle, char16_t* buffer, size_t size)
{
	return guard<size_t>(0, [&]() -> size_t {
		QPDFObjectHandle uri = actionOf(handle, "/URI").getKey("/URI");
		return putString(uri.isString() ? uri.getStringValue() : std::string(), buffer, size);
	});
}

PTX_API int32_t PtxPdfNav_WebLink_SetUriW(void* handle, const char16_t* uri)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		actionOf(handle, "/URI").replaceKey("/URI", webAction(uri).getKey("/URI"));
		return 1;
	});
}

// ---- InternalLink

PTX_API void* PtxPdfNav_InternalLink_Create(void* document, const Rectangle* boundingBox, void* target)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		return createLink(doc, boundingBox, nullptr, goToAction(doc, target));
	});
}

PTX_API void* PtxPdfNav_InternalLink_CreateFromQuadrilaterals(void* document, void* activeArea, void* target)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (!activeArea)
			fail(IllegalArgument, "The active area must not be null.");
		return createLink(doc, nullptr, activeArea, goToAction(doc, target));
	});
}

PTX_API void* PtxPdfNav_InternalLink_GetDestination(void* handle)
{
	return guard<void*>(nullptr, [&]() -> void* {
		PdfObject& link = linkOf(handle);
		QPDFObjectHandle dest = destinationIn(link.oh);
		if (dest.isNull())
			fail(Corrupt, "The link has no destination.");
		return newDestination(link.doc, dest);
	});
}

// ---- EmbeddedPdfLink

PTX_API void* PtxPdfNav_EmbeddedPdfLink_Create(void* document, const Rectangle* boundingBox, void* fileReference)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		return createLink(doc, boundingBox, nullptr, embeddedAction(doc, fileReference));
	});
}

PTX_API void* PtxPdfNav_EmbeddedPdfLink_CreateFromQuadrilaterals(void* document, void* activeArea, void* fileReference)
{
	return guard<void*>(nullptr, [&]() -> void* {
		DocPtr doc = docOf(document);
		if (!activeArea)
			fail(IllegalArgument, "The active area must not be null.");
		return createLink(doc, nullptr, activeArea, embeddedAction(doc, fileReference));
	});
}

PTX_API int32_t PtxPdfNav_EmbeddedPdfLink_GetNewWindow(void* handle, int32_t* newWindow)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle value = actionOf(handle, "/GoToE").getKey("/NewWindow");
		if (!value.isBool())
			return 0;
		*newWindow = value.getBoolValue();
		return 1;
	});
}

PTX_API int32_t PtxPdfNav_EmbeddedPdfLink_SetNewWindow(void* handle, const int32_t* newWindow)
{
	return guard<int32_t>(0, [&]() -> int32_t {
		QPDFObjectHandle action = actionOf(handle, "/GoToE");
		if (newWindow)
			action.replaceKey("/NewWindow", QPDFObjectHandle::newBool(*newWindow != 0));
		else
			action.removeKey("/NewWindow");
		return 1;
	});
}
